/*
 * Shared HTTP helpers for backend clients. The constructor prepares default headers on the
 * supplied HttpClient, and derived services call GetAsync for JSON data or the download methods
 * for raw content. DownloadFileAsync and GetAsync catch request failures, log them and report them
 * as false or default instead of throwing, so callers must check the return value.
 */
using NLog;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Robotics.ConsumerProgramming.Managers;

public abstract class ConsumerBackendApiBase
{
    public const string DevUrl = "https://consumer-backend-api-dev.example";
    public const string LiveUrl = "https://consumer-backend-api.example";
    private const string _clientSecretHeaderName = "x-client-secret";
    private const string _clientSecret = "<client-secret>";

    protected readonly HttpClient Client;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    protected ConsumerBackendApiBase(HttpClient client)
    {
        this.Client = client;
        // Each derived instance runs this on the client it receives; the Contains check keeps a
        // reused client from getting the header appended a second time.
        if (!Client.DefaultRequestHeaders.Contains(_clientSecretHeaderName))
        {
            Client.DefaultRequestHeaders.Add(_clientSecretHeaderName, _clientSecret);
        }
        // The ??= keeps any cache-control header already set; otherwise requests ask caches
        // neither to serve stored copies nor to store responses.
        Client.DefaultRequestHeaders.CacheControl ??= new CacheControlHeaderValue
        {
            NoCache = true,
            NoStore = true,
            MustRevalidate = true
        };
    }

    protected async Task<bool> DownloadFileAsync(string url, Stream outputStream, CancellationToken cancellationToken)
    {
        try
        {
            var response = await this.Client.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
                // Copies from the stream's current position without seeking or closing
                // outputStream, which stays owned by the caller.
                await contentStream.CopyToAsync(outputStream, cancellationToken);
                return true;
            }

            // A non-success status is logged with its reason phrase and falls through to return
            // false.
            _logger.Error($"Failed to download bundle from url: {url}, reason: {response.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to download bundle from url: {url}");
        }

        return false;
    }

    /// <summary>
    /// Downloads into a new file at path; a failed download leaves no file.
    /// </summary>
    protected async Task<bool> DownloadToFileAsync(string url, string path, CancellationToken cancellationToken)
    {
        bool downloaded;
        // File.Create truncates an existing file, and its exceptions are not caught here. The
        // block closes the file before the delete below runs.
        await using (var file = File.Create(path))
        {
            downloaded = await DownloadFileAsync(url, file, cancellationToken);
        }

        if (!downloaded)
        {
            File.Delete(path);
        }

        return downloaded;
    }

    protected async Task<T?> GetAsync<T>(string url, CancellationToken cancellationToken)
    {
        try
        {
            var response = await this.Client.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                // Default System.Text.Json options match property names case-sensitively; a parse
                // error throws and is caught below, giving default.
                return JsonSerializer.Deserialize<T>(content);
            }

            _logger.Error($"Failed to get data from url: {url}, reason: {response.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to get data from url: {url}");
        }

        // For reference types default is null, which is what LoadCatalogAsync tests for.
        return default;
    }
}
