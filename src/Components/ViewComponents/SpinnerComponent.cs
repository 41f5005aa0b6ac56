/*
 * Renders a fixed loading spinner as static markup with no parameters; the sr-only span is empty,
 * so screen readers get no text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Robotics.ConsumerProgramming.Components.ViewComponents
{
    public class SpinnerComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"spinner-container\"><div class=\"spinner-border\" role=\"status\"><span class=\"sr-only\"></span></div></div>");
        }
    }
}
