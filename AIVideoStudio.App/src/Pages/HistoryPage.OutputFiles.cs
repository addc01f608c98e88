/*
 * Downloads cloud task assets either into a stable per-task output folder or into a hashed preview
 * cache, then opens or reveals local files, and rearranges the history layout when the page is
 * resized. SaveAsset drives the flow: it snapshots the account state, reuses an earlier saved file
 * if one still exists, otherwise picks a directory, renames the asset through
 * HistoryDownloadAsset, downloads it, and records the result. Shared state includes the _saving
 * single-operation guard, the _saved and _saveErrors maps keyed by owner|task|asset, and
 * _fingerprint, which is cleared so RenderList redraws.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ShellFileLauncher = AIVideoStudio.App.Platform.ShellFileLauncher;
using ShellFileLocation = AIVideoStudio.App.Platform.ShellFileLocation;

namespace AIVideoStudio.App.Pages;

/// <summary>任务历史页:按云端账号划分的提交记录、状态、素材操作与结果入口。</summary>
public sealed partial class HistoryPage : Page
{
    /// <summary>历史成品目录保持稳定，不能因移动或重打开任务把目录继续漂移。</summary>
    private static string ResolveHistoryOutputDirectory(string mappingFile, string owner, string job,
        string title, bool image, JobRecord? local, string outputRoot)
    {
        // A local record that already has its own image or video directory skips the mapping file;
        // the path is rebuilt from that record.
        var localDirectory = image ? local?.ImageOutputDirectory : local?.VideoOutputDirectory;
        if (!string.IsNullOrWhiteSpace(localDirectory))
            return image ? MediaOutputDirectories.ForImageTask(outputRoot, local!) : MediaOutputDirectories.ForVideoTask(outputRoot, local!);

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(mappingFile))!);
        // The exclusive .lock file serializes the read-modify-write of the mapping across
        // processes, and it is held until the method returns, including during the atomic write
        // below.
        using var writeLock = new FileStream(mappingFile + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        // A mapping file that deserializes to null throws instead of being treated as empty, so
        // recorded directories are not overwritten.
        var directories = File.Exists(mappingFile)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(mappingFile))
                ?? throw new JsonException("历史成品目录记录无法读取，请保留文件后重试。")
            : new Dictionary<string, string>();
        // Keying by owner and job keeps the same job id under two accounts in separate entries.
        var key = owner + "|" + job;
        // The first recorded directory always wins, so later renames or reopened tasks cannot move
        // where outputs land.
        if (directories.TryGetValue(key, out var existing))
            return Path.GetFullPath(existing);
        var directory = local is null
            ? MediaOutputDirectories.ForCloudTask(outputRoot, owner, job, title, image)
            : image
                ? MediaOutputDirectories.ForImageTask(outputRoot, local)
                : MediaOutputDirectories.ForVideoTask(outputRoot, local);
        directories[key] = directory;
        SettingsStore.WriteAtomic(mappingFile, stream => JsonSerializer.Serialize(stream, directories));
        return directory;
    }

    /// <summary>复制已保存的下载语义，并让 ID 哈希换到本机同一绝对路径的独立文件名。</summary>
    private static CloudJobAsset HistoryDownloadAsset(CloudJobAsset asset, string? previousPath = null)
    {
        // The JSON round-trip gives an independent copy, so changing FileName leaves the caller's
        // asset untouched.
        var clone = JsonSerializer.Deserialize<CloudJobAsset>(JsonSerializer.Serialize(asset))!;
        if (!string.IsNullOrWhiteSpace(previousPath))
        {
            // 预览正在使用时也不能换名；只有成功保存到新绝对路径才延续原文件。
            clone.FileName = Path.GetFileName(previousPath);
            return clone;
        }
        var fileName = Path.GetFileName(asset.FileName);
        var extension = Path.GetExtension(fileName);
        // A name without an extension falls back to .mp4 for video assets and to .png for every
        // other kind.
        if (string.IsNullOrWhiteSpace(extension))
            extension = asset.Kind == "video" ? ".mp4" : ".png";
        var label = MediaOutputDirectories.SafeName(
            Path.GetFileNameWithoutExtension(fileName),
            asset.Kind == "video" ? "成片" : "图片");
        // The first 16 hex characters of the SHA-256 of the asset id are lowercased and prefixed
        // to the label, giving a name like identity-label.mp4. Two assets with the same original
        // name therefore get distinct files in one folder.
        var identity = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(asset.Id))).Substring(0, 16).ToLowerInvariant();
        clone.FileName = identity + "-" + label +
            MediaOutputDirectories.SafeName(extension, ".png");
        return clone;
    }

    // 任一保存中拒绝新请求。
    private async Task SaveAsset(HistoryEntry entry, CloudJobAsset asset, bool save)
    {
        // Only one save or preview runs at a time, and nothing starts after the page is cancelled
        // or once the signed-in owner differs from the page's owner.
        if (_saving || _life is null || _life.IsCancellationRequested
            || _owner.Length == 0 || OwnerNow() != _owner) return;
        _saving = true;
        // These values are copied before any await so the later checks can detect an account
        // switch mid-download.
        var owner = _owner;
        var root = _root;
        var token = _token;
        var cancellation = _life.Token;
        try
        {
            if (save && !HistoryEntry.IsOutput(asset))
                throw new InvalidOperationException("输入素材请使用预览，成品目录只保存生成结果。");
            SyncText.Text = save ? "正在保存到本机…" : "正在准备预览…";
            // The three hashes form the preview cache path history-preview/owner/task/asset, so
            // previews from different accounts or tasks never share a folder.
            var ownerHash = Convert.ToHexString(SHA256.HashData(
                Encoding.UTF8.GetBytes(owner))).Substring(0, 16);
            var taskHash = Convert.ToHexString(SHA256.HashData(
                Encoding.UTF8.GetBytes(entry.Id))).Substring(0, 16);
            var assetHash = Convert.ToHexString(SHA256.HashData(
                Encoding.UTF8.GetBytes(asset.Id))).Substring(0, 16);
            var savedKey = owner + "|" + entry.Id + "|" + asset.Id;
            // Previews never consult the saved map; only saves can reuse a recorded path.
            var previousPath = save ? _saved.GetValueOrDefault(savedKey) : null;
            // If the recorded file still exists, nothing is downloaded. If it is gone, the flow
            // continues and re-downloads into the same folder under the same file name.
            if (previousPath is not null && File.Exists(previousPath))
            {
                _saveErrors.Remove(savedKey);
                if (!entry.SavedPaths.Contains(previousPath, StringComparer.OrdinalIgnoreCase))
                    entry.SavedPaths.Add(previousPath);
                SyncText.Text = "已保存到本机";
                return;
            }
            var settings = Services.Settings;
            var outputRoot = string.IsNullOrWhiteSpace(settings.OutputDirectory)
                ? AppPaths.DefaultOutputDirectory
                : settings.OutputDirectory;
            var directory = save
                ? string.IsNullOrWhiteSpace(previousPath)
                    ? ResolveHistoryOutputDirectory(_outputDirectoriesFile, owner,
                        entry.Id, entry.Title, entry.IsImage, entry.Local?.Record, outputRoot)
                    : Path.GetDirectoryName(Path.GetFullPath(previousPath))!
                : Path.Combine(AppPaths.RootDirectory, "history-preview", ownerHash,
                    taskHash, assetHash);
            // Saves use the renamed clone; previews download the asset with its original file
            // name.
            var download = save ? HistoryDownloadAsset(asset, previousPath) : asset;
            var file = await _cloud.DownloadAssetAsync(root, token, download, directory,
                cancellation);
            // A result that arrives after the account changed or the page was cancelled is dropped
            // without touching the UI.
            if (OwnerNow() != owner || _owner != owner || cancellation.IsCancellationRequested) return;
            // For saves the download object is a clone, so its duration is copied back onto the
            // listed asset.
            asset.DurationSeconds = download.DurationSeconds;
            if (save)
            {
                // The new map is written to disk first and replaces _saved only afterwards, so a
                // failed write leaves the in-memory map unchanged.
                var saved = new Dictionary<string, string>(_saved)
                { [savedKey] = file };
                SettingsStore.WriteAtomic(_savedFile,
                    stream => JsonSerializer.Serialize(stream, saved));
                _saved = saved;
                _saveErrors.Remove(savedKey);
                if (!entry.SavedPaths.Contains(file, StringComparer.OrdinalIgnoreCase))
                    entry.SavedPaths.Add(file);
                SyncText.Text = "已保存到本机";
            }
            else
            {
                Launch(file);
                SyncText.Text = "预览已打开";
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Errors are shown and recorded only while the same account is active and the page has
            // not been cancelled.
            if (OwnerNow() == owner && _owner == owner && !cancellation.IsCancellationRequested)
            {
                if (save)
                    _saveErrors[owner + "|" + entry.Id + "|" + asset.Id] = ex.Message;
                SyncText.Text = "保存 / 预览失败，可重试：" + ex.Message;
            }
        }
        finally
        {
            _saving = false;
            if (save)
            {
                // Clearing the fingerprint forces RenderList to rebuild, so the new saved path or
                // error appears.
                _fingerprint = "";
                RenderList();
            }
        }
    }

    // 历史可包含已删除或跨会话遗留的绝对路径。
    private void Launch(string path, string? arguments = null)
    {
        try
        {
            Services.Logger.Write("任务历史打开文件：" + path);
            // The live-photo check is skipped whenever arguments are given.
            if (arguments is null && LivePhotoVideo.IsLivePhoto(path))
            {
                // The viewers are started without awaiting, so Launch returns immediately.
                _ = LivePhotoPreviewDialog.ShowAsync(XamlRoot!, path);
                return;
            }
            if (ImageViewer.IsImagePath(path))
            {
                _ = ImageViewer.ShowAsync(XamlRoot!, path);
                return;
            }
            ShellFileLauncher.Open(path);
        }
        catch (Exception ex)
        {
            // Failures go to the log and to the status bar.
            Services.Logger.Write("任务历史打开文件失败：" + ex);
            ViewModel!.StatusBar = "无法打开：" + ex.Message;
        }
    }

    // Windows 原生资源管理器 + 选中定位，避免 WinUI Launcher 转交失败。
    private void RevealFile(string path)
    {
        try
        {
            Services.Logger.Write("任务历史打开文件夹：" + path);
            ShellFileLocation.Open(path);
            Services.Logger.Write("任务历史已调用资源管理器");
        }
        catch (Exception ex)
        {
            Services.Logger.Write("打开结果所在文件夹失败：" + ex.Message);
            ViewModel!.StatusBar = "无法打开文件位置：" + ex.Message;
        }
    }

    /// <summary>按可用宽度切换宽度维度，保证扣除 16px 间距后的两栏总和不溢出。</summary>
    private void OnLayoutChanged(object sender, SizeChangedEventArgs e)
    {
        // 宽列表让任务标题、缩略图和素材入口都可见；右栏保持公共范围，避免历史区像手机顶栏里的按钮面板。
        var desired = Math.Min(Math.Clamp(e.NewSize.Width * 0.28, 280.0, 420.0), e.NewSize.Width * 0.45);
        // For example, at width 1200 the column is clamp(336, 280, 420) = 336, which is under 540.
        // At width 600 the clamp gives 280, but the 45% cap lowers it to 270.
        DetailColumn.Width = new GridLength(desired);
        ListRow.Height = new GridLength(1, GridUnitType.Star);
        DetailRow.Height = new GridLength(0);
        Grid.SetColumn(DetailCard, 1);
        Grid.SetRow(DetailCard, 0);
        // At width 1200 this is 1200 − 336 − 16 = 848, so the filters stay on one row. At width
        // 1100 it is 776, which switches to the compact two-row filters.
        var detailWidth = e.NewSize.Width - desired - 16;
        var compactDetail = detailWidth < 820;
        // 筛选控件在窄宽度下换行。
        // 只有筛选区在两行模式下才保留第二行高度。
        ToolSecondRow.Height = compactDetail ? GridLength.Auto : new GridLength(0);
        ToolSearchColumn.Width = new GridLength(1, GridUnitType.Star);
        ToolKindColumn.Width = compactDetail ? new GridLength(1, GridUnitType.Star) : new GridLength(120);
        ToolStateColumn.Width = compactDetail ? new GridLength(1, GridUnitType.Star) : new GridLength(120);
        ToolDateColumn.Width = compactDetail ? GridLength.Auto : new GridLength(130);
        // In compact mode the refresh column collapses, and the button moves to row 1, column 3.
        ToolRefreshColumn.Width = compactDetail ? new GridLength(0) : GridLength.Auto;
        // The search box spans all four columns of the first row when the filters wrap.
        Grid.SetColumnSpan(SearchBox, compactDetail ? 4 : 1);
        Grid.SetRow(KindFilter, compactDetail ? 1 : 0);
        Grid.SetColumn(KindFilter, compactDetail ? 0 : 1);
        Grid.SetRow(StateFilter, compactDetail ? 1 : 0);
        Grid.SetColumn(StateFilter, compactDetail ? 1 : 2);
        Grid.SetRow(DateFilter, compactDetail ? 1 : 0);
        Grid.SetColumn(DateFilter, compactDetail ? 2 : 3);
        Grid.SetRow(RefreshButton, compactDetail ? 1 : 0);
        Grid.SetColumn(RefreshButton, compactDetail ? 3 : 4);
    }
    /// <summary>
    /// Describes one action entry with its label and callback; Enabled defaults to true.
    /// </summary>
    private sealed record HistoryAction(string Text, Action Run, bool Enabled = true);
}
