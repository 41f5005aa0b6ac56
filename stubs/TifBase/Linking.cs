// Stand-in for the maker's device library TifBase (not served by any registry): the link layer.
// A link carries one request line to the device and brings back its answer line.
namespace TifBase.Linking;

/// <summary>A link to a device, such as a serial cable.</summary>
public interface ILink
{
    /// <summary>Sends one request and returns the device's answer; throws IOException when the device does not answer.</summary>
    string Transceive(string request);
}

/// <summary>Holds the open link and lets one request at a time cross it.</summary>
public class LinkHost
{
    private readonly object _sync = new();
    private ILink? _link;

    public bool IsOpen => _link != null;

    public void Open(ILink link) => _link = link;

    public string Send(string request)
    {
        lock (_sync)
        {
            var link = _link ?? throw new IOException("No link is open");
            return link.Transceive(request);
        }
    }
}

public interface INode
{
}

public interface ILoginHandler
{
    bool LoginService();
}
