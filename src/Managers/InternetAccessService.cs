using Microsoft.Maui.Networking;
using NLog;

using Robotics.ConsumerProgramming.Helpers;

namespace Robotics.ConsumerProgramming.Managers;

public class InternetAccessService : IDisposable
{
    private readonly NavigationService _navigationService;
    private readonly PingService _pingService;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    private NetworkAccess _latestNetworkStatus = NetworkAccess.Unknown;

    public InternetAccessService(NavigationService navigationService, PingService pingService)
    {
        _navigationService = navigationService;
        _pingService = pingService ?? throw new ArgumentNullException(nameof(pingService));
        
        StartTrackInternetConnection();
        HasInternetConnection().ContinueWith(hasInternet => _logger.Info($"{nameof(InternetAccessService)} started with connection profiles: {string.Join(", ", Connectivity.ConnectionProfiles)}. Internet connection: {hasInternet.Result}"));
    }

    /// <summary>
    /// Checks if PC has access to the internet.
    /// </summary>
    /// <returns>
    /// <see langword="true" /> if network connection was found
    /// to be <see cref="NetworkAccess.Internet" /> and a ping could be made to a specific url, otherwise <see langword="false" />.
    /// </returns>
    public async Task<bool> HasInternetConnection()
    {
        var hasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
        if (hasInternet)
        {
            hasInternet = await _pingService.PingHostAsync();
        }

        return hasInternet;
    }

    /// <summary>
    /// Start tracking internet connection status changes.
    /// If it is lost - the app will navigate to No Internet page.
    /// If connection is restored - the app will navigate back to the original page.
    /// </summary>
    public void StartTrackInternetConnection()
    {
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
        _latestNetworkStatus = Connectivity.Current.NetworkAccess;
    }

    /// <summary>
    /// Stop tracking internet connection.
    /// </summary>
    public void StopTrackInternetConnection()
    {
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        _latestNetworkStatus = NetworkAccess.Unknown;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        StopTrackInternetConnection();
    }

    private async void OnConnectivityChanged(object? _, ConnectivityChangedEventArgs e)
    {
        // Sometimes several identical events occur on the same network changes
        // It should check if the event is unique
        if (e.NetworkAccess == _latestNetworkStatus) return;
        
        _latestNetworkStatus = e.NetworkAccess;

        var hasInternet = await HasInternetConnection();
        if (hasInternet)
        {
            _logger.Info($"Internet connection established");
            _navigationService.NavigateBack();
        }
        else
        {
            _logger.Warn($"Internet connection lost");
            _navigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
        }
    }
}
