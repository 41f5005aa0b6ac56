/*
 * Hands the version URL from the settings and the Mac update page to the base update check. It
 * also fetches the installer package from the settings' installer URL.
 */
using Robotics.ConsumerProgramming.Helpers;

namespace Robotics.ConsumerProgramming.Managers.Mac;

public class MacUpdateManager : ApplicationUpdateManager
{
    public const string InstallerFileName = "Robotics Mower Upgrade.pkg";
    private readonly ISettings _settings;

    public MacUpdateManager(HttpClient client, ISettings settings, NavigationService navigationService)
        : base(client, navigationService, settings.GetUpdateFileUrl(), NavigationUriHelper.MacUpdateAvailablePage)
    {
        _settings = settings;
    }

    /// <summary>
    /// Downloads the installer into the download folder and tells whether it did.
    /// </summary>
    public Task<bool> DownloadUpdateFileAsync()
    {
        var installer = Path.Combine(_settings.GetDownloadDirectoryPath(), InstallerFileName);
        return DownloadToFileAsync(_settings.GetInstallerUrl(), installer, CancellationToken.None);
    }
}
