/*
 * Renders a Copy button that, when clicked, passes the button element to the JavaScript function
 * onCopyToClipboardButtonPressed and then puts TextToCopy on the system clipboard through MAUI.
 * Both the default and the success message are always in the markup, with the success one marked
 * hidden; this code never changes those classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    public class CopyButtonComponent : ComponentBase
    {
        private ElementReference _buttonReference;

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public string TextToCopy { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyToClipboardAsync));
            builder.AddAttribute(2, "style", "width:115px; height:40px; top: 2px; position: relative; display: flex; justify-content: center; align-items: center;");
            // The reference is filled in after rendering, so it is valid by the time a click can
            // reach CopyToClipboardAsync.
            builder.AddElementReferenceCapture(3, value => { _buttonReference = value; });

            builder.AddMarkupContent(4, "<span class=\"default-message\">Copy</span>\r\n    ");
            builder.AddMarkupContent(5, "<span class=\"success-message hidden\"><div style=\"display: flex; align-items: center;\"><span class=\"icon info-icon\">&#xe9d8;</span>\r\n            Copied!\r\n        </div></span>");

            builder.CloseElement();
        }


        private async Task CopyToClipboardAsync()
        {
            // The script call is awaited first, so if it throws, the clipboard is not set.
            await JSRuntime.InvokeVoidAsync("onCopyToClipboardButtonPressed", _buttonReference);
            await Clipboard.SetTextAsync(TextToCopy);
        }
    }
}
