/*
 * Shows a device's serial number and its security code side by side, each with a button that
 * copies its text, so a user can retrieve a lost pin-code. OnInitializedAsync replaces
 * EncryptedPinCode with the code fetched from TifDeviceService, and the back icon leaves
 * navigation to the parent through NavigateBackFromPageAction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Managers;
using System.Text.Json;

namespace Robotics.ConsumerProgramming.Components.Pages;

public class RetrievePinCodePage : ComponentBase
{
    /// <summary>
    /// A service for identifying which device the current decive is. Used for secure commuication.
    /// </summary>
    [Inject]
    TifDeviceService TifDeviceService { get; set; }

    /// <summary>
    /// The encrypted pin-code shown to the user.
    /// </summary>
    [Parameter]
    public string EncryptedPinCode { get; set; }

    /// <summary>
    /// The Tif Serialnumber of the device which it is requesting the encrypted pin-code from.
    /// </summary>
    [Parameter]
    public uint SerialNumber { get; set; }

    /// <summary>
    /// Supplied by the parent and invoked when the back icon is clicked; this page does no
    /// navigation itself.
    /// </summary>
    [Parameter]
    public Action NavigateBackFromPageAction { get; set; }

    [Parameter]
    public string ImageSource { get; set; }

    [Parameter]
    public string ModelName { get; set; }

    protected async override Task OnInitializedAsync()
    {
        // Whatever the parent passed as EncryptedPinCode is shown until this call completes and is
        // then replaced by the fetched code, so the first render may show the parent's value or
        // nothing.
        EncryptedPinCode = await TifDeviceService.GetPinSecurityCodeAsync();
        await base.OnInitializedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "retrieve-pin-page");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateBackFromPageAction.Invoke()));
        builder.AddAttribute(4, "class", "icon back-icon");
        builder.AddMarkupContent(5, "&#xe934;");
        builder.CloseElement();

        builder.AddMarkupContent(7, "<div style=\"margin-bottom:30px;\"><h1>Retrieve lost pin-code</h1></div>");

        builder.OpenElement(8, "div");

        // Serial number row
        builder.OpenElement(9, "div");
        // Bootstrap grid classes center the label, the field and the copy button on one row.
        builder.AddAttribute(10, "class", "row g-3 align-items-center justify-content-center");
        builder.AddMarkupContent(11, "<div class=\"col-auto\"><h3 for=\"serial-number-field\" class=\"form-label\">Serial number</h3></div>");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-auto");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "id", "serial-number-field");
        builder.AddAttribute(16, "class", "form-control copy-field");
        // The serial number is rendered as decimal text, and the copy button receives the same
        // text through ToString.
        builder.AddContent(17, SerialNumber);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<CopyButtonComponent>(19);
        builder.AddComponentParameter(20, "TextToCopy", SerialNumber.ToString());
        builder.CloseComponent();
        builder.CloseElement();

        // Security code row
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "row g-3 align-items-center justify-content-center");
        builder.AddAttribute(24, "style", "margin-top: 10px;");
        builder.AddMarkupContent(25, "<div class=\"col-auto\"><h3 for=\"pin-code-field\" class=\"form-label\">Security code</h3></div>");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col-auto");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "id", "pin-code-field");
        builder.AddAttribute(30, "class", "form-control copy-field");
        // Both the displayed field and the copy button read EncryptedPinCode at render time, so
        // after the fetch they show the same value.
        builder.AddContent(31, EncryptedPinCode);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<CopyButtonComponent>(33);
        builder.AddComponentParameter(34, "TextToCopy", EncryptedPinCode);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
