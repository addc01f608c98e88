/*
 * Builds two editing dialogs for the style library page: one to create or edit a style's name and
 * outfit photos, and one to edit a style's text summary. Both refuse to open while _dialogOpen is
 * set, check the session, and pass every style the service returns through UpdateStyle. In the
 * photo dialog, existing photos are removed on the server after a two-click confirmation. Picked
 * files are staged in temp files, hash-checked, sanitized, and then either matched to a photo the
 * service already holds or uploaded and finalized. The dialog's Closing and PrimaryButtonClick
 * handlers then save the name together with the collected changes.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // ===================== 新建 / 编辑 =====================
    private async Task Create(StyleLibraryStyle? current)
    {
        // One dialog at a time: no new dialog while another is open, while the page is busy, or
        // without a client; the outer finally always clears _dialogOpen.
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        // The client is captured once so every nested handler uses the instance present when the
        // dialog opened; ct is the page lifetime token that the cancellation filters below test.
        var client = _client;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            // Editing keeps the style's id; a new style gets a fresh GUID, which uploads use as
            // their target before any save.
            var id = current?.StyleId ?? Guid.NewGuid().ToString();
            // Linked to the page lifetime, cancelled by the dialog's Closed event, and disposed in
            // the inner finally once ShowAsync has returned.
            var previewLifetime = CancellationTokenSource.CreateLinkedTokenSource(ct);
            try
            {
                // removed holds photo ids marked for removal; removedOnServer holds ids whose
                // RemovePhotoAsync call was started; both compare ordinally.
                var removed = new HashSet<string>(StringComparer.Ordinal);
                var removedOnServer = new HashSet<string>(StringComparer.Ordinal);
                // The remove buttons are tracked in a list and by photo id, so a removal committed
                // later can find its button, disable it and drop it.
                var removeButtons = new List<Button>();
                var photoRemoveButtons = new Dictionary<string, Button>(StringComparer.Ordinal);
                var previewGate = new SemaphoreSlim(2);
                var name = new TextBox
                {
                    Header = "风格名称",
                    PlaceholderText = "给这组穿搭起个名字",
                    Text = current?.Name ?? "",
                    MaxLength = 100,
                };
            // Each entry pairs a picked photo's hash with its local path; saves send the paths,
            // and Count feeds the 20-photo limit and the status messages.
            var chosen = new List<(string Hash, string Path)>();
            var choose = new Button { Content = "选择穿搭照片 · 可多选" };
            var previews = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            var previewScroller = new ScrollViewer
            {
                Content = previews,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollMode = ScrollMode.Enabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Height = 150,
                MaxWidth = 480,
            };
            var hint = Text(current is null
                ? "创建只保存名称与照片，不扣提取费用。最多20张照片。"
                : $"已有 {current.Photos.Count} 张照片。移除或新增后，整组提取结果将标为待更新；重新提取需单独确认费用。", 14);
            var message = Text("", 14);
            var panel = new StackPanel { Spacing = 14, MinWidth = 320, MaxWidth = 480 };
            panel.Children.Add(name);
            panel.Children.Add(hint);
            panel.Children.Add(choose);
            panel.Children.Add(previewScroller);
            panel.Children.Add(message);
            var dialog = Dialog(current is null ? "新建风格" : "编辑风格", Scroll(panel), "保存风格");
            dialog.Closed += (_, _) => previewLifetime.Cancel();
            // One tile per existing photo: an image plus a remove button; the image loads in the
            // background and is not awaited.
            foreach (var photo in current?.Photos ?? [])
            {
                var image = new Image
                {
                    Width = 110,
                    Height = 108,
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                };
                var remove = new Button
                {
                    Content = "移除此图",
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                };
                // The accessible name is numbered from the count of buttons added so far, so the
                // first tile gets 1.
                AutomationProperties.SetName(remove, $"移除参考图 {removeButtons.Count + 1}");
                var item = new StackPanel { Spacing = 4, Width = 110 };
                item.Children.Add(image);
                item.Children.Add(remove);
                previews.Children.Add(item);
                removeButtons.Add(remove);
                // Keyed by photo id so the Closing handler can disable the button of a removal it
                // commits.
                photoRemoveButtons[photo.PhotoId] = remove;
                remove.Click += async (_, _) =>
                {
                    // Two-click confirmation: the first click only writes the prompt into message;
                    // a click while message still shows the prompt, from any tile, removes that
                    // tile's photo. Any later message text resets the prompt.
                    if (message.Text == "确定移除？")
                    {
                        var id = photo.PhotoId;
                        // Add returns true only the first time for an id; current is never null
                        // here because the loop runs over its photos, so the photo is removed on
                        // the server at once instead of at save.
                        if (removedOnServer.Add(id) && current is not null)
                        {
                            try
                            {
                                // On success the style view is refreshed, and the button is
                                // disabled and untracked only while the dialog is still loaded.
                                UpdateStyle(await client.RemovePhotoAsync(current.StyleId, id, _lifetime.Token));
                                // The prompt is replaced, so the next remove button asks again.
                                message.Text = "已移除。";
                                if (dialog.IsLoaded)
                                {
                                    removeButtons.Remove(remove);
                                    photoRemoveButtons.Remove(id);
                                    remove.IsEnabled = false;
                                }
                                return;
                            }
                            catch
                            {
                                // Rolling the id back lets a retry call the service again.
                                removedOnServer.Remove(id);
                                message.Text = "移除失败；当前存储尚未改变，请重试。";
                                return;
                            }
                        }
                        // Reached only when the id is already in removedOnServer; removed then
                        // records it locally, and a second record returns early.
                        if (!removed.Add(photo.PhotoId)) return;
                        remove.IsEnabled = false;
                        image.Source = null;
                        // Example: with 3 existing photos and removed.Count at 3, the last-photo
                        // message is shown instead of the generic one.
                        message.Text = removed.Count == current?.Photos.Count ? "最后一张参考图已就绪，保存后移除；若要换图请先新增。" : "已移除，保存后生效。";
                    }
                    else message.Text = "确定移除？";
                };
                _ = LoadVersionedImageAsync(photo, image);
            }
            choose.Click += async (_, _) =>
            {
                var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");
                InitializeWithWindow.Initialize(picker, WindowHandle());
                var picked = await picker.PickMultipleFilesAsync();
                // Closing the picker without a choice returns an empty list.
                if (picked.Count == 0) return;
                string tempSource;
                string tempOrigin;
                try
                {
                    // Staging paths come from the library root plus the process id and are reused
                    // for every file; LocalPath failures surface as ApplicationException and are
                    // shown in message.
                    tempSource = $"{LocalPath(AppPaths.StyleLibraryRoot)}.{Environment.ProcessId}.source.tmp.jpg";
                    tempOrigin = $"{LocalPath(AppPaths.StyleLibraryRoot)}.{Environment.ProcessId}.origin.tmp.png";
                }
                catch (ApplicationException ex)
                {
                    message.Text = ex.Message;
                    return;
                }
                try
                {
                    var selectedHashes = new HashSet<string>(StringComparer.Ordinal);
                    // pendingHashes are hashes picked earlier in this dialog, existingHashes are
                    // the hashes the service currently lists for the style (fetched fresh,
                    // compared case-insensitively), and selectedHashes catches duplicates within
                    // this pick.
                    var pendingHashes = new HashSet<string>(chosen.Select(x => x.Hash), StringComparer.Ordinal);
                    var existingHashes = new HashSet<string>(
                        (current?.Photos.Count ?? 0) == 0
                            ? []
                        : (await client.GetStyleAsync(current!.StyleId, _lifetime.Token)).Photos.Select(x => x.Hash),
                        StringComparer.OrdinalIgnoreCase);
                    // The limit is 20 minus existing photos minus already chosen, capped at 20;
                    // with 12 existing and 3 chosen, at most 5 files are taken. A zero or negative
                    // limit takes none, and removals are not subtracted.
                    foreach (var file in picked.Take(Math.Min(20 - (current?.Photos.Count ?? 0) - chosen.Count, 20)))
                    {
                        var path = LocalPath(file.Path);
                        // Extensions are checked again despite the picker filter; files that fail
                        // this check or have no local path are skipped without a message.
                        if (string.IsNullOrEmpty(path)
                            || (!string.Equals(Path.GetExtension(path), ".jpg", StringComparison.OrdinalIgnoreCase)
                                && !string.Equals(Path.GetExtension(path), ".jpeg", StringComparison.OrdinalIgnoreCase)
                                && !string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase)))
                            continue;
                        // Work runs on a copy: InspectFile, with a 20 MiB limit (20,971,520
                        // bytes), gives the hash and size, and the copy is hashed again before and
                        // after SanitizePng writes the PNG origin. A hash mismatch aborts the
                        // remaining files of this pick.
                        NativeFile.Copy(path, tempSource);
                        var sourceInfo = NativeFile.InspectFile(tempSource, 20L * 1024 * 1024);
                        var sourceReadableHashBeforeDecode = NativeFile.Hash(tempSource);
                        // Every accepted file (.jpg/.jpeg too) gets its decoded copy as the origin.
                        StylePhotoOrigin.SanitizePng(tempSource, tempOrigin);
                        var inputPhoto = new BitmapImage(new Uri(tempOrigin));
                        // The sanitized bytes are read now, before the next file overwrites the
                        // staging paths, and serve as the preview for a photo the service already
                        // holds.
                        var preparationPreview = await NativeFile.ReadAllBytesAsync(tempOrigin, _lifetime.Token);
                        var sourceReadableHashAfterDecode = NativeFile.Hash(tempSource);
                        if (!string.Equals(sourceInfo.Hash, sourceReadableHashBeforeDecode, StringComparison.OrdinalIgnoreCase)
                            || !string.Equals(sourceInfo.Hash, sourceReadableHashAfterDecode, StringComparison.OrdinalIgnoreCase))
                            throw new ApplicationException("图片在处理过程中变化；保留原图未被修改，请重新选择。");
                        // A null Session is handled as a photo that needs no upload; otherwise the
                        // session drives the upload below.
                        var init = await client.CreateUploadInitializationAsync(id, sourceInfo.Hash, sourceInfo.SizeBytes, sourceInfo.Hash, _lifetime.Token);
                        if (init.Session is null)
                        {
                            // Duplicates within one pick are skipped, but a hash already chosen or
                            // already on the style, a missing Photo, or a preview that fails to
                            // load aborts the whole pick.
                            if (!selectedHashes.Add(sourceInfo.Hash))
                                continue;
                            if (pendingHashes.Contains(sourceInfo.Hash)
                                || existingHashes.Contains(sourceInfo.Hash)
                                || init.Photo is null
                                || await LoadInitializationPreviewAsync(init.Photo, preparationPreview) is null)
                                throw new ApplicationException("照片验证失败；保留原图未被修改，请重新选择本地图片。");
                            chosen.Add((sourceInfo.Hash, path));
                        }
                        else
                        {
                            // Both the staged source and the origin are uploaded, and the session,
                            // with init's Photo attached, is finalized. A non-null result must
                            // carry a photo that previews from the local path; it refreshes the
                            // style and skips the generic tile. A null result still records the
                            // file.
                            await client.UploadPreparedSessionAsync(init.Session, tempSource, tempOrigin, sourceInfo.SizeBytes, sourceInfo.Hash, _lifetime.Token);
                            var session = init.Session with { Photo = init.Photo };
                            if (await client.FinalizeStyleUploadAsync(session, _lifetime.Token) is { } finalized)
                            {
                                if (finalized.Photo is null
                                    || await LoadChosenPreviewAsync(finalized.Photo, finalized, path) is null)
                                    throw new ApplicationException("照片上传后验证失败；请重新选择。");
                                chosen.Add((sourceInfo.Hash, path));
                                UpdateStyle(finalized.Style);
                                continue;
                            }
                            chosen.Add((sourceInfo.Hash, path));
                        }
                        // The tile is best effort: its exceptions are swallowed once the photo is
                        // recorded.
                        try
                        {
                            var preview = new Image { Width = 110, Height = 108, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
                            var item = new StackPanel { Spacing = 4, Width = 110 };
                            item.Children.Add(preview);
                            previews.Children.Add(item);
                            if (init.Photo is not null)
                                await LoadInitializationPreviewAsync(init.Photo, preparationPreview, preview);
                            else
                                preview.Source = new BitmapImage(new Uri(path));
                        }
                        catch { } // 预览失败不影响已完成且可校验的上传
                    }
                    // The count covers everything chosen in this dialog, not just this pick.
                    message.Text = "已上传 " + chosen.Count + " 张照片。";
                }
                catch (OperationCanceledException) when (dialog.XamlRoot is null && !ct.IsCancellationRequested)
                {
                    try
                    {
                        UpdateStyle(await client.GetStyleAsync(id, _lifetime.Token));
                        await ShowDetail();
                    }
                    catch { message.Text = "已在后台继续，刷新后查看最新照片状态。"; }
                }
                catch (Exception ex) { message.Text = ex.Message; }
                finally { try { File.Delete(tempSource); } catch { } try { File.Delete(tempOrigin); } catch { } }
            };
            // State shared by the save handlers and the code after ShowAsync: success marks a
            // finished save, saving blocks overlapping saves, and mutated marks server changes
            // that were committed even though the save failed.
            string? submittedName = "";
            var created = current is not null;
            var success = false;
            var saving = false;
            var mutated = false;
            dialog.Closing += async (_, args) =>
            {
                // Closing saves only for a Primary result with a non-blank name on an existing
                // style, and never again once an earlier attempt left mutated set.
                if (args.Result != ContentDialogResult.Primary || string.IsNullOrWhiteSpace(name.Text) || current is null || mutated) return;
                // Also returns, letting the dialog close, when nothing changed or the result would
                // leave no photos; example: 2 photos, both removed, none chosen gives 0.
                if ((!removed.Any() && chosen.Count == 0) || current.Photos.Count(p => !removed.Contains(p.PhotoId)) + chosen.Count == 0) return;
                // Closing is cancelled while the async save runs, under a deferral so that success
                // can set args.Cancel back to false after the awaits.
                var deferral = args.GetDeferral();
                // The primary button is disabled and the close button hidden so the dialog can't
                // be dismissed mid-save; finally restores both if closing stays cancelled.
                args.Cancel = true; saving = true; dialog.PrimaryButtonText = "保存中"; dialog.IsPrimaryButtonEnabled = false; dialog.CloseButtonText = null;
                try
                {
                    // Fixed before any commit: the existing photos not marked for removal.
                    var remaining = current.Photos.Where(p => !removed.Contains(p.PhotoId)).ToList();
                    // Commits the removals not yet sent, one at a time, recording each one and
                    // retiring its button; if no photos would remain, closing stays cancelled and
                    // the irreversible-removal message is shown.
                    foreach (var pendingRemoval in removed.Except(removedOnServer).ToList())
                    {
                        UpdateStyle(await client.RemovePhotoAsync(current.StyleId, pendingRemoval, _lifetime.Token));
                        removedOnServer.Add(pendingRemoval);
                        mutated = true;
                        if (photoRemoveButtons.TryGetValue(pendingRemoval, out var button))
                        {
                            button.IsEnabled = false;
                            removeButtons.Remove(button);
                            photoRemoveButtons.Remove(pendingRemoval);
                        }
                        if (remaining.Count == 0)
                        {
                            message.Text = "最后一张参考图已移除且不可恢复；保存后整组待重新提取。";
                            return;
                        }
                    }
                    // Every removed id must now be on the server, and removed.Count must equal
                    // existing photos minus remaining, which fails when removed holds ids that are
                    // not among current.Photos.
                    if (!removed.IsSubsetOf(removedOnServer) || removed.Count != current.Photos.Count - remaining.Count)
                    {
                        message.Text = "照片移除状态未能完成；请刷新后重试。";
                        return;
                    }
                    // Without new photos only the name is patched at current.Revision; the removal
                    // branch omits PhotoChanges, the other sends an empty list.
                    if (chosen.Count == 0)
                    {
                        if (removed.Count > 0)
                        {
                            var renamed = new StyleLibraryPhotoChanges
                            {
                                Revision = current.Revision,
                                Name = name.Text.Trim(),
                            };
                            UpdateStyle(await client.PatchAsync(current.StyleId,
                                renamed,
                                ct: _lifetime.Token));
                        }
                        else
                            UpdateStyle(await client.PatchAsync(current.StyleId, new StyleLibraryPhotoChanges
                            {
                                Revision = current.Revision,
                                Name = name.Text.Trim(),
                                PhotoChanges = [],
                            }, ct: _lifetime.Token));
                    }
                    else
                    {
                        // Paths, trimmed name and removed ids are sent together; on failure
                        // mutated records whether removals exist, which blocks a later Closing
                        // save and selects the partial-save status.
                        try
                        {
                            UpdateStyle(await client.SaveStyleUploadsAsync(
                                current.StyleId,
                                chosen.Select(p => p.Path).ToArray(),
                                name.Text.Trim(),
                                removed,
                                _lifetime.Token));
                        }
                        catch
                        {
                            mutated = removed.Count > 0;
                            throw;
                        }
                    }
                    // Closing is allowed before the final reload, so if GetStyleAsync throws, the
                    // dialog still closes and only message shows the error.
                    submittedName = name.Text.Trim();
                    args.Cancel = false;
                    success = true;
                    UpdateStyle(await client.GetStyleAsync(current.StyleId, _lifetime.Token));
                }
                catch (OperationCanceledException) when (dialog.XamlRoot is null && !ct.IsCancellationRequested)
                {
                    // The same background-cancellation case as in the picker handler counts as
                    // success.
                    args.Cancel = false; success = true;
                    try { UpdateStyle(await client.GetStyleAsync(current.StyleId, _lifetime.Token)); } catch { }
                }
                catch (Exception ex) { message.Text = ex.Message; }
                finally
                {
                    // The deferral must complete on every path, or the dialog never resumes
                    // closing.
                    saving = false;
                    // A dialog kept open gets its buttons back for another save or a close.
                    if (args.Cancel) { dialog.PrimaryButtonText = "保存风格"; dialog.IsPrimaryButtonEnabled = true; dialog.CloseButtonText = "取消"; }
                    deferral.Complete();
                }
            };
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                // Ignored while the Closing handler is saving. Chosen photos are saved with the name
                // (a photo the service already held is only in chosen); else the name is patched
                // at the revision this dialog's own uploads and removals left the style in.
                if (current is null || saving) return;
                // Cancelling the click keeps the dialog open during the awaits; Hide closes it
                // once the save succeeds.
                args.Cancel = true;
                if (string.IsNullOrWhiteSpace(name.Text)) { message.Text = "请填写风格名称。"; return; }
                saving = true;
                try
                {
                    var style = chosen.Count > 0
                        ? await client.SaveStyleUploadsAsync(current.StyleId, chosen.Select(p => p.Path).ToArray(), name.Text.Trim(), removed, _lifetime.Token)
                        : await client.PatchAsync(current.StyleId, new StyleLibraryPhotoChanges
                    {
                        Revision = _styles.Find(s => s.StyleId == current.StyleId)?.Revision ?? current.Revision,
                        Name = name.Text.Trim(),
                    }, ct: _lifetime.Token);
                    UpdateStyle(style);
                    submittedName = style.Name;
                    success = true;
                    dialog.Hide();
                }
                catch (Exception ex) { message.Text = ex.Message; saving = false; }
            };
            // After the dialog closes, nothing happens unless a save succeeded or server changes
            // were committed; otherwise the detail view is refreshed and the status tells whether
            // photos changed or only part was saved.
            await dialog.ShowAsync();
            if (!success && !mutated) return;
            await ShowDetailSafe();
            Status.Text = success
                ? ((removed.Count > 0 || chosen.Count > 0) ? "参考图已保存，整组风格待重新提取；不会自动扣费。" : "风格已保存，提取需单独确认。")
                : "部分修改已保存，当前展示已同步；" + message.Text;
            }
            finally
            {
                // Disposed only after ShowAsync has returned, so the Closed handler never cancels
                // a disposed source.
                previewLifetime.Dispose();
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = ex.Message; }
        finally { _dialogOpen = false; }
    }

    // ===================== 编辑风格描述 =====================
    private async Task EditSummary(StyleLibraryStyle style)
    {
        // Same single-dialog guard as the photo dialog, but without the busy check.
        if (_dialogOpen || _client is null) return;
        _dialogOpen = true;
        try
        {
            CheckSession();
            var box = new TextBox
            {
                Header = "风格描述",
                Text = style.Summary.Length == 0
                    ? style.Photos.FirstOrDefault(p => p.Status == "SUCCEEDED")?.Summary ?? ""
                    : style.Summary,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Height = 200,
                Width = 430,
                MaxLength = 4000,
            };
            var dialog = Dialog("编辑风格描述", box, "保存描述");
            // Any result other than the primary button leaves the summary unchanged.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            if (string.IsNullOrWhiteSpace(box.Text)) { Status.Text = "基础描述不能为空。"; return; }
            // The session is checked again after the dialog and after the patch, since the dialog
            // may stay open for any length of time.
            CheckSession();
            // The trimmed text is sent; whitespace-only input was already rejected above.
            var updated = await _client.PatchAsync(style.StyleId, null, box.Text.Trim(), _lifetime.Token);
            CheckSession();
            UpdateStyle(updated);
            await ShowDetail();
            Status.Text = "基础描述已保存，默认风格参考会使用新版本。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = ex.Message; }
        finally { _dialogOpen = false; }
    }
}
