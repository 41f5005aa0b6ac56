/*
 * Builds both backend URLs from one base URL. The version URL feeds the base update check.
 * InstallUpdate fetches the installer, starts it through the shell and ends the process.
 */
using System.Diagnostics;
using Robotics.ConsumerProgramming.Helpers;

namespace Robotics.ConsumerProgramming.Managers.Windows;

public class WindowsUpdateManger : ApplicationUpdateManager
{
    private const string InstallerFileName = "Robotics Mower Upgrade Setup.exe";
    private readonly ISettings _settings;
    private readonly string _installerUrl;

    public WindowsUpdateManger(HttpClient client, ISettings settings, NavigationService navigationService, string baseUrl = LiveUrl)
        : base(client, navigationService, $"{baseUrl}/appupdate/windows/version", NavigationUriHelper.WindowsUpdateAvailablePage)
    {
        _settings = settings;
        _installerUrl = $"{baseUrl}/appupdate/windows/installer";
    }

    /// <summary>
    /// Downloads the installer, starts it and closes the app; nothing happens when the download fails.
    /// </summary>
    public async Task InstallUpdate()
    {
        // Falls back to the temp folder when the settings give null for the download folder.
        var installer = Path.Combine(_settings.GetDownloadDirectoryPath() ?? Path.GetTempPath(), InstallerFileName);
        if (!await DownloadToFileAsync(_installerUrl, installer, CancellationToken.None))
        {
            return;
        }

        // Off Windows, the downloaded file is marked readable, writable and executable for the
        // user so that the shell can start it.
        if (!OperatingSystem.IsWindows())
        {
            File.SetUnixFileMode(installer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
        // Exits with code 0 right after starting the installer, without waiting for it.
        Environment.Exit(0);
    }
}
