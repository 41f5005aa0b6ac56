using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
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

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyToClipboardAsync));
            __builder.AddAttribute(2, "style", "width:115px; height:40px; top: 2px; position: relative; display: flex; justify-content: center; align-items: center;");
            __builder.AddElementReferenceCapture(3, (__value) => { _buttonReference = __value; });

            __builder.AddMarkupContent(4, "<span class=\"default-message\">Copy</span>\r\n    ");
            __builder.AddMarkupContent(5, "<span class=\"success-message hidden\"><div style=\"display: flex; align-items: center;\"><span class=\"icon info-icon\">&#xe9d8;</span>\r\n            Copied!\r\n        </div></span>");

            __builder.CloseElement();
        }


        private async Task CopyToClipboardAsync()
        {
            await JSRuntime.InvokeVoidAsync("onCopyToClipboardButtonPressed", _buttonReference);
            await Clipboard.SetTextAsync(TextToCopy);
        }
    }
}
