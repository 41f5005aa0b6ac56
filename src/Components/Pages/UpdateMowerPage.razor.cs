/*
 * Runs a mower firmware update and shows its state: a prompt before it starts, live progress while
 * it runs, then a success or failure screen, with a side view for retrieving the mower's PIN code.
 * UpdateMowerFirmwareAsync drives ProgrammingStatus by running the test suite service against
 * BundlePath. On a pass it reads the new software package version from TifDeviceService. While the
 * update runs, FirmwareUpdateService raises UpdateProgress, and each event re-renders the page
 * from the latest progress item. After success or failure, the user moves on to the disconnect
 * instructions route.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NLog;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Models;
using TifBase.TestSuite;

namespace Robotics.ConsumerProgramming.Components.Pages
{
    public class UpdateMowerPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// The firmware bundle path, handed as-is to TestSuiteService.ExecuteAsync.
        /// </summary>
        [Parameter] public string? BundlePath { get; set; }
        /// <summary>
        /// Supplies the serial number for the PIN-code view and the current software version text.
        /// Its device type and variant are used to look up the disconnect route values.
        /// </summary>
        [Parameter] public MowerInfo? MowerInfo { get; set; }

        [Parameter] public string? ImageSource { get; set; }

        [Inject] private TestSuiteService TestSuiteService { get; set; } = null!;
        [Inject] protected FirmwareUpdateService FirmwareUpdateService { get; set; } = null!;
        [Inject] private NavigationService NavigationService { get; set; } = null!;
        [Inject] private InternetAccessService InternetAccessService { get; set; } = null!;
        [Inject] private TifDeviceService TifDeviceService { get; set; } = null!;
        [Inject] private CatalogService CatalogService { get; set; } = null!;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Selects which of the four screens BuildRenderTree draws. Each set schedules a re-render
        /// via InvokeAsync, so it can be assigned from inside the Task.Run body.
        /// </summary>
        private ProgrammingStatus _programmingStatus = ProgrammingStatus.NotStarted;
        public ProgrammingStatus ProgrammingStatus
        {
            get => _programmingStatus;
            set
            {
                _programmingStatus = value;
                _ = this.InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// When true, the render replaces the whole page with the PIN-code view; that view's back
        /// action sets it to false again.
        /// </summary>
        private bool _showRetrievePinCodePage = false;

        private bool ShowRetrievePinCodePage
        {
            get => _showRetrievePinCodePage;
            set
            {
                _showRetrievePinCodePage = value;
                _ = this.InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Set true when an update starts and cleared by the first progress event. While it is
        /// true, the InProgress screen shows a spinner instead of progress details.
        /// </summary>
        public bool IsLoading { get; set; } = false;

        /// <summary>
        /// Filled only after a passing run; the Completed screen shows it when it is non-empty.
        /// </summary>
        public string NewSoftwareVersion { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Removed again in Dispose; otherwise the service would keep a reference to this page
            // and keep scheduling its renders.
            this.FirmwareUpdateService.UpdateProgress += this.OnProgressUpdated;

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Runs for each progress event from FirmwareUpdateService. It schedules a render so the
        /// InProgress screen reads the latest item from GetProgress, and it clears IsLoading.
        /// </summary>
        private void OnProgressUpdated()
        {
            _ = this.InvokeAsync(StateHasChanged); //Because of this we have to InvokeAsync instead of normal StateHasChanged
            this.IsLoading = false;
        }

        /// <summary>
        /// Both the Update firmware and Retry update buttons call this. The run executes inside
        /// Task.Run, so every status change goes through the InvokeAsync-backed ProgrammingStatus
        /// setter. A result whose Pass is anything but true sets Failed, and an exception is logged
        /// and also sets Failed.
        /// </summary>
        private async void UpdateMowerFirmwareAsync()
        {
            this.IsLoading = true;

            try
            {
                await Task.Run(async () =>
                {
                    this.ProgrammingStatus = ProgrammingStatus.InProgress;
                    // With CancellationToken.None, nothing on this page can stop the run once it
                    // has started.
                    TestCaseResult result = await this.TestSuiteService.ExecuteAsync(BundlePath, CancellationToken.None);

                    if (result.Pass == true)
                    {
                        // The version is fetched before Completed is set, so the Completed screen
                        // already has it on its first render.
                        this.NewSoftwareVersion = await TifDeviceService.GetSoftwarePackageVersion();
                        this.ProgrammingStatus = ProgrammingStatus.Completed;
                    }
                    else
                    {
                        this.ProgrammingStatus = ProgrammingStatus.Failed;
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to update mower firmware");
                this.ProgrammingStatus = ProgrammingStatus.Failed;
            }
        }

        public void Dispose()
        {
            this.FirmwareUpdateService.UpdateProgress -= this.OnProgressUpdated;
        }

        private void NavigateToDisconnectPage()
        {
            this.InternetAccessService.StartTrackInternetConnection();

            // The media index and model name both come from the catalog, keyed by the mower's
            // device type and variant.
            var mediaIndex = this.CatalogService.GetMediaIndex(MowerInfo.DeviceType, MowerInfo.DeviceVariant);
            var modelName = this.CatalogService.GetModelName(MowerInfo.DeviceType, MowerInfo.DeviceVariant);
            // Builds a route of the form /instructions/Disconnect/{mediaIndex}/1?modelname=...,
            // using the enum name as a path segment and escaping the model name for the query. For
            // example, a model name of A B becomes modelname=A%20B.
            this.NavigationService.NavigateTo($"/instructions/{InstructionType.Disconnect}/{mediaIndex}/1?modelname={Uri.EscapeDataString(modelName)}");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The PIN-code view replaces the entire page and returns early, so no status screen
            // renders while it is shown.
            if (this.ShowRetrievePinCodePage)
            {
                builder.OpenComponent<RetrievePinCodePage>(0);
                builder.AddComponentParameter(1, "SerialNumber", MowerInfo!.SerialNumber);
                // The back action clears the flag through its setter, which schedules the
                // re-render that brings back the status screen.
                builder.AddComponentParameter(2, "NavigateBackFromPageAction", new Action(() => { this.ShowRetrievePinCodePage = false; }));
                builder.CloseComponent();
                return;
            }

            // Each case uses its own range of sequence numbers, so the renderer can tell the
            // screens apart when the status changes.
            switch (this.ProgrammingStatus)
            {
                case ProgrammingStatus.NotStarted:
                    builder.AddMarkupContent(3, "<h1>Update available!</h1>");
                    // The current version line is drawn only when MowerInfo is present and its
                    // version is non-empty.
                    if (!string.IsNullOrEmpty(MowerInfo?.SoftwarePackageVersion))
                    {
                        builder.OpenElement(4, "span");
                        builder.AddAttribute(5, "style", "color:grey; font-size: 1rem; margin-bottom: 20px;");
                        builder.AddMarkupContent(6, "\r\n                    Current software: ");
                        builder.OpenElement(7, "i");
                        builder.AddContent(8, MowerInfo?.SoftwarePackageVersion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(9, "button");
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMowerFirmwareAsync));
                    builder.AddContent(11, "Update firmware");
                    builder.CloseElement();
                    builder.AddMarkupContent(12, "\r\n            ");
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "retrieve-pin-div");
                    builder.OpenElement(15, "button");
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.ShowRetrievePinCodePage = true; }));
                    builder.AddContent(17, "Retrieve PIN-code");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.InProgress:
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "programming-in-progress-div");
                    builder.AddMarkupContent(20, "<h1 style=\"margin-bottom: 10px;\">Updating mower firmware</h1>\r\n                ");
                    builder.AddMarkupContent(21, "<h3>This might take a while</h3>\r\n                ");
                    builder.AddMarkupContent(22, "<p style=\"color: #f15922;display: flex;justify-content: center;align-items: center;\"><span style=\"margin-right:2px;\" class=\"icon\">\uE97B </span>  Do not disconnect mower or close program during programming</p>");
                    if (this.IsLoading)
                    {
                        builder.OpenComponent<SpinnerComponent>(23);
                        builder.CloseComponent();
                    }
                    else
                    {
                        // When the collection is empty, nothing is drawn below the warning.
                        // Otherwise only the last item is shown, as the current one.
                        IReadOnlyCollection<ProgrammingItem> progressItems = this.FirmwareUpdateService.GetProgress();
                        if (progressItems.Any())
                        {
                            ProgrammingItem currentItem = progressItems.Last();
                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "style", "display:flex; justify-content:space-between;");
                            builder.OpenElement(26, "p");
                            builder.AddAttribute(27, "style", "margin-right: 5px;");
                            builder.AddMarkupContent(28, "<div class=\"spinner-grow spinner-grow-sm\" style=\"background:#f15922\"></div>\r\n                                ");
                            builder.AddContent(29, currentItem.Name);
                            builder.CloseElement();
                            builder.AddMarkupContent(30, "\r\n                            ");
                            builder.OpenElement(31, "p");
                            builder.OpenElement(32, "b");
                            builder.AddContent(33, currentItem.Progress);
                            builder.AddContent(34, "%");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(35, "div");
                            builder.AddAttribute(36, "class", "progress");
                            builder.OpenElement(37, "div");
                            builder.AddAttribute(38, "class", "progress-bar progress-bar-css");
                            builder.AddAttribute(39, "role", "progressbar");
                            // Progress is used directly as a CSS width percentage, so a Progress
                            // of 42 gives width: 42%, within the 0 to 100 range declared in the
                            // aria attributes.
                            builder.AddAttribute(40, "style", "width: " + currentItem.Progress.ToString() + "%");
                            builder.AddAttribute(41, "aria-valuenow", currentItem.Progress);
                            builder.AddAttribute(42, "aria-valuemin", "0");
                            builder.AddAttribute(43, "aria-valuemax", "100");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.Failed:
                    builder.AddMarkupContent(44, "<h1 style=\"display: flex; align-items: center;\"><span class=\"icon bg-fail\" style=\"color: #dc3545; font-size: xxx-large; margin-right: 10px;\">&#xe926;</span>\r\n                Failed to update firmware\r\n            </h1>\r\n            ");
                    builder.OpenElement(45, "button");
                    // Retry reruns the same update method against the same BundlePath.
                    builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMowerFirmwareAsync));
                    builder.AddContent(47, "Retry update");
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\r\n            ");
                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage));
                    builder.AddContent(51, "Disconnect");
                    builder.CloseElement();
                    break;

                case ProgrammingStatus.Completed:
                    builder.AddMarkupContent(52, "<h1 style=\"display: flex; align-items: center;\"><span class=\"icon\" style=\"color: #198754; font-size: xxx-large; margin-right: 10px;\">&#xe930;</span>\r\n                Successfully updated firmware\r\n            </h1>");
                    if (!string.IsNullOrEmpty(this.NewSoftwareVersion))
                    {
                        builder.OpenElement(53, "span");
                        builder.AddAttribute(54, "style", "color:grey; font-size: 1rem; margin-bottom: 20px;");
                        builder.AddMarkupContent(55, "\r\n                    New software ");
                        builder.OpenElement(56, "i");
                        builder.AddContent(57, this.NewSoftwareVersion);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(58, "button");
                    // After success, OK leads to the same disconnect route as the failure screen's
                    // Disconnect button.
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDisconnectPage));
                    builder.AddContent(60, "OK");
                    builder.CloseElement();
                    break;
            }
        }
    }
}
