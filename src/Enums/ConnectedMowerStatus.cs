/*
 * Steps and outcomes of checking a connected mower, from collecting device information to firmware
 * availability.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum ConnectedMowerStatus
    {
        CollectingDeviceInfo,
        DeviceNotSupported,
        SearchingForFirmware,
        FailedToDownloadFirmware,
        FirmwareUpToDate,
        FirmwareUpdateAvailable
    }
}
