using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>Product status labels as the page words them.</summary>
    private static class Status
    {
        public static string StatusText(string status) => status == "ready" ? "可用状态" : status;
    }

    /// <summary>
    /// Restores trashed boards through the garment API (the fallback when the workbench refuses):
    /// all of them, or only the one the menu was opened on. Returns how many came back.
    /// </summary>
    private async Task<int> RestoreBoardTrashAsync(bool all)
    {
        var garment = _garment!;
        var restored = 0;
        foreach (var board in _trashedBoards.Where(b => all || Id(b) == _menuAsset).ToArray())
        {
            await _client!.RestoreBoardAsync(garment, Id(board), _lifetime.Token);
            restored++;
        }
        return restored;
    }

    /// <summary>Redraws the open product's heading from its updated record; an archived product shows only Restore.</summary>
    private void FillProductDialog(JsonElement product, Visibility rename, Visibility delete, Visibility restore)
    {
        _archived = IsArchived(product);
        _targetScope = Scope(product);
        Heading.Text = Text(product, "name");
        Subtitle.Text = $"分组 · {ProductGroupName(product)}   ·   商品 ID · {_garment}   ·   {ScopeLabel(_targetScope)}{(_archived ? "   ·   已删除，可恢复" : "   ·   团队共享")}";
        RenameButton.Visibility = _archived ? Visibility.Collapsed : rename;
        DeleteButton.Visibility = _archived ? Visibility.Collapsed : delete;
        RestoreButton.Visibility = _archived ? Visibility.Visible : restore;
        SetEnabled();
    }

    /// <summary>A record's stored local path on this machine; a relative one lies under the app's data folder.</summary>
    private static string Local(string path) =>
        string.IsNullOrEmpty(path) || Path.IsPathRooted(path) ? path : Path.Combine(AppPaths.RootDirectory, path);

    /// <summary>The product's own source photos to send as wear references: primary ones first, one per fingerprint, at most maximum.</summary>
    private IEnumerable<(JsonElement record, string? fingerprint)> SelectGarmentReferenceSources(
        IEnumerable<(JsonElement record, string? fingerprint)> candidates, int maximum) =>
        candidates.Where(x => IsProductMaterialSource(x.record) && IsGenerationMaterial(x.record))
            .OrderByDescending(x => IsPrimaryMaterial(x.record)).DistinctBy(x => x.fingerprint).Take(maximum);

    /// <summary>
    /// Flags the product's boards for rebuilding before a change to their sources is sent: the gallery and
    /// record signatures are cleared, so the next load redraws them whether or not the change lands.
    /// </summary>
    private Task MarkBoardStaleAsync(string reason, string? garment, string scope)
    {
        Services.Logger.Write($"风格板待重建：{reason}，商品 {garment}");
        if (garment == _garment && scope == _scope) _gallerySignature = _recordViewSignature = _recordSyncSignature = "";
        return Task.CompletedTask;
    }
}
