// Stand-in for the maker's device library TifBase (not served by any registry): firmware bundles.
// A bundle is a zip holding bundle.json (its metadata), Python scripts and firmware images.
using System.Text.Json;
using TifBase.Zip;

namespace TifBase.Bundle;

public class ScriptMethodInfo
{
    public string File { get; set; } = string.Empty;

    public string Method { get; set; } = string.Empty;
}

public class BundleMetadata
{
    public string UniqueDescriptiveName { get; set; } = string.Empty;

    public ScriptMethodInfo CheckFirmware { get; set; } = new();

    public ScriptMethodInfo TestCase { get; set; } = new();
}

public class TifBundle
{
    public const string MetadataFileName = "bundle.json";
    private readonly ZipBundle _zipBundle;
    private readonly string _folder;

    public TifBundle(ZipBundle zipBundle, string folder)
    {
        _zipBundle = zipBundle;
        _folder = folder;
    }

    /// <summary>The folder that the bundle was extracted into.</summary>
    public string ArchiveFolder { get; private set; } = string.Empty;

    public BundleMetadata Metadata { get; private set; } = new();

    public ScriptMethodInfo CheckFirmwareInfo => Metadata.CheckFirmware;

    public void ExtractAndOpen(string file)
    {
        ArchiveFolder = Path.Combine(_folder, $"{Path.GetFileNameWithoutExtension(file)}_{Guid.NewGuid():N}");
        _zipBundle.Extract(file, ArchiveFolder);
        var json = System.IO.File.ReadAllText(Path.Combine(ArchiveFolder, MetadataFileName));
        Metadata = JsonSerializer.Deserialize<BundleMetadata>(json)
                   ?? throw new InvalidDataException($"{file} has no metadata");
    }

    public void CleanUp()
    {
        if (Directory.Exists(ArchiveFolder))
        {
            Directory.Delete(ArchiveFolder, true);
        }
    }
}

/// <summary>Set by a bundle's check-firmware script.</summary>
public class CheckFirmwareResult
{
    public bool Failed { get; set; }

    public bool FirmwareNeedUpdate { get; set; }

    public void Clear()
    {
        Failed = false;
        FirmwareNeedUpdate = false;
    }
}
