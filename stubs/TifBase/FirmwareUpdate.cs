// Stand-in for the maker's device library TifBase (not served by any registry): sends a firmware
// image to the device over its link, block by block, and reports its progress.
using TifBase.Interfaces;
using TifBase.TifDevice;

namespace TifBase.FirmwareUpdate;

public enum SoftwareType
{
    Application,
    Bootloader
}

public class SwUpdateArgs : EventArgs
{
    public SoftwareType SoftwareType { get; set; }

    public string FileName { get; set; } = string.Empty;

    public uint ImageSize { get; set; }
}

public class SwUpdateArgsEx : EventArgs
{
    public string SoftwareType { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public uint ImageSize { get; set; }
}

public class SwSkipArgs : EventArgs
{
    public SoftwareType SoftwareType { get; set; }

    public string Message { get; set; } = string.Empty;
}

public class SoftwareUpdate
{
    public const int BlockSize = 512;
    private readonly Device _device;
    private readonly IConsoleBuffer? _consoleBuffer;

    public SoftwareUpdate(Device device, IConsoleBuffer? consoleBuffer)
    {
        _device = device;
        _consoleBuffer = consoleBuffer;
    }

    public event EventHandler<SwUpdateArgs>? SoftwareUpdateWillBegin;

    public event EventHandler<SwUpdateArgsEx>? SoftwareUpdateWillBeginEx;

    public event EventHandler<int>? SoftwareUpdateProgress;

    public event EventHandler? SoftwareUpdateCompleted;

    public event EventHandler<SwSkipArgs>? SoftwareUpdateSkipped;

    /// <summary>Writes the image to the device; throws when the device refuses it or the time runs out.</summary>
    public void Execute(string fileName, SoftwareType softwareType, uint timeoutSeconds)
    {
        var image = File.ReadAllBytes(fileName);
        var name = Path.GetFileName(fileName);
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        FireSoftwareUpdateWillBegin(new SwUpdateArgs { SoftwareType = softwareType, FileName = name, ImageSize = (uint)image.Length });
        _device.Request($"SwUpdate.Begin {name} {image.Length}");
        for (var offset = 0; offset < image.Length; offset += BlockSize)
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException($"Writing {name} took more than {timeoutSeconds} s");
            }

            var count = Math.Min(BlockSize, image.Length - offset);
            _device.Request("SwUpdate.Data " + Convert.ToBase64String(image, offset, count));
            FireSoftwareUpdateProgress((int)(100L * (offset + count) / image.Length));
        }

        _device.Request("SwUpdate.End");
        FireSoftwareUpdateCompleted();
    }

    public void FireSoftwareUpdateWillBegin(SwUpdateArgs args) => SoftwareUpdateWillBegin?.Invoke(this, args);

    public void FireSoftwareUpdateWillBeginEx(SwUpdateArgsEx args) => SoftwareUpdateWillBeginEx?.Invoke(this, args);

    public void FireSoftwareUpdateProgress(int progress) => SoftwareUpdateProgress?.Invoke(this, progress);

    public void FireSoftwareUpdateCompleted() => SoftwareUpdateCompleted?.Invoke(this, EventArgs.Empty);

    public void FireSoftwareUpdateSkipped(SwSkipArgs args) => SoftwareUpdateSkipped?.Invoke(this, args);

    public void FireSoftwareUpdateFailed(string message) => _consoleBuffer?.LogError($"Software update failed: {message}");

    public void FireSoftwareUpdateMessage(string message) => _consoleBuffer?.Log(message);
}
