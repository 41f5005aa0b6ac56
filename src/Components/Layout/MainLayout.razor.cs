/*
 * Every page is laid out as a div holding a main element, which renders the routed page's Body,
 * followed by a footer that hosts the status bar. The integer first arguments are sequence
 * positions that the renderer compares between renders, so each call site keeps its own unique
 * number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Robotics.ConsumerProgramming.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page");
            builder.AddAttribute(2, "b-0pd7g91hqb");

            builder.OpenElement(3, "main");
            builder.AddAttribute(4, "b-0pd7g91hqb");
            builder.AddContent(5, Body);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n    ");

            builder.OpenElement(7, "footer");
            builder.AddAttribute(8, "b-0pd7g91hqb");
            builder.OpenComponent<StatusBarComponent>(9);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
