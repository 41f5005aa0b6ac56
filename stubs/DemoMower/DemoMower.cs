// Stand-in for the maker's mower simulator Robotics.DemoMower (not served by any registry): a
// simulated mower that answers the device's requests over its SerialIo from its MowerModel.
using System.Security.Cryptography;
using Robotics.DemoMower.Models;
using TifBase.Linking;

namespace Robotics.DemoMower;

public class DemoMower
{
    private readonly TimeSpan _flashWriteDelay;
    private readonly Action<string>? _requestLog;
    private readonly object _sync = new();
    private Dictionary<string, Func<string, string>>? _definitions;
    private MemoryStream? _image;
    private string _imageName = string.Empty;
    private long _imageSize;

    /// <param name="flashWriteDelay">How long the mower takes to write one block of a firmware image (40 ms when null).</param>
    /// <param name="requestLog">Told every request that reaches the mower.</param>
    public DemoMower(MowerModel mowerModel, TimeSpan? flashWriteDelay, Action<string>? requestLog)
    {
        MowerModel = mowerModel;
        _flashWriteDelay = flashWriteDelay ?? TimeSpan.FromMilliseconds(40);
        _requestLog = requestLog;
        MowerModel.System.SecurityCode ??= RandomNumberGenerator.GetInt32(100_000_000).ToString("D8");
        SerialIo = new DemoSerialIo(this);
    }

    public MowerModel MowerModel { get; }

    /// <summary>The cable to the mower. It answers once the definitions are loaded.</summary>
    public DemoSerialIo SerialIo { get; }

    /// <summary>Loads the requests that the mower understands.</summary>
    public Task PreloadTifDefinitionsAsync()
    {
        _definitions = new Dictionary<string, Func<string, string>>
        {
            ["Ping"] = _ => string.Empty,
            ["KeepAlive"] = _ => string.Empty,
            ["System.SerialNumber"] = _ => MowerModel.System.SerialNumber.ToString(),
            ["System.DeviceType"] = _ => MowerModel.System.DeviceType.ToString(),
            ["System.DeviceVariant"] = _ => MowerModel.System.DeviceVariant.ToString(),
            ["System.SecurityCode"] = _ => MowerModel.System.SecurityCode!,
            ["System.SoftwarePackageVersion"] = _ => MowerModel.Nodes[0].Software.Split('_')[^1],
            ["Battery.Level"] = _ => MowerModel.Battery.BatteryLevel.ToString(),
            ["Nodes"] = _ => string.Join(";", MowerModel.Nodes.Select(n => $"{n.Id}|{n.Name}|{n.Software}")),
            ["SwUpdate.Begin"] = BeginImage,
            ["SwUpdate.Data"] = WriteImage,
            ["SwUpdate.End"] = EndImage
        };
        return Task.CompletedTask;
    }

    internal string Answer(string request)
    {
        _requestLog?.Invoke(request);
        if (_definitions == null)
        {
            throw new IOException("The mower does not answer");
        }

        var space = request.IndexOf(' ');
        var name = space < 0 ? request : request[..space];
        var argument = space < 0 ? string.Empty : request[(space + 1)..];
        if (!_definitions.TryGetValue(name, out var handler))
        {
            return $"ERR unknown request {name}";
        }

        try
        {
            lock (_sync)
            {
                var value = handler(argument);
                return value.Length == 0 ? "OK" : $"OK {value}";
            }
        }
        catch (Exception e) when (e is FormatException or InvalidOperationException)
        {
            return $"ERR {e.Message}";
        }
    }

    // "SwUpdate.Begin {fileName} {size}"
    private string BeginImage(string argument)
    {
        var split = argument.LastIndexOf(' ');
        _imageName = argument[..split];
        _imageSize = long.Parse(argument[(split + 1)..]);
        _image = new MemoryStream();
        return string.Empty;
    }

    private string WriteImage(string argument)
    {
        var image = _image ?? throw new InvalidOperationException("No update begun");
        image.Write(Convert.FromBase64String(argument));
        Thread.Sleep(_flashWriteDelay);
        return image.Length.ToString();
    }

    // The image's name starts with the id of the node that it is for: "40.13_Main-App-P005_74.0.bin".
    private string EndImage(string _)
    {
        var image = _image ?? throw new InvalidOperationException("No update begun");
        _image = null;
        if (image.Length != _imageSize)
        {
            throw new InvalidOperationException($"received {image.Length} of {_imageSize} bytes");
        }

        var software = Path.GetFileNameWithoutExtension(_imageName);
        var nodeId = int.Parse(software[..software.IndexOf('.')]);
        var node = MowerModel.Nodes.FirstOrDefault(n => n.Id == nodeId)
                   ?? throw new InvalidOperationException($"no node {nodeId} for {_imageName}");
        node.Software = software;
        return string.Empty;
    }
}

public class DemoSerialIo : ILink
{
    private readonly DemoMower _mower;

    internal DemoSerialIo(DemoMower mower) => _mower = mower;

    public string Transceive(string request) => _mower.Answer(request);
}
