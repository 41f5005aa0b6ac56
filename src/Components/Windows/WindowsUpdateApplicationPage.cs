/*
 * Notice page for an available application update on Windows, built from static markup: a header,
 * an info icon, two headings and one button. Clicking the button calls InstallUpdate on the
 * injected update manager.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Managers.Windows;

namespace Robotics.ConsumerProgramming.Components.Windows;

[Route("/windows-update-available")]
public class WindowsUpdateApplicationPage : ComponentBase
{
    [Inject]
    private WindowsUpdateManger UpdateManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"header\"></div>\r\n");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "info-div");
        builder.AddMarkupContent(3, "<span class=\"icon info-icon\" style=\"color:#0d6efd; font-size:8rem\">&#xe94f;</span>\r\n    ");
        builder.AddMarkupContent(4, "<h1>New application version is available!</h1>\r\n    ");
        builder.AddMarkupContent(5, "<h3>Please update to continue</h3>\r\n    ");

        builder.OpenElement(6, "button");
        // No navigation or back link is rendered, so this button is the page's only action.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateManager.InstallUpdate()));
        builder.AddContent(8, "Update");
        builder.CloseElement();

        builder.CloseElement();
    }
}
