/*
 * Fetches a product catalog from the backend's /catalog endpoint once and answers device model
 * lookups against it. LoadCatalogAsync stores the catalog in a field that every lookup reads. It
 * must therefore succeed before any lookup is called, since a lookup on a null field throws
 * NullReferenceException.
 */
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Models;
using NLog;
using System.Threading;

namespace Robotics.ConsumerProgramming.Managers;

public class CatalogService : ConsumerBackendApiBase
{
    private readonly string _baseUrl;
    private readonly ILogger _logger;
    /// <summary>
    /// Stays null until a load succeeds and is never reset, so the first loaded catalog is kept.
    /// </summary>
    private ProductCatalog? _productCatalog;

    public CatalogService(
        HttpClient client,
        string baseUrl = ConsumerBackendApiBase.LiveUrl) : base(client)
    {
        this._baseUrl = baseUrl;
        this._logger = LogManager.GetCurrentClassLogger();
    }

    public bool IsCatalogLoaded => _productCatalog != null;

    public bool IsDeviceSupported(int deviceType, int deviceVariant)
    {
        return _productCatalog!.Models.Any(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
    }

    public int GetMediaIndex(int deviceType, int deviceVariant)
    {
        var model = _productCatalog!.Models.FirstOrDefault(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
        // An unmatched type and variant pair yields -1, which MediaService checks as its not-found
        // marker.
        return model?.MediaGroupIndex ?? -1;
    }

    public IReadOnlyCollection<DeviceModel> GetModelsByBrand(Brand brand)
    {
        return _productCatalog!.Models.Where(m => m.Brand == brand).ToList();
    }
    public string GetModelName(int deviceType, int deviceVariant)
    {
        var model = _productCatalog!.Models.FirstOrDefault(m => m.DeviceType == deviceType && m.DeviceVariant == deviceVariant);
        return model?.Model ?? string.Empty;
    }
    public async Task<bool> LoadCatalogAsync(CancellationToken cancellationToken)
    {
        if (this.IsCatalogLoaded)
        {
            _logger.Info($"Catalog already loaded");
            return true;
        }

        _logger.Info($"Loading catalog");
        var url = $"{this._baseUrl}/catalog";
        var catalog = await this.GetAsync<ProductCatalog>(url, cancellationToken);

        // GetAsync yields null on any HTTP or parsing failure, so the field stays null and a later
        // call tries again.
        if (catalog != null)
        {
            _productCatalog = catalog;

            _logger.Info($"Catalog version:{catalog.CreatedFromVersion} loaded");
        }

        return IsCatalogLoaded;
    }
}
