using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Downloads the latest firmware bundle for a mower's type and variant.
/// </summary>
public class BundleService : ConsumerBackendApiBase
{
    private readonly ISettings _settings;
    private readonly string _baseUrl;

    public BundleService(HttpClient client, ISettings settings, string baseUrl = LiveUrl) : base(client)
    {
        _settings = settings;
        _baseUrl = baseUrl;
    }

    /// <summary>
    /// Saves the bundle into the firmware folder and returns its path, or null when the download fails.
    /// </summary>
    public async Task<string?> DownloadLatestBundleAsync(MowerInfo mowerInfo, CancellationToken cancellationToken = default)
    {
        var path = Path.Combine(_settings.GetFirmwareDirectoryPath(), $"{mowerInfo.DeviceType}.{mowerInfo.DeviceVariant}.zip");
        return await DownloadToFileAsync($"{_baseUrl}/bundle/{mowerInfo.DeviceType}/{mowerInfo.DeviceVariant}", path, cancellationToken)
            ? path
            : null;
    }
}
