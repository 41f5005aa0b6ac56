/*
 * Resolves product image links and media packets from the backend. Each successful result is
 * cached per media index in concurrent dictionaries, so repeat requests skip the network. Device
 * type and variant are first mapped to a media index through CatalogService, whose catalog must
 * already be loaded. Failures return null and are not cached, so the next call retries.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Robotics.ConsumerProgramming.Interfaces;
using NLog;
using System.Threading;

using System.Web;


namespace Robotics.ConsumerProgramming.Managers;

public class MediaService
{
    private readonly HttpClient _client;
    private readonly CatalogService _catalogService;
    private readonly string _baseUrl;
    private readonly ILogger _logger;

    /// <summary>
    /// Entries are only added on success and never removed.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _successfullImageRetrievals;
    /// <summary>
    /// An empty packet is stored like any other but is not served from here; see the Count check in
    /// GetMediaPacket.
    /// </summary>
    private readonly ConcurrentDictionary<int, Dictionary<string, Uri>> _successfullMediaPacketRetrievals;

    public MediaService(
        HttpClient client,
        ISettings settings,
        CatalogService catalogService,
        string baseUrl = ConsumerBackendApiBase.LiveUrl)
    {
        this._client = client;
        this._catalogService = catalogService;
        this._baseUrl = baseUrl;
        this._logger = LogManager.GetCurrentClassLogger();
        this._successfullImageRetrievals = new ConcurrentDictionary<int, string>();
        this._successfullMediaPacketRetrievals = new ConcurrentDictionary<int, Dictionary<string, Uri>>();
    }


    public async Task<string?> GetProductImageSasUri(int deviceType, int deviceVariant, CancellationToken cancellationToken)
    {
        var mediaIndex = _catalogService!.GetMediaIndex(deviceType, deviceVariant);
        if (mediaIndex == -1)
        {
            _logger.Error($"Media index not found for deviceType: {deviceType}, deviceVariant: {deviceVariant}");
            return null;
        }
        return await GetProductImageSasUri(mediaIndex, cancellationToken);
    }

    public async Task<string?> GetProductImageSasUri(int mediaIndex, CancellationToken cancellationToken)
    {
        // Callers that miss the cache at the same time each send their own request, and the last
        // write wins.
        if (_successfullImageRetrievals.TryGetValue(mediaIndex, out var existingSasUri))
        {
            return existingSasUri;
        }

        var url = $"{_baseUrl}/productimage/{mediaIndex}";
        try
        {
            using var response = await _client.GetAsync(url, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                var sasUri = await response.Content.ReadAsStringAsync();

                // Strip quotes from the response
                sasUri = sasUri.Trim('"');

                // Indexer assignment overwrites instead of throwing when another caller stored
                // this index first.
                _successfullImageRetrievals[mediaIndex] = sasUri;
                return sasUri;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to download media from url: {url}");
        }

        return null;
    }

    public async Task<Dictionary<string, Uri>?> GetMediaPacket(int mediaIndex, CancellationToken cancellationToken)
    {
        var url = $"{_baseUrl}/mediapacket/{mediaIndex}";
        try
        {
            if (this._successfullMediaPacketRetrievals.TryGetValue(mediaIndex, out var existingMediaPacket))
            {
                // An empty cached packet counts as a miss. For example, a packet returned as {} is
                // fetched again on every call until it has entries.
                if (existingMediaPacket.Count > 0)
                {
                    return existingMediaPacket;
                }
            }

            using var response = await _client.GetAsync(url, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // Each JSON value must convert to a Uri; a malformed body throws and is caught
                // below, returning null.
                var mediaPacket = await response.Content.ReadFromJsonAsync<Dictionary<string, Uri>>(cancellationToken);

                this._successfullMediaPacketRetrievals[mediaIndex] = mediaPacket;
                return mediaPacket;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to download media from url: {url}");
        }

        return null;
    }
}
