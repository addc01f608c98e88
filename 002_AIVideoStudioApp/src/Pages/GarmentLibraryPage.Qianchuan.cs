using System.Runtime.InteropServices.WindowsRuntime;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>The account token a Qianchuan import is prepared under when none is handed in.</summary>
    static string PreparedSupplierAssetsToken => Services.Settings.CloudAccountToken ?? "";

    /// <summary>
    /// Plans the import of the chosen Qianchuan products. The plan is made here, at once, from the
    /// drafts alone (its key is the drafts' and token's); the import dialog it opens picks the
    /// pictures.
    /// </summary>
    static Task<(QianchuanSupplierImportPlan Plan, IReadOnlyList<QianchuanSupplierImportDraft> Drafts)> PlanSupplierImportAsync(
        IReadOnlyList<QianchuanSupplierImportDraft> drafts, string token, bool firstLaunch, CancellationToken ct) =>
        drafts.Count == 0
            ? Task.FromException<(QianchuanSupplierImportPlan, IReadOnlyList<QianchuanSupplierImportDraft>)>(new InvalidOperationException("请勾选带详情链接的商品。"))
            : Task.FromResult((new QianchuanSupplierImportPlan(), drafts));

    /// <summary>Shows a product's cover from its address; a cover that cannot be had leaves the image empty.</summary>
    static async Task DownloadImageAsync(QianchuanPromotionClient client, string url, Image image, CancellationToken ct)
    {
        try
        {
            var bytes = await Services.HttpClient.GetByteArrayAsync(url, ct);
            using var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            stream.Seek(0);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            image.Source = bitmap;
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { Services.Logger.Write("千川商品封面：" + error.Message); }
    }
}
