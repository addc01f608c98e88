using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// Fields and small helpers the page's parts use and none of them declares.
public sealed partial class HistoryPage : Page
{
    private string SelectedKey = "";
    private List<HistoryEntry> _allEntries = [];
    private string _detailFingerprint = "";
    private string _galleryFingerprint = "";

    private static void CancelPreviewLifetime(ref CancellationTokenSource? lifetime)
    {
        lifetime?.Cancel();
        lifetime?.Dispose();
        lifetime = null;
    }

    /// <summary>The token of one preview's decode, ended with the page as well.</summary>
    private CancellationToken EnsurePreviewLifetime(ref CancellationTokenSource? lifetime)
    {
        lifetime ??= CancellationTokenSource.CreateLinkedTokenSource(_life?.Token ?? CancellationToken.None);
        return lifetime.Token;
    }

    /// <summary>A decode that fails gives a failed preview (logged) instead of an exception in an event handler.</summary>
    private static async Task<ImagePreview> LoadGuardedAsync(Func<Task<ImagePreview>> load)
    {
        try { return await load(); }
        catch (OperationCanceledException) { return new ImagePreview { Failure = "cancelled" }; }
        catch (Exception error)
        {
            Services.Logger.Write("历史预览解码失败：" + error.Message);
            return new ImagePreview { Message = "预览暂时无法显示", Failure = error.Message };
        }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
