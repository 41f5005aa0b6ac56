/*
 * OpenTifDeviceAsync opens the device on a link, records the status it returns and starts the
 * detection loop. While detection is enabled, each tick sets Connected when the mower answers, or
 * Disconnected unless a reboot is expected. Every status change goes through SetConnectionStatus,
 * and BatteryWatchService reads the result through ConnectionStatus. The other methods send named
 * requests to the device and parse the text answers.
 */
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Models;
using TifBase.Linking;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Holds the connected mower's device for the app's lifetime. An auto-detect loop asks the mower
/// whether it answers and sends a TifDeviceConnectionStatusMessage on each change.
/// </summary>
public class TifDeviceService : IDisposable
{
    private static readonly TimeSpan AutoDetectInterval = TimeSpan.FromSeconds(1);
    private readonly Device _tifDevice = new();
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Null until the first StartDiscover and never reset, so each instance starts the loop at most
    /// once.
    /// </summary>
    private CancellationTokenSource? _autoDetectCancellation;
    /// <summary>
    /// When false the loop keeps ticking but skips detection, so the status stays as it was.
    /// </summary>
    private bool _autoDetectEnabled = true;

    /// <summary>
    /// Stays Unavailable until OpenTifDeviceAsync or the detection loop sets another value.
    /// </summary>
    public TifDeviceConnectionStatus ConnectionStatus { get; private set; } = TifDeviceConnectionStatus.Unavailable;

    public Device GetTifDevice() => _tifDevice;

    /// <summary>Opens the device over the link; the auto-detect loop then finds the mower answering.</summary>
    public async Task<TifDeviceConnectionStatus> OpenTifDeviceAsync(ILink link)
    {
        var status = await _tifDevice.OpenAsync(link);
        SetConnectionStatus(status);
        StartDiscover();
        return status;
    }

    /// <summary>Starts looking for a mower on the link that the device has open.</summary>
    public void StartDiscover()
    {
        // A repeated call, for example from a second OpenTifDeviceAsync, keeps the running loop
        // instead of starting another.
        if (_autoDetectCancellation != null)
        {
            return;
        }

        _autoDetectCancellation = new CancellationTokenSource();
        var cancellationToken = _autoDetectCancellation.Token;
        Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Waits before each check, so the first check comes a second after starting; the
                // delay ignores the token.
                await Task.Delay(AutoDetectInterval, CancellationToken.None);
                // Checks the token again after the wait, so Dispose stops detection even during
                // the last delay.
                if (_autoDetectEnabled && !cancellationToken.IsCancellationRequested)
                {
                    DetectConnected();
                }
            }
        }, cancellationToken);
    }

    public void DisableAutoDetectConnected() => _autoDetectEnabled = false;

    public void EnableAutoDetectConnected() => _autoDetectEnabled = true;

    /// <summary>The mower reboots while its firmware is written, so silence is expected until FirmwareUpdateDidEnd.</summary>
    public void FirmwareUpdateWillBegin() => _tifDevice.RebootExpected = true;

    public void FirmwareUpdateDidEnd() => _tifDevice.RebootExpected = false;

    public Task SendKeepAlive() => _tifDevice.RequestAsync("KeepAlive");

    public async Task<MowerInfo> GetMowerInfoAsync()
    {
        // The requests are awaited one after another; uint.Parse and byte.Parse throw on an answer
        // that is not a plain number in range, for example a DeviceType of 300.
        return new MowerInfo
        {
            SerialNumber = uint.Parse(await _tifDevice.RequestAsync("System.SerialNumber")),
            DeviceType = byte.Parse(await _tifDevice.RequestAsync("System.DeviceType")),
            DeviceVariant = byte.Parse(await _tifDevice.RequestAsync("System.DeviceVariant")),
            BoardTypes = await Task.Run(() => _tifDevice.GetNodes().Select(node => node[1]).ToList()),
            SoftwarePackageVersion = await GetSoftwarePackageVersion()
        };
    }

    public Task<string> GetSoftwarePackageVersion() => _tifDevice.RequestAsync("System.SoftwarePackageVersion");

    public Task<string> GetPinSecurityCodeAsync() => _tifDevice.RequestAsync("System.SecurityCode");

    /// <summary>
    /// The result is 0 to 255, and BatteryWatchService compares it with its threshold of 50.
    /// </summary>
    public async Task<byte> GetBatteryLevelAsync() => byte.Parse(await _tifDevice.RequestAsync("Battery.Level"));

    public void Dispose()
    {
        _autoDetectCancellation?.Cancel();
    }

    private void DetectConnected()
    {
        // With RebootExpected set, a silent mower leaves the status unchanged instead of making it
        // Disconnected.
        if (_tifDevice.IsAnswering())
        {
            SetConnectionStatus(TifDeviceConnectionStatus.Connected);
        }
        else if (!_tifDevice.RebootExpected)
        {
            SetConnectionStatus(TifDeviceConnectionStatus.Disconnected);
        }
    }

    private void SetConnectionStatus(TifDeviceConnectionStatus status)
    {
        // Skipping an unchanged status keeps the once-a-second detection from logging and
        // messaging on every tick.
        if (ConnectionStatus == status)
        {
            return;
        }

        ConnectionStatus = status;
        _logger.Info($"Mower connection status: {status}");
        // Sent on the messenger's shared default instance from whichever thread set the status,
        // often the loop's pool thread.
        WeakReferenceMessenger.Default.Send(new TifDeviceConnectionStatusMessage(status));
    }
}
