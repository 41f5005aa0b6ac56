/*
 * Shows the application version and a connection state in the footer, updated from messages sent
 * through the shared WeakReferenceMessenger. Handlers are registered on initialisation and
 * unregistered in Dispose. Firmware update start and end messages toggle a flag. While that flag
 * is set, every connection status message shows Connected. Changes to the text schedule a
 * re-render through InvokeAsync, so the setter can be called from whatever thread sends a message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Robotics.ConsumerProgramming.Components.Layout;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Components.Layout
{
    public class StatusBarComponent : ComponentBase, IDisposable
    {
        [Inject]
        private IApplicationUpdateManager UpdateManager { get; set; } = null!;

        /// <summary>
        /// Starts as Not Connected, so the bar shows that until the first connection status message
        /// arrives.
        /// </summary>
        private string _connectionStatusText = "Not Connected";

        private string ConnectionStatusText
        {
            get => _connectionStatusText;
            set
            {
                // Equal values are skipped, so repeated messages with the same status cause no
                // re-render.
                if (_connectionStatusText != value)
                {
                    _connectionStatusText = value;
                    // The discard means the setter schedules the render on the component's
                    // dispatcher without waiting for it to finish.
                    _ = InvokeAsync(StateHasChanged);
                }
            }
        }

        private bool _isFirmwareUpdateStarted = false;

        protected override Task OnInitializedAsync()
        {
            // With the generic recipient type, each handler receives this instance as its first
            // argument. The messenger holds recipients weakly, but Dispose still removes all three
            // registrations explicitly.
            WeakReferenceMessenger.Default.Register<StatusBarComponent, TifDeviceConnectionStatusMessage>(this, OnTifDeviceConnectionStatusChanged);
            WeakReferenceMessenger.Default.Register<StatusBarComponent, FirmwareUpdateStartedMessage>(this, OnFirmwareUpdateStarted);
            WeakReferenceMessenger.Default.Register<StatusBarComponent, FirmwareUpdateEndedMessage>(this, OnFirmwareUpdateEnded);
            return base.OnInitializedAsync();
        }

        private void OnFirmwareUpdateEnded(StatusBarComponent recipient, FirmwareUpdateEndedMessage message)
        {
            _isFirmwareUpdateStarted = false;
        }

        private void OnFirmwareUpdateStarted(StatusBarComponent recipient, FirmwareUpdateStartedMessage message)
        {
            _isFirmwareUpdateStarted = true;
        }

        public void Dispose()
        {
            WeakReferenceMessenger.Default.Unregister<TifDeviceConnectionStatusMessage>(this);
            WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<FirmwareUpdateEndedMessage>(this);
        }

        private void OnTifDeviceConnectionStatusChanged(StatusBarComponent recipient, TifDeviceConnectionStatusMessage message)
        {
            // During a firmware update the text is pinned to Connected, whatever status the
            // message carries.
            if (_isFirmwareUpdateStarted)
            {
                ConnectionStatusText = "Connected";
                return;
            }

            // Only RadioInitializing and Connected get their own text; any other status value
            // falls to Not Connected.
            switch (message.Status)
            {
                case TifDeviceConnectionStatus.RadioInitializing:
                    ConnectionStatusText = "Connection Pending";
                    return;

                case TifDeviceConnectionStatus.Connected:
                    ConnectionStatusText = "Connected";
                    return;

                default:
                    ConnectionStatusText = "Not Connected";
                    break;
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "status-bar-container");
            builder.AddAttribute(2, "b-qha3wct5c9");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "status-bar-content");
            builder.AddAttribute(5, "b-qha3wct5c9");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "b-qha3wct5c9");
            builder.AddContent(8, "Version: ");
            // The version is read from the injected update manager on every render.
            builder.AddContent(9, UpdateManager.GetApplicationVersion());
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n        ");

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "b-qha3wct5c9");
            // The icon choice depends on this exact string, so changing the Connected text in the
            // handler would also change which icon appears.
            if (ConnectionStatusText == "Connected")
            {
                builder.AddMarkupContent(13, "<span class=\"icon\" b-qha3wct5c9>&#xe9ed; </span>");
            }
            else
            {
                builder.AddMarkupContent(14, "<span class=\"icon\" b-qha3wct5c9>&#xe9ee; </span>");
            }
            builder.AddContent(15, ConnectionStatusText);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
