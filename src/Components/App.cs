/*
 * Builds the page by hand with fixed sequence numbers. The head holds fixed meta, title and
 * stylesheet markup plus a HeadOutlet for head content that pages set. The body holds Routes, then
 * the Blazor script and app.js.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Robotics.ConsumerProgramming.Components;

/// <summary>
/// The HTML document that hosts the app in the browser.
/// </summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\r\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4, "<meta charset=\"utf-8\" /><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" /><base href=\"/\" /><title>Robotic Mower Upgrade Tool</title><link rel=\"stylesheet\" href=\"app.css\" />");
        builder.OpenComponent<HeadOutlet>(5);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        // Routes runs interactively over the server connection with prerendering off, so it
        // appears only once the circuit connects, not in the first HTML response.
        builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "<script src=\"_framework/blazor.web.js\"></script><script src=\"app.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
