/*
 * Plays a muted, looping, autoplaying video from the Uri parameter. Each time parameters are set,
 * it requests a render and calls the JavaScript reloadVideo function with the element id and the
 * URL, because changing a source element's src does not by itself reload an HTML video.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    public class VideoInstructionsViewComponent : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null;

        [Parameter]
        public Uri Uri { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            StateHasChanged();
            // Uri must be set here, since ToString is called on it; "videoElement" must match the
            // id rendered below.
            await JSRuntime.InvokeVoidAsync("reloadVideo", "videoElement", Uri.ToString());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "video");
            builder.AddAttribute(1, "autoplay");
            builder.AddAttribute(2, "muted");
            builder.AddAttribute(3, "loop");
            // preload none keeps the browser from fetching the video ahead of time.
            builder.AddAttribute(4, "preload", "none");
            builder.AddAttribute(5, "id", "videoElement");
            builder.OpenElement(6, "source");
            builder.AddAttribute(7, "src", Uri);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
