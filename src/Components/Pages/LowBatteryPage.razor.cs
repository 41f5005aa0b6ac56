/*
 * Shows a low-battery warning for the device whose type, variant and battery level come from the
 * route. On initialization it first checks internet access: with none it redirects to the
 * no-internet page, and otherwise it fetches the product image URI, falling back to a bundled
 * image when that is null. The render tree shows the image, the warning and the battery level,
 * plus an OK button. Pressing OK starts internet tracking and navigates to the disconnect
 * instructions, built from the catalog's media index and model name.
 */
using Microsoft.AspNetCore.Components;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    /// <summary>
    /// For example, /lowbattery/3.1/battery=20 binds DeviceType 3, DeviceVariant 1 and BatteryLevel
    /// 20; the int constraints keep non-integer segments from matching.
    /// </summary>
    [Route("/lowbattery/{DeviceType:int}.{DeviceVariant:int}/battery={BatteryLevel:int}")]
    public class LowBatteryPage : ComponentBase
    {
        [Parameter]
        public int DeviceType { get; set; }
        [Parameter]
        public int DeviceVariant { get; set; }
        [Parameter]
        public int BatteryLevel { get; set; }

        [Inject]
        private MediaService MediaService { get; set; }

        [Inject]
        private NavigationService NavigationService { get; set; }

        [Inject]
        private CatalogService CatalogService { get; set; }

        [Inject]
        private InternetAccessService InternetAccessService { get; set; }

        private string ImageSource { get; set; }

        protected async override Task OnInitializedAsync()
        {
            // Blazor can render once before this method finishes, so the first render may show the
            // img with ImageSource still unset.
            if (!await InternetAccessService.HasInternetConnection())
            {
                NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
                return;
            }

            // CancellationToken.None means the fetch keeps running even if the user leaves the
            // page first.
            var mediaSource = await MediaService.GetProductImageSasUri(DeviceType, DeviceVariant, CancellationToken.None);
            ImageSource = mediaSource ?? "./SeltedorOutline.png";
        }

        private void NavigateToDisconnectPage()
        {
            InternetAccessService.StartTrackInternetConnection();

            // With media index 4 and model name "X 1", the route built below is
            // /instructions/Disconnect/4/1?modelname=X%201.
            var sceneNumber = CatalogService.GetMediaIndex(DeviceType, DeviceVariant);
            var modelname = CatalogService.GetModelName(DeviceType, DeviceVariant);
            // EscapeDataString encodes spaces and reserved characters so the model name stays one
            // query value.
            NavigationService.NavigateTo($"/instructions/{InstructionType.Disconnect}/{sceneNumber}/1?modelname={Uri.EscapeDataString(modelname)}");
        }

        /// <summary>
        /// The integers are Blazor sequence numbers used for diffing; they must stay constant and
        /// unique within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"header\"></div>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "info-div");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "connected-mower-image");
            builder.OpenElement(5, "img");
            builder.AddAttribute(6, "draggable", "false");
            builder.AddAttribute(7, "src", ImageSource);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");
            builder.AddMarkupContent(9, "<h1 style=\"display:flex; align-items: center\"><span class=\"icon\" style=\"color: #f15922; margin-right: 5px;margin-top: 3px; font-size: 3rem;\">&#xe919;</span>\r\n        <span>\r\n            Battery too low\r\n        </span></h1>\r\n    ");
            builder.OpenElement(10, "h4");
            builder.AddContent(11, "Current battery level at ");
            // AddContent HTML-encodes the int as text, so level 20 reads "Current battery level at
            // 20%".
            builder.AddContent(12, BatteryLevel);
            builder.AddContent(13, "%");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n    ");
            builder.AddMarkupContent(15, "<h3 style=\"color: #f15922;\">Please disconnect and charge the mower above 50%</h3>\r\n    ");
            builder.OpenElement(16, "button");
            // Creating the callback with this as receiver makes the page re-render after the
            // handler runs.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToDisconnectPage()));
            builder.AddContent(18, "OK");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
