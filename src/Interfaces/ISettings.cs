/*
 * Supplies the platform, local directory paths for firmware, Python libraries and downloads, and
 * two remote URLs as strings.
 */
using Robotics.ConsumerProgramming.Enums;

namespace Robotics.ConsumerProgramming.Interfaces
{
    public interface ISettings
    {
        Platform GetPlatform();

        string GetFirmwareDirectoryPath();

        string GetPythonLibDirectoryPath();

        string GetDownloadDirectoryPath();

        string GetInstallerUrl();

        string GetUpdateFileUrl();
    }
}
