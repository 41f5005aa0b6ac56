// Stand-in for .NET MAUI Essentials' Microsoft.Maui.Networking.Connectivity, which has no Linux
// implementation. The network state is computed from System.Net.NetworkInformation: Internet when an
// up, non-loopback, non-tunnel interface has a default gateway, Local when such an interface is up
// without one, None otherwise. ConnectivityChanged is raised from NetworkChange notifications when
// the computed access or profiles actually change.

using System.Net;
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Networking;

/// <summary>The kind of network access currently available.</summary>
public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet,
}

/// <summary>The kind of connection an active interface provides.</summary>
public enum ConnectionProfile
{
    Unknown,
    Bluetooth,
    Cellular,
    Ethernet,
    WiFi,
}

/// <summary>Carries the network state after a change.</summary>
public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
    {
        NetworkAccess = access;
        ConnectionProfiles = connectionProfiles;
    }

    public NetworkAccess NetworkAccess { get; }

    public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
}

/// <summary>Reports the current network state.</summary>
public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }

    IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

    event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

/// <summary>Static access to the default <see cref="IConnectivity"/>.</summary>
public static class Connectivity
{
    public static IConnectivity Current { get; } = new NetworkInformationConnectivity();

    public static NetworkAccess NetworkAccess => Current.NetworkAccess;

    public static IEnumerable<ConnectionProfile> ConnectionProfiles => Current.ConnectionProfiles;

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
    {
        add => Current.ConnectivityChanged += value;
        remove => Current.ConnectivityChanged -= value;
    }
}

/// <summary><see cref="IConnectivity"/> backed by System.Net.NetworkInformation.</summary>
internal sealed class NetworkInformationConnectivity : IConnectivity
{
    private readonly object _gate = new();
    private EventHandler<ConnectivityChangedEventArgs>? _changed;
    private bool _listening;
    private NetworkAccess _lastAccess;
    private ConnectionProfile[] _lastProfiles = [];

    public NetworkAccess NetworkAccess => ComputeAccess(ActiveInterfaces());

    public IEnumerable<ConnectionProfile> ConnectionProfiles => ComputeProfiles(ActiveInterfaces());

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
    {
        add
        {
            lock (_gate)
            {
                _changed += value;
                if (_listening)
                    return;

                // Hooked once, when the first handler subscribes; kept for the process lifetime.
                var active = ActiveInterfaces();
                _lastAccess = ComputeAccess(active);
                _lastProfiles = ComputeProfiles(active);
                NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
                _listening = true;
            }
        }
        remove
        {
            lock (_gate)
            {
                _changed -= value;
            }
        }
    }

    private void OnNetworkChanged(object? sender, EventArgs e)
    {
        EventHandler<ConnectivityChangedEventArgs>? handler;
        NetworkAccess access;
        ConnectionProfile[] profiles;
        lock (_gate)
        {
            var active = ActiveInterfaces();
            access = ComputeAccess(active);
            profiles = ComputeProfiles(active);
            if (access == _lastAccess && profiles.SequenceEqual(_lastProfiles))
                return;

            _lastAccess = access;
            _lastProfiles = profiles;
            handler = _changed;
        }

        handler?.Invoke(this, new ConnectivityChangedEventArgs(access, profiles));
    }

    /// <summary>Interfaces that are up and are neither loopback nor tunnels.</summary>
    private static NetworkInterface[] ActiveInterfaces()
    {
        try
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up
                             && ni.NetworkInterfaceType is not NetworkInterfaceType.Loopback
                                                         and not NetworkInterfaceType.Tunnel)
                .ToArray();
        }
        catch (NetworkInformationException)
        {
            return [];
        }
    }

    private static NetworkAccess ComputeAccess(NetworkInterface[] active)
    {
        if (active.Length == 0)
            return NetworkAccess.None;

        return active.Any(HasDefaultGateway) ? NetworkAccess.Internet : NetworkAccess.Local;
    }

    private static bool HasDefaultGateway(NetworkInterface ni)
    {
        try
        {
            return ni.GetIPProperties().GatewayAddresses
                .Any(g => !g.Address.Equals(IPAddress.Any) && !g.Address.Equals(IPAddress.IPv6Any));
        }
        catch (NetworkInformationException)
        {
            return false;
        }
    }

    private static ConnectionProfile[] ComputeProfiles(NetworkInterface[] active) =>
        active.Select(ni => ni.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet
                    or NetworkInterfaceType.FastEthernetT or NetworkInterfaceType.FastEthernetFx
                    or NetworkInterfaceType.Ethernet3Megabit => ConnectionProfile.Ethernet,
                NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
                _ => ConnectionProfile.Unknown,
            })
            .Distinct()
            .OrderBy(p => p)
            .ToArray();
}
