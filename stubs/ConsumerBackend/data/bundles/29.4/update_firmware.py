# Writes each of this bundle's images to the mower; passes only when every one went through.
from System.IO import Directory, Path
from TifBase.Interfaces import IFirmwareUpdate
from TifBase.FirmwareUpdate import SoftwareType

def update_firmware():
    for image in sorted(Directory.GetFiles(Path.Combine(tifWorkingDirectory, "images"))):
        tifConsole.Log("Updating " + Path.GetFileName(image))
        if not IFirmwareUpdate.SoftwareUpdate(tifFirmwareUpdate, image, SoftwareType.Application):
            tifConsole.LogError("Failed to update " + Path.GetFileName(image))
            return False
    return True
