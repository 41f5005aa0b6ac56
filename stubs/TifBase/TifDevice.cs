// Stand-in for the maker's device library TifBase (not served by any registry): the device that
// the app talks to over a link. It has no driver for real hardware; a link is handed to it.
using TifBase.Linking;

namespace TifBase.TifDevice;

public enum TifDeviceConnectionStatus
{
    Unavailable,
    Disconnected,
    RadioInitializing,
    Opened,
    Connected
}

/// <summary>
/// A device reached over the link in LinkHost. Requests are text lines; the device answers
/// "OK [value]" or "ERR message".
/// </summary>
public class Device
{
    public LinkHost LinkHost { get; } = new();

    /// <summary>Set while a firmware update runs, when the device may reboot and be silent for a while.</summary>
    public bool RebootExpected { get; set; }

    public Task<TifDeviceConnectionStatus> OpenAsync(ILink link)
    {
        LinkHost.Open(link);
        return Task.FromResult(TifDeviceConnectionStatus.Opened);
    }

    public string Request(string request)
    {
        var answer = LinkHost.Send(request);
        if (answer.StartsWith("OK"))
        {
            return answer.Length > 3 ? answer[3..] : string.Empty;
        }

        throw new IOException($"{request}: {answer}");
    }

    public Task<string> RequestAsync(string request) => Task.Run(() => Request(request));

    public bool IsAnswering()
    {
        try
        {
            Request("Ping");
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>The software of each node, such as "40.12_Main-App-P005_73.2".</summary>
    public string[] GetNodeSoftware() => GetNodes().Select(n => n[2]).ToArray();

    /// <summary>Each node as its id, name and software.</summary>
    public IEnumerable<string[]> GetNodes() =>
        Request("Nodes").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(n => n.Split('|'));
}
