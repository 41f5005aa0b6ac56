/*
 * Tracks the progress of a firmware update as a list of programming steps and exposes the update
 * operations through IFirmwareUpdate. The constructor subscribes to the events of one
 * SoftwareUpdate bound to the current device. Each begin or skip event appends a numbered step,
 * progress and completed events update the newest step, and every change calls UpdateProgress.
 * SoftwareUpdate runs the update with device auto-detection turned off, and the public
 * notification methods forward to the Fire methods of the same SoftwareUpdate. Dispose removes the
 * handlers.
 */
using NLog;

using Robotics.ConsumerProgramming.Models;

using TifBase.FirmwareUpdate;
using TifBase.Interfaces;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Managers;

public class FirmwareUpdateService : IFirmwareUpdate, IDisposable
{
    private readonly SoftwareUpdate _softwareUpdate;
    private readonly TifDeviceService _tifDeviceService;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Steps are only appended and are numbered by position from 1: with two steps listed, the next
    /// gets 3. This class does not clear the list between updates.
    /// </summary>
    private List<ProgrammingItem> _programmingItems = new List<ProgrammingItem>();

    public Action UpdateProgress { get; set; }

    public FirmwareUpdateService(TifDeviceService tifDeviceService)
    {
        _tifDeviceService = tifDeviceService;
        _softwareUpdate = new SoftwareUpdate(_tifDeviceService.GetTifDevice(), null);
        _softwareUpdate.SoftwareUpdateWillBegin += OnSoftwareUpdateWillBegin;
        _softwareUpdate.SoftwareUpdateWillBeginEx += OnSoftwareUpdateWillBeginEx;
        _softwareUpdate.SoftwareUpdateProgress += OnSoftwareUpdateProgress;
        _softwareUpdate.SoftwareUpdateCompleted += OnSoftwareUpdateCompleted;
        _softwareUpdate.SoftwareUpdateSkipped += OnSoftwareUpdateSkipped;
        
    }

    /// <summary>
    /// Returns the live list rather than a snapshot, so callers see later steps as they arrive.
    /// </summary>
    public IReadOnlyCollection<ProgrammingItem>? GetProgress() => _programmingItems;

    private void OnSoftwareUpdateSkipped(object? sender, SwSkipArgs e)
    {
        // A skipped step has no file name and is shown as complete at 100.
        var programmingItem = new ProgrammingItem(_programmingItems.Count + 1, null)
        {
            Progress = 100
        };

        _programmingItems.Add(programmingItem);
        UpdateProgress?.Invoke();
    }

    private void OnSoftwareUpdateCompleted(object sender, EventArgs e)
    {
        // Progress and completion apply to the newest step, so a begin or skip event must have
        // added one first; Last() throws on an empty list.
        _programmingItems.Last().Progress = 100;
        UpdateProgress?.Invoke();
    }

    private void OnSoftwareUpdateProgress(object sender, int e)
    {
        _programmingItems.Last().Progress = e;
        UpdateProgress?.Invoke();
    }

    private void OnSoftwareUpdateWillBeginEx(object sender, SwUpdateArgsEx e)
    {
        _programmingItems.Add(new ProgrammingItem(_programmingItems.Count + 1, e.FileName));
        UpdateProgress?.Invoke();
    }

    private void OnSoftwareUpdateWillBegin(object sender, SwUpdateArgs e)
    {
        // A begin event for a file name already listed is ignored, so a repeated notice does not
        // add a second step; the Ex variant makes no such check.
        if (_programmingItems.Any(item => item.StepName == e.FileName))
        {
            return;
        }

        _programmingItems.Add(new ProgrammingItem(_programmingItems.Count + 1, e.FileName));
        UpdateProgress?.Invoke();
    }

    bool IFirmwareUpdate.SoftwareUpdate(string fileName, SoftwareType softwareType)
    {
        // Auto-detection is turned off before the device is told an update is starting. In the
        // finally block the device is told the update ended and auto-detection is turned back on,
        // so both happen whether Execute succeeds or throws.
        _tifDeviceService.DisableAutoDetectConnected();
        try
        {
            _tifDeviceService.FirmwareUpdateWillBegin();
            _softwareUpdate.Execute(fileName, softwareType, 240u);
            return true;
        }
        catch (Exception e)
        {
            // Any failure is logged and reported as false instead of being passed up to the
            // caller.
            _logger.Error(e);
            return false;
        }
        finally
        {
            _tifDeviceService.FirmwareUpdateDidEnd();
            _tifDeviceService.EnableAutoDetectConnected();
        }
    }

    void IFirmwareUpdate.SoftwareUpdateCompleted()
    {
        _softwareUpdate.FireSoftwareUpdateCompleted();
    }

    public void SoftwareUpdateFailed(string message)
    {
        _softwareUpdate.FireSoftwareUpdateFailed(message);
    }

    public void SoftwareUpdateMessage(string message)
    {
        _softwareUpdate.FireSoftwareUpdateMessage(message);
    }

    public void SoftwareUpdateProgress(int progress)
    {
        _softwareUpdate.FireSoftwareUpdateProgress(progress);
    }

    public void SoftwareUpdateSkipped(SoftwareType softwareType, string message)
    {
        _softwareUpdate.FireSoftwareUpdateSkipped(new SwSkipArgs
        {
            SoftwareType = softwareType,
            Message = message
        });
    }

    public void SoftwareUpdateWillBegin(SoftwareType softwareType, string fileName, uint size)
    {
        _softwareUpdate.FireSoftwareUpdateWillBegin(new SwUpdateArgs
        {
            SoftwareType = softwareType,
            FileName = fileName,
            ImageSize = size
        });
    }

    public void SoftwareUpdateWillBeginEx(string softwareType, string fileName, uint size)
    {
        _softwareUpdate.FireSoftwareUpdateWillBeginEx(new SwUpdateArgsEx
        {
            SoftwareType = softwareType,
            FileName = fileName,
            ImageSize = size
        });
    }

    public bool SkipSoftwareUpdate(string reason, SoftwareType softwareType)
    {
        _softwareUpdate.FireSoftwareUpdateSkipped(new SwSkipArgs { SoftwareType = softwareType, Message = reason });
        // Always returns true after raising the skipped notice.
        return true;
    }

    public void Dispose()
    {
        _softwareUpdate.SoftwareUpdateWillBegin -= OnSoftwareUpdateWillBegin;
        _softwareUpdate.SoftwareUpdateWillBeginEx -= OnSoftwareUpdateWillBeginEx;
        _softwareUpdate.SoftwareUpdateProgress -= OnSoftwareUpdateProgress;
        _softwareUpdate.SoftwareUpdateCompleted -= OnSoftwareUpdateCompleted;
        _softwareUpdate.SoftwareUpdateSkipped -= OnSoftwareUpdateSkipped;
    }
}
