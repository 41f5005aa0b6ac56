/*
 * Runs a background loop that reads the battery once a second, but only while TifDeviceService
 * reports Connected. The first low reading gets a warning in the log and the message, and then the
 * loop stops. Start restarts the watch and Dispose stops it.
 */
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using Robotics.ConsumerProgramming.Messages;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Watches the connected mower's battery and sends one LowBatteryMessage when the level falls
/// below the 50% that the low-battery page asks the user to charge above.
/// </summary>
public class BatteryWatchService : IDisposable
{
    public const byte LowBatteryLevel = 50;
    private static readonly TimeSpan WatchInterval = TimeSpan.FromSeconds(1);
    private readonly TifDeviceService _tifDeviceService;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    private CancellationTokenSource _cancellationTokenSource = new();

    public BatteryWatchService(TifDeviceService tifDeviceService)
    {
        _tifDeviceService = tifDeviceService;
    }

    public void Start()
    {
        // Cancels the loop of an earlier Start before making a new source, so that loop ends at
        // its next check.
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = _cancellationTokenSource.Token;

        Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (_tifDeviceService.ConnectionStatus == TifDeviceConnectionStatus.Connected)
                    {
                        var batteryLevel = await _tifDeviceService.GetBatteryLevelAsync();
                        // A reading of 49 triggers the message; 50 does not.
                        if (batteryLevel < LowBatteryLevel)
                        {
                            _logger.Warn($"Battery level low: {batteryLevel}%");
                            WeakReferenceMessenger.Default.Send(new LowBatteryMessage(batteryLevel));
                            // Returning ends the loop, so the message goes out once per Start;
                            // watching again needs another Start.
                            return;
                        }
                    }
                }
                catch (IOException e)
                {
                    // A failed read is logged and the loop goes on to the next poll.
                    _logger.Error(e, "Failed to read the battery level");
                }

                // The delay ignores the token, so a cancelled loop ends only after the current
                // one-second wait.
                await Task.Delay(WatchInterval, CancellationToken.None);
            }
        }, cancellationToken);
    }

    public void Dispose()
    {
        _cancellationTokenSource.Cancel();
    }
}
