/*
 * Supplies settings for Windows. The constructor resolves a BundlesTemp folder under the user's
 * local application data, deletes it with all its contents if it exists and creates it again, so
 * every new instance starts with an empty firmware directory. Only the platform and that directory
 * path are provided; the Python library, download, installer and update-file getters return null.
 */
using System;
using System.IO;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Interfaces;

namespace Robotics.ConsumerProgramming.Models;

public class SettingsWindows : ISettings
{
    private readonly string _firmwareDirectory;

    private readonly string _baseFilePath =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public SettingsWindows()
    {
        _firmwareDirectory = Path.Combine(_baseFilePath, "BundlesTemp");
        if (Directory.Exists(_firmwareDirectory))
        {
            // The recursive delete throws an IOException if a file inside is held open elsewhere,
            // which would abort construction.
            Directory.Delete(_firmwareDirectory, true);
        }

        Directory.CreateDirectory(_firmwareDirectory);
    }

    public Platform GetPlatform()
    {
        return Platform.Windows;
    }

    public string GetFirmwareDirectoryPath()
    {
        return _firmwareDirectory;
    }

    public string GetPythonLibDirectoryPath()
    {
        return null;
    }

    public string GetDownloadDirectoryPath()
    {
        return null;
    }

    public string GetInstallerUrl()
    {
        return null;
    }

    public string GetUpdateFileUrl()
    {
        return null;
    }
}
