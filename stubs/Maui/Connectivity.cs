// Stand-in for .NET MAUI Essentials' Microsoft.Maui.Networking.Connectivity, which has no Linux
// implementation. The network state is computed from System.Net.NetworkInformation: Internet when an
// up, non-loopback, non-tunnel interface has a default gateway, Local when such an interface is up
// without one, None otherwise. ConnectivityChanged is raised from NetworkChange notifications when
// the computed access changes.
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet
}

public enum ConnectionProfile
{
    Unknown,
    Bluetooth,
    Cellular,
    Ethernet,
    WiFi
}

public class ConnectivityChangedEventArgs : EventArgs
{
    /// <summary>
    /// These event args carry only the access; MAUI's also carry the connection profiles.
    /// </summary>
    public ConnectivityChangedEventArgs(NetworkAccess networkAccess) => NetworkAccess = networkAccess;

    public NetworkAccess NetworkAccess { get; }
}

public class ConnectivityImplementation
{
    public NetworkAccess NetworkAccess
    {
        get
        {
            var active = ActiveInterfaces();
            if (active.Length == 0)
            {
                return NetworkAccess.None;
            }

            return active.Any(i => i.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles => ActiveInterfaces()
        .Select(i => i.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet => ConnectionProfile.Ethernet,
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            _ => ConnectionProfile.Unknown
        })
        .Distinct();

    private static NetworkInterface[] ActiveInterfaces() => NetworkInterface.GetAllNetworkInterfaces()
        .Where(i => i.OperationalStatus == OperationalStatus.Up
                    && i.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
        .ToArray();
}

public static class Connectivity
{
    private static NetworkAccess _lastNetworkAccess;

    static Connectivity()
    {
        _lastNetworkAccess = Current.NetworkAccess;
        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
    }

    public static event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public static ConnectivityImplementation Current { get; } = new();

    public static NetworkAccess NetworkAccess => Current.NetworkAccess;

    public static IEnumerable<ConnectionProfile> ConnectionProfiles => Current.ConnectionProfiles;

    private static void OnNetworkChanged(object? sender, EventArgs e)
    {
        var networkAccess = Current.NetworkAccess;
        // Here only a change of access raises the event; MAUI also raises it when the connection
        // profiles change.
        if (networkAccess != _lastNetworkAccess)
        {
            _lastNetworkAccess = networkAccess;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(networkAccess));
        }
    }
}
