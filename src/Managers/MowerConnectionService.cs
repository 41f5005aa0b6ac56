/*
 * Connects the app to a mower and passes connection status changes to the UI. SearchForMowerAsync
 * opens the demo mower when one is available and otherwise starts device discovery. The results
 * arrive later as messenger messages: status messages go to ConnectionStatusChanged and can
 * trigger navigation to the home page. A firmware-update-started or ready-to-disconnect message
 * calls Dispose, which drops all three subscriptions.
 */
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Messages;
using TifBase.TifDevice;
using ILogger = NLog.ILogger;

namespace Robotics.ConsumerProgramming.Managers;

public class MowerConnectionService : IDisposable
{
    private readonly TifDeviceService _tifDeviceService;
    private readonly DemoMowerService _demoMowerService;
    private readonly NavigationService _navigationService;

    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds the last status seen. It starts as Unavailable, so the first incoming message can
    /// never count as a return from Disconnected.
    /// </summary>
    private TifDeviceConnectionStatus _connectionStatus = TifDeviceConnectionStatus.Unavailable;

    public MowerConnectionService(TifDeviceService tifDeviceService, DemoMowerService demoMowerService,
        NavigationService navigationService)
    {
        _tifDeviceService = tifDeviceService;
        _demoMowerService = demoMowerService;
        _navigationService = navigationService;

        WeakReferenceMessenger.Default.Register<MowerConnectionService, TifDeviceConnectionStatusMessage>(this,
            TifDeviceConnectionStatusMessageHandler);

        WeakReferenceMessenger.Default.Register<MowerConnectionService, FirmwareUpdateStartedMessage>(this,
            FirmwareStartedMessageHandler);

        WeakReferenceMessenger.Default.Register<MowerConnectionService, ReadyToDisconnectDeviceMessage>(this,
            ReadyToDisconnectDeviceHandler);
    }

    private void ReadyToDisconnectDeviceHandler(MowerConnectionService recipient, ReadyToDisconnectDeviceMessage message)
    {
        Dispose();
    }

    private void FirmwareStartedMessageHandler(MowerConnectionService recipient, FirmwareUpdateStartedMessage message)
    {
        Dispose();
    }

    /// <summary>
    /// Set by the owner and skipped while null. It receives each new status before
    /// _connectionStatus is overwritten.
    /// </summary>
    public Action<TifDeviceConnectionStatus> ConnectionStatusChanged { get; set; }

    public async Task SearchForMowerAsync()
    {
        if (_demoMowerService.Available)
        {
            _logger.Debug("Seraching for DemoMower");
            await _demoMowerService.OpenDemoMowerAsync();
        }
        else
        {
            _logger.Info("Start searching for mower");
            _tifDeviceService.StartDiscover();
        }
    }

    private void TifDeviceConnectionStatusMessageHandler(MowerConnectionService recipient,
        TifDeviceConnectionStatusMessage message)
    {
        // Navigates home only when the status leaves Disconnected. Disconnected then Connected
        // navigates, while Disconnected twice in a row or Unavailable then Connected does not.
        if (_connectionStatus == TifDeviceConnectionStatus.Disconnected && message.Status != TifDeviceConnectionStatus.Disconnected)
        {
            _navigationService.NavigateTo(NavigationUriHelper.HomePage);
        }

        ConnectionStatusChanged?.Invoke(message.Status);

        _connectionStatus = message.Status;
    }

    /// <summary>
    /// Only unregisters this instance from the messenger, so after a firmware update starts no
    /// further status changes reach ConnectionStatusChanged. The injected services are left as they
    /// are.
    /// </summary>
    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<TifDeviceConnectionStatusMessage>(this);
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ReadyToDisconnectDeviceMessage>(this);
    }
}
