/*
 * Blazor page at /connected that checks internet access and reads the mower's info. For a model
 * the catalog supports, it also starts battery and keep-alive watching, fetches a product image
 * and downloads the latest firmware bundle, then runs that bundle against the mower on a
 * background task to decide whether an update is needed. Status selects which section
 * BuildRenderTree emits, and its setter asks for a re-render through InvokeAsync because
 * background work changes it. A low-battery message, registered in the constructor and
 * unregistered in Dispose, sends the user to the low-battery page. The OK buttons restart internet
 * tracking and open the disconnect instructions.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NLog;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Components.Pages;

[Route("/connected")]
public class MowerConnected : ComponentBase, IDisposable
{
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    [Inject]
    private TifDeviceService TifDeviceService { get; set; } = null!;

    [Inject]
    private BundleService BundleService { get; set; } = null!;

    [Inject]
    private CheckFirmwareService CheckFirmwareService { get; set; } = null!;

    [Inject]
    private CatalogService CatalogService { get; set; } = null!;

    [Inject]
    private BatteryWatchService BatteryWatchService { get; set; } = null!;

    [Inject]
    private NavigationService NavigationService { get; set; } = null!;

    [Inject]
    private MediaService MediaService { get; set; } = null!;

    [Inject]
    private InternetAccessService InternetAccessService { get; set; } = null!;

    [Inject]
    private KeepAliveService KeepAliveService { get; set; } = null!;

    /// <summary>
    /// Assigned in OnInitializedAsync after the internet check; the render, low-battery and
    /// disconnect code read it from then on.
    /// </summary>
    private MowerInfo MowerInfo { get; set; } = null!;

    /// <summary>
    /// Null or empty when the download fails, in which case Status becomes FailedToDownloadFirmware
    /// and the bundle is never run.
    /// </summary>
    private string BundlePath { get; set; } = null!;

    /// <summary>
    /// Local image shown until a product image URI is found, and kept when MediaService returns
    /// null.
    /// </summary>
    private string ImageSource { get; set; } = "./AutomowerOutline.png";

    /// <summary>
    /// Set only for supported models; until then the header span has no text.
    /// </summary>
    private string MowerModelName { get; set; } = null!;

    /// <summary>
    /// Switches the FirmwareUpToDate section to the PIN-code subpage; the Retrieve PIN-code button
    /// sets it to true and the action handed to RetrievePinCodePage sets it back to false.
    /// </summary>
    private bool _showRetrievePinCodePage = false;

    private bool ShowRetrievePinCodePage
    {
        get => _showRetrievePinCodePage;
        set
        {
            _showRetrievePinCodePage = value;
            // Make component get re-rendered as value was set from another thread
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Starting here makes the first render show the spinner while mower info is fetched.
    /// </summary>
    private ConnectedMowerStatus _status = ConnectedMowerStatus.CollectingDeviceInfo;

    private ConnectedMowerStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            // Make component get re-rendered as value was set from another thread
            InvokeAsync(StateHasChanged);
        }
    }

    public MowerConnected()
    {
        // Registering in the constructor delivers low-battery messages from creation until
        // Dispose, including while OnInitializedAsync is still running.
        WeakReferenceMessenger.Default.Register<MowerConnected, LowBatteryMessage>(this, LowBatteryMessageHandler);
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a connection the page redirects and returns before reading device info, so
        // Status stays CollectingDeviceInfo and no service is started.
        if (!await InternetAccessService.HasInternetConnection())
        {
            NavigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
            return;
        }

        MowerInfo = await TifDeviceService.GetMowerInfoAsync();

        Status = ConnectedMowerStatus.SearchingForFirmware;

        // Unsupported models skip battery watch, keep-alive, the image and the download, and only
        // show DeviceNotSupported.
        if (CatalogService.IsDeviceSupported(MowerInfo.DeviceType, MowerInfo.DeviceVariant))
        {
            MowerModelName = CatalogService.GetModelName(MowerInfo.DeviceType, MowerInfo.DeviceVariant);

            BatteryWatchService.Start();

            KeepAliveService.Start();

            // Get image uri for this model
            var sasUri = await MediaService.GetProductImageSasUri(MowerInfo.DeviceType, MowerInfo.DeviceVariant, CancellationToken.None);
            ImageSource = sasUri ?? "./AutomowerOutline.png";

            // The download runs before internet tracking is stopped, because it needs the
            // connection.
            BundlePath = await BundleService.DownloadLatestBundleAsync(MowerInfo);

            // Internet no longer needed
            InternetAccessService.StopTrackInternetConnection();

            // Tracking has been stopped by this point whether or not the download succeeded.
            if (string.IsNullOrEmpty(BundlePath))
            {
                Status = ConnectedMowerStatus.FailedToDownloadFirmware;
            }
            else
            {
                // Returns at once, so initialization finishes while the bundle runs and the
                // spinner stays up until the task sets Status.
                CheckInstalledFirmware(BundlePath);
            }
        }
        else
        {
            Status = ConnectedMowerStatus.DeviceNotSupported;
        }

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// RunBundle is called synchronously, so it is pushed onto the thread pool to keep rendering
    /// free; the task is not awaited, and its exceptions are caught inside it. Any failure maps to
    /// FirmwareUpdateAvailable, so the user is offered the update page instead of a spinner that
    /// never ends.
    /// </summary>
    private void CheckInstalledFirmware(string bundlePath)
    {
        Task.Run(() =>
        {
            try
            {
                var existingVersion = CheckFirmwareService.RunBundle(bundlePath);
                // This runs off the renderer's context, which is why the Status setter routes
                // StateHasChanged through InvokeAsync.
                Status = existingVersion.FirmwareNeedUpdate ? ConnectedMowerStatus.FirmwareUpdateAvailable : ConnectedMowerStatus.FirmwareUpToDate;
            }
            catch (Exception e)
            {
                Status = ConnectedMowerStatus.FirmwareUpdateAvailable;
                _logger.Error(e, "Failed to check existing firmware on the mower");
            }
        });
    }

    private void LowBatteryMessageHandler(MowerConnected recipient, LowBatteryMessage message)
    {
        // The route embeds type.variant and the level; for example, type 5, variant 2 at level 15
        // yields LowBatteryPage/5.2/battery=15.
        NavigationService.NavigateTo($"{NavigationUriHelper.LowBatteryPage}/{MowerInfo.DeviceType}.{MowerInfo.DeviceVariant}/battery={message.BatteryLevel}");
    }

    private void NavigateToDisconnectPage()
    {
        // Start checking internet connection because user might remove power from the mower
        // And power will be removed in the next step
        InternetAccessService.StartTrackInternetConnection();

        // Media index and model name are looked up from the catalog again instead of reusing
        // MowerModelName.
        var mediaIndex = CatalogService.GetMediaIndex(MowerInfo.DeviceType, MowerInfo.DeviceVariant);
        var modelName = CatalogService.GetModelName(MowerInfo.DeviceType, MowerInfo.DeviceVariant);

        // Opens page 1 of the disconnect instructions; EscapeDataString keeps the model name a
        // single query value, so "Model X" becomes "Model%20X".
        NavigationService.NavigateTo($"/instructions/{InstructionType.Disconnect}/{mediaIndex}/1?modelname={Uri.EscapeDataString(modelName)}");
    }

    public void Dispose()
    {
        // After this the page no longer reacts to low-battery messages.
        WeakReferenceMessenger.Default.Unregister<LowBatteryMessage>(this);
    }

    /// <summary>
    /// The render tree is written by hand. Each call site keeps a fixed sequence number so diffing
    /// can match frames across renders, and each status case uses its own range so a status change
    /// replaces that section.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Header with the model name
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "model-name-title");
        builder.AddContent(4, MowerModelName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(5, "\r\n\r\n");

        // Body with the mower image and the current status
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "info-div");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "connected-mower-image");
        builder.OpenElement(10, "img");
        builder.AddAttribute(11, "draggable", "false");
        builder.AddAttribute(12, "src", ImageSource);
        builder.CloseElement();
        builder.CloseElement();

        // Created on each render and shared by the OK buttons of the failed-download and
        // up-to-date sections.
        var disconnectCallback = EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage);

        switch (Status)
        {
            case ConnectedMowerStatus.CollectingDeviceInfo:
                builder.AddMarkupContent(13, "<h1>Collecting device info</h1>\r\n            ");
                builder.OpenComponent<SpinnerComponent>(14);
                builder.CloseComponent();
                break;

            case ConnectedMowerStatus.SearchingForFirmware:
                builder.AddMarkupContent(15, "<h1>Searching for firmware</h1>\r\n            ");
                builder.OpenComponent<SpinnerComponent>(16);
                builder.CloseComponent();
                break;

            case ConnectedMowerStatus.DeviceNotSupported:
                builder.AddMarkupContent(17, "<div><span class=\"icon info-icon\">&#xe960;</span>\r\n                <h1>Device not supported</h1></div>");
                break;

            case ConnectedMowerStatus.FailedToDownloadFirmware:
                builder.AddMarkupContent(18, "<span class=\"icon info-icon\">&#xe960;</span>\r\n            ");
                builder.AddMarkupContent(19, "<span>Failed to download firmware</span>");
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "OK-button");
                builder.AddAttribute(22, "onclick", disconnectCallback);
                builder.AddContent(23, "OK");
                builder.CloseElement();
                break;

            case ConnectedMowerStatus.FirmwareUpToDate:
                // The subpage replaces the up-to-date content, while the header and the image
                // stay; the early break skips the rest of the case.
                if (ShowRetrievePinCodePage)
                {
                    builder.OpenComponent<RetrievePinCodePage>(40);
                    builder.AddComponentParameter(41, "SerialNumber", MowerInfo.SerialNumber);
                    builder.AddComponentParameter(42, "NavigateBackFromPageAction", new Action(() => ShowRetrievePinCodePage = false));
                    builder.AddComponentParameter(43, "ImageSource", ImageSource);
                    builder.AddComponentParameter(44, "ModelName", MowerModelName);
                    builder.CloseComponent();
                    break;
                }

                builder.AddMarkupContent(24, "<h1 style=\"margin-bottom: 20px;\">Firmware is up to date!</h1>");

                // The null-conditional guards MowerInfo, and the version line is omitted when the
                // version is empty.
                var softwareVersion = MowerInfo?.SoftwarePackageVersion;
                if (!string.IsNullOrEmpty(softwareVersion))
                {
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "style", "color:grey; font-size: 1rem;");
                    builder.AddMarkupContent(27, "\r\n                        Current software: ");
                    builder.OpenElement(28, "i");
                    builder.AddContent(29, softwareVersion);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "class", "OK-button");
                builder.AddAttribute(32, "onclick", disconnectCallback);
                builder.AddContent(33, "OK");
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                ");

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "retrieve-pin-div");
                builder.OpenElement(37, "button");
                // Setting the property triggers a re-render through its setter, in addition to the
                // one the event callback performs.
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowRetrievePinCodePage = true));
                builder.AddContent(39, "Retrieve PIN-code");
                builder.CloseElement();
                builder.CloseElement();
                break;

            case ConnectedMowerStatus.FirmwareUpdateAvailable:
                // Reached both when RunBundle reports an update and when it throws.
                builder.OpenComponent<UpdateMowerPage>(45);
                builder.AddComponentParameter(46, "BundlePath", BundlePath);
                builder.AddComponentParameter(47, "MowerInfo", MowerInfo);
                builder.CloseComponent();
                break;
        }

        // Closes the info-div opened at sequence 6.
        builder.CloseElement();
    }
}
