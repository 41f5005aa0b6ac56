/*
 * Start page of the app. It checks internet access and runs the update check. If that check
 * returns false, it loads the catalog, starts a mower search and shows three brand logos, and
 * clicking a logo opens that brand's model list. A spinner is shown while IsLoading is true, and
 * every assignment to IsLoading schedules a re-render. Connection status reaches
 * OnConnectionStatusChanged both from the connection service's event and from one direct read of
 * the device service after subscribing. That handler leaves the page once Connected is reported,
 * and Dispose removes it from the event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using TifDevice = TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Components.Pages;

[Route("/")]
public class Home : ComponentBase, IDisposable
{
    private const string WelcomeMarkup =
        "<div id=\"welcome-div\"><span style=\"color:grey;\">Welcome to the </span>\r\n            <h1>Robotic Mower Upgrade Tool</h1>\r\n            <h5 style=\"color: #f15922;\">Choose your brand</h5></div>\r\n        ";

    private const string ColumnSeparator = "\r\n            ";

    [Inject]
    private MowerConnectionService MowerConnectionService { get; set; } = null!;

    [Inject]
    private NavigationService NavigationService { get; set; } = null!;

    [Inject]
    private CatalogService CatalogService { get; set; } = null!;

    [Inject]
    private MediaService MediaService { get; set; } = null!;

    [Inject]
    private InternetAccessService InternetAccessService { get; set; } = null!;

    [Inject]
    private IApplicationUpdateManager UpdateManager { get; set; } = null!;

    [Inject]
    private TifDeviceService TifDeviceService { get; set; } = null!;

    private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Starts true so any render before OnInitializedAsync finishes shows the spinner.
    /// </summary>
    private bool _isLoading = true;
    private bool IsLoading
    {
        get => _isLoading;
        // Each write schedules StateHasChanged through InvokeAsync without awaiting it, so the
        // spinner appears or disappears even when the value changes outside a normal render cycle.
        set
        {
            _isLoading = value;
            InvokeAsync(StateHasChanged);
        }
    }
    /// <summary>
    /// Last status handled; starting at Disconnected means a first Disconnected report is dropped
    /// as a repeat and causes no re-render.
    /// </summary>
    private TifDevice.TifDeviceConnectionStatus ConnectionStatus { get; set; } = TifDevice.TifDeviceConnectionStatus.Disconnected;
    
    protected override async Task OnInitializedAsync()
    {
        // Without internet the page leaves at once and IsLoading stays true, so nothing else is
        // loaded or subscribed.
        if (!await InternetAccessService.HasInternetConnection())
        {
            NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
            return;
        }
        IsLoading = true;
        _logger.Info("Initializing home page");
        
        // Catalog loading, the mower search and the subscription happen only when CheckForUpdate
        // returns false; when it returns true the method goes straight to clearing IsLoading.
        if (!await UpdateManager.CheckForUpdate())
        {
            // A failed catalog load sends the user to the same page as missing internet access.
            if (!await CatalogService.LoadCatalogAsync(CancellationToken.None))
            {
                NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
                return;
            }
            await MowerConnectionService.SearchForMowerAsync();
            MowerConnectionService.ConnectionStatusChanged += OnConnectionStatusChanged;
            // A status raised before the subscription, during the search or before this page
            // opened, is read from the device.
            OnConnectionStatusChanged(TifDeviceService.ConnectionStatus);
            await base.OnInitializedAsync();
            _logger.Info("Home page initialized");
        }
        
        IsLoading = false;
    }
    private async void OnConnectionStatusChanged(TifDevice.TifDeviceConnectionStatus status) {
        _logger.Info($"Connection status changed: {status}");
        // Repeated reports of the same status are ignored, so the page re-renders and navigates
        // only on an actual change.
        if (ConnectionStatus == status)
            return;
        
        ConnectionStatus = status;
        switch (status)
        {
            // Only Connected leads to navigation; every other status just updates the stored value
            // and re-renders.
            case TifDevice.TifDeviceConnectionStatus.Connected:
                NavigationService.NavigateTo(NavigationUriHelper.MowerConnectedPage);
                break;
        }
        // InvokeAsync runs the re-render on the renderer's context even when the event is raised
        // from elsewhere.
        await InvokeAsync(StateHasChanged);
    }
    private async void SelectBrand(Brand brand)
    {
        // The enum name becomes the route value, e.g. Brand.Meltedor gives /brand/Meltedor, which
        // ListMowerModels turns back into a Brand with Enum.TryParse.
        NavigationService.NavigateTo($"/brand/{brand}");
    }

    public void Dispose()
    {
        // Removing a handler that was never added, as when initialization returned early, has no
        // effect on a C# event, so this runs correctly on every path.
        MowerConnectionService.ConnectionStatusChanged -= OnConnectionStatusChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "home-page");

        if (IsLoading)
        {
            builder.OpenComponent<SpinnerComponent>(2);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n        ");
            builder.AddMarkupContent(4, "<span>Loading..</span>");
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "home-div");
            builder.AddMarkupContent(7, WelcomeMarkup);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");
            builder.AddAttribute(10, "id", "choose-brand-div");

            // Each column gets its own region so RenderBrandColumn can restart its sequence
            // numbers at 0 on every call without clashing with the numbers around it.
            builder.OpenRegion(11);
            RenderBrandColumn(builder, "/belbevex_logo.png", "belbevex-logo", Brand.Belbevex);
            builder.CloseRegion();

            builder.AddMarkupContent(12, ColumnSeparator);

            builder.OpenRegion(13);
            RenderBrandColumn(builder, "meltedor_logo.png", "meltedor-logo", Brand.Meltedor);
            builder.CloseRegion();

            builder.AddMarkupContent(14, ColumnSeparator);

            builder.OpenRegion(15);
            RenderBrandColumn(builder, "dorderen_logo.png", "dorderen-logo", Brand.DordeRen);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderBrandColumn(RenderTreeBuilder builder, string logoSource, string logoId, Brand brand)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col");
        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "draggable", "false");
        builder.AddAttribute(4, "src", logoSource);
        builder.AddAttribute(5, "id", logoId);
        // The lambda captures this column's brand, so each logo's click opens its own brand page.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectBrand(brand)));
        builder.CloseElement();
        builder.CloseElement();
    }
}
