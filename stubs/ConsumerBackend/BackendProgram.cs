// Stand-in for the consumer backend API (catalog, product images, media packets, firmware bundles, application updates) that can't be had here.
// Run: dotnet run --project stubs/ConsumerBackend -- --urls http://127.0.0.1:5080 [--data DIR]
// Every answer comes from the data folder (default: data/ next to the built assembly); a missing file or folder answers 404.
using System.IO.Compression;
using Microsoft.AspNetCore.StaticFiles;

namespace Robotics.ConsumerBackend;

public static class BackendProgram
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var dataRoot = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
        var mediaRoot = Path.Combine(dataRoot, "media");
        var contentTypes = new FileExtensionContentTypeProvider();
        var app = builder.Build();

        static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";
        static string MediaUrl(HttpRequest r, params string[] segments) =>
            $"{BaseUrl(r)}/media/{string.Join('/', segments.Select(Uri.EscapeDataString))}";

        app.MapGet("/catalog", () =>
        {
            var file = Path.Combine(dataRoot, "catalog.json");
            return File.Exists(file) ? Results.File(file, "application/json") : Results.NotFound();
        });

        app.MapGet("/productimage/{mediaIndex:int}", (int mediaIndex, HttpRequest request) =>
            File.Exists(Path.Combine(mediaRoot, mediaIndex.ToString(), "product.png"))
                ? Results.Json(MediaUrl(request, mediaIndex.ToString(), "product.png"))
                : Results.NotFound());

        app.MapGet("/mediapacket/{mediaIndex:int}", (int mediaIndex, HttpRequest request) =>
        {
            var folder = Path.Combine(mediaRoot, mediaIndex.ToString());
            if (!Directory.Exists(folder)) return Results.NotFound();
            var packet = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                var key = Path.GetRelativePath(folder, file).Replace('\\', '/');
                if (key == "product.png") continue;
                packet[key] = MediaUrl(request, [mediaIndex.ToString(), .. key.Split('/')]);
            }
            return Results.Json(packet);
        });

        app.MapGet("/media/{**path}", (string? path) =>
        {
            if (string.IsNullOrEmpty(path)) return Results.NotFound();
            var file = Path.GetFullPath(Path.Combine(mediaRoot, path));
            if (!file.StartsWith(mediaRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return Results.NotFound();
            if (!File.Exists(file)) return Results.NotFound();
            if (!contentTypes.TryGetContentType(file, out var type)) type = "application/octet-stream";
            return Results.File(file, type);
        });

        app.MapGet("/bundle/{deviceType:int}/{deviceVariant:int}", (int deviceType, int deviceVariant) =>
        {
            var folder = Path.Combine(dataRoot, "bundles", $"{deviceType}.{deviceVariant}");
            if (!Directory.Exists(folder)) return Results.NotFound();
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, zip, CompressionLevel.Fastest, includeBaseDirectory: false);
            return Results.File(zip.ToArray(), "application/zip", $"{deviceType}.{deviceVariant}.zip");
        });

        app.MapGet("/appupdate/{platform}/version", (string platform) =>
        {
            var file = Path.Combine(dataRoot, "appupdate", platform, "version.txt");
            return File.Exists(file) ? Results.Json(File.ReadAllText(file).Trim()) : Results.NotFound();
        });

        app.MapGet("/appupdate/{platform}/installer", (string platform) =>
        {
            var file = Path.Combine(dataRoot, "appupdate", platform, "installer");
            return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
        });

        return app;
    }
}
