# Tells whether the mower's node software differs from this bundle's images.
from System.IO import Directory, Path

def check_firmware():
    installed = list(tifDevice.GetNodeSoftware())
    images = [Path.GetFileNameWithoutExtension(f) for f in Directory.GetFiles(Path.Combine(tifWorkingDirectory, "images"))]
    outdated = [i for i in images if i not in installed]
    tifConsole.Log("Installed: %s, bundle: %s" % (", ".join(installed), ", ".join(images)))
    tifCheckFirmwareResult.FirmwareNeedUpdate = len(outdated) > 0
    tifCheckFirmwareResult.Failed = False
