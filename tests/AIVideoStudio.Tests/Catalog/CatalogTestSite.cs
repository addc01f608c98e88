using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.Catalog;

/// <summary>A signed-in garment client on a fresh stand-in, and a temporary folder for pictures.</summary>
public abstract class CatalogTestSite : IAsyncLifetime
{
    /// <summary>
    /// A unique folder per instance, so parallel test classes never share files.
    /// </summary>
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "aivideo-catalog-tests", Guid.NewGuid().ToString("N"));
    protected static readonly CancellationToken None = CancellationToken.None;
    protected readonly HttpClient Http = new();
    /// <summary>
    /// Set in InitializeAsync; null until then.
    /// </summary>
    protected CloudStandIn.StandIn StandIn = null!;
    protected CloudGarmentClient Client = null!;
    protected string Token = null!;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Folder);
        StandIn = await CloudStandIn.StandIn.StartAsync();
        // The owner starts with a balance of 1000, which tests that charge work read back against.
        Token = await Account.AccountTests.RegisterWithBalanceAsync(StandIn, "owner@example.com", 1000);
        Client = new CloudGarmentClient(Http, StandIn.BaseUrl, Token);
    }

    public async Task DisposeAsync()
    {
        await StandIn.DisposeAsync();
        Http.Dispose();
        Directory.Delete(Folder, true);
    }

    /// <summary>Writes a small picture (or, for other extensions, a text file) under the folder.</summary>
    protected string File(string relative)
    {
        // The relative path may include subfolders, which are created on the way.
        var path = Path.Combine(Folder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Only .png and .jpg files get a real image. Any other extension gets a short text file,
        // so scans meet files that aren't pictures.
        var format = Path.GetExtension(path) switch { ".png" => SKEncodedImageFormat.Png, ".jpg" => SKEncodedImageFormat.Jpeg, _ => (SKEncodedImageFormat?)null };
        if (format is null) { System.IO.File.WriteAllText(path, "not a picture"); return path; }
        // A 40×60 bitmap filled white, encoded at quality 90.
        using var bitmap = new SKBitmap(40, 60);
        bitmap.Erase(SKColors.White);
        using var data = bitmap.Encode(format.Value, 90);
        System.IO.File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
