using Microsoft.AspNetCore.Components;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    public class SpinnerComponent : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"spinner-container\"><div class=\"spinner-border\" role=\"status\"><span class=\"sr-only\"></span></div></div>");
        }
    }
}
