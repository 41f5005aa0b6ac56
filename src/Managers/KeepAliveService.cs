/*
 * Sends a keep-alive to the connected device every 30 seconds from a background loop, and sends
 * none while a firmware update is running. Update started and ended messages from the
 * weak-reference messenger set the flag the loop checks. Start may be called again: it cancels the
 * running loop before starting a new one. Dispose unregisters both messages and cancels the loop.
 */
using CommunityToolkit.Mvvm.Messaging;

using NLog;

using Robotics.ConsumerProgramming.Messages;

using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Managers;

public class KeepAliveService : IDisposable
{
    private readonly TifDeviceService _tifDeviceService;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly TimeSpan _keepAliveInterval = TimeSpan.FromSeconds(30);
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    private bool _firmwareUpdateOnGoing = false;

    public KeepAliveService(TifDeviceService tifDeviceService)
    {
        _tifDeviceService = tifDeviceService;

        WeakReferenceMessenger.Default.Register<KeepAliveService, FirmwareUpdateEndedMessage>(this,
            FirmwareUpdateEndedHandler);
        WeakReferenceMessenger.Default.Register<KeepAliveService, FirmwareUpdateStartedMessage>(this,
            FirmwareUpdateStartedHandler);
    }

    private void FirmwareUpdateEndedHandler(KeepAliveService recipient,
        FirmwareUpdateEndedMessage message)
    {
        _firmwareUpdateOnGoing = false;
    }

    private void FirmwareUpdateStartedHandler(KeepAliveService recipient,
        FirmwareUpdateStartedMessage message)
    {
        _firmwareUpdateOnGoing = true;
    }

    public void Start()
    {
        // Cancelling the old source ends the loop it drives, so calling Start again does not leave
        // two loops sending.
        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Cancel();
        }

        _cancellationTokenSource = new CancellationTokenSource();
        // The loop captures its own token, so replacing the field on a later Start does not change
        // which source ends this loop.
        var cancellationToken = _cancellationTokenSource.Token;

        Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (_tifDeviceService.ConnectionStatus == TifDeviceConnectionStatus.Connected &&
                        !_firmwareUpdateOnGoing)
                    {
                        _logger.Trace("KeepAliveService Sending keep alive message");
                        await _tifDeviceService.SendKeepAlive();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    // The wait sits in finally, so a failed send still waits the full interval
                    // before the next try; once the wait is cancelled, the loop condition ends the
                    // loop.
                    try
                    {
                        // Keeping delay inside the while loop in case the service is restarted via Start()
                        await Task.Delay(_keepAliveInterval, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // Exceptions thrown when cancellation token is triggered when delay
                    }
                }
            }
        }, cancellationToken);
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateEndedMessage>(this);
        _cancellationTokenSource.Cancel();
    }
}
