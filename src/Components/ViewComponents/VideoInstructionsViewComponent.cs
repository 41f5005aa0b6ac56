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
            await JSRuntime.InvokeVoidAsync("reloadVideo", "videoElement", Uri.ToString());
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "video");
            __builder.AddAttribute(1, "autoplay");
            __builder.AddAttribute(2, "muted");
            __builder.AddAttribute(3, "loop");
            __builder.AddAttribute(4, "preload", "none");
            __builder.AddAttribute(5, "id", "videoElement");
            __builder.OpenElement(6, "source");
            __builder.AddAttribute(7, "src", Uri);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
