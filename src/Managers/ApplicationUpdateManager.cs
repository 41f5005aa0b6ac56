using Robotics.ConsumerProgramming.Helpers;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Compares the app's version with the latest one that the backend offers and, when that is
/// newer, opens the platform's update page.
/// </summary>
public abstract class ApplicationUpdateManager : ConsumerBackendApiBase, IApplicationUpdateManager
{
    private readonly NavigationService _navigationService;
    private readonly string _versionUrl;
    private readonly string _updatePage;

    protected ApplicationUpdateManager(HttpClient client, NavigationService navigationService, string versionUrl, string updatePage)
        : base(client)
    {
        _navigationService = navigationService;
        _versionUrl = versionUrl;
        _updatePage = updatePage;
    }

    public string GetApplicationVersion() => typeof(ApplicationUpdateManager).Assembly.GetName().Version!.ToString(3);

    /// <summary>
    /// An unreachable backend or an unreadable version counts as no update.
    /// </summary>
    public async Task<bool> CheckForUpdate()
    {
        var latestVersion = await GetAsync<string>(_versionUrl, CancellationToken.None);
        if (!Version.TryParse(latestVersion, out var latest) || latest <= Version.Parse(GetApplicationVersion()))
        {
            return false;
        }

        _navigationService.NavigateTo(_updatePage);
        return true;
    }
}
