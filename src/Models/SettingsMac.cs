/*
 * Sets the Mac paths: firmware bundles go in BundlesTemp under the temp folder, Python libraries
 * in Lib beside the app, and downloads in the home folder's Downloads. Both update URLs are built
 * from the backend URL passed in.
 */
using System;
using System.IO;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Interfaces;

namespace Robotics.ConsumerProgramming.Models;

public class SettingsMac : ISettings
{
    private readonly string _firmwareDirectory = Path.Combine(Path.GetTempPath(), "BundlesTemp");
    private readonly string _consumerBackendUrl;

    /// <summary>
    /// Like SettingsWindows, each new instance empties BundlesTemp, here under the temporary folder.
    /// </summary>
    public SettingsMac(string consumerBackendUrl)
    {
        _consumerBackendUrl = consumerBackendUrl;
        // The recursive delete removes bundles from an earlier run, and CreateDirectory then
        // leaves an empty folder.
        if (Directory.Exists(_firmwareDirectory))
        {
            Directory.Delete(_firmwareDirectory, true);
        }

        Directory.CreateDirectory(_firmwareDirectory);
    }

    public Platform GetPlatform()
    {
        return Platform.Mac;
    }

    public string GetFirmwareDirectoryPath()
    {
        return _firmwareDirectory;
    }

    public string GetPythonLibDirectoryPath()
    {
        return Path.Combine(AppContext.BaseDirectory, "Lib");
    }

    public string GetDownloadDirectoryPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    public string GetInstallerUrl()
    {
        return $"{_consumerBackendUrl}/appupdate/mac/installer";
    }

    public string GetUpdateFileUrl()
    {
        return $"{_consumerBackendUrl}/appupdate/mac/version";
    }
}
