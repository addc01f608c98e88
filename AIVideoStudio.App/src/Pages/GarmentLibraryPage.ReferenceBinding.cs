using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
namespace AIVideoStudio.App.Pages;
public sealed partial class GarmentLibraryPage : Page
{
#if false // second copy: PrepareGarmentReferencesAsync (.ControlsAndReferences.cs) prepares the garment references
    /// <summary>
    /// Returns the ids of server-side reference assets, one per selected source image and in source
    /// order; at most `maximum` sources are accepted, so the result never exceeds it.
    /// </summary>
    private async Task<string[]> BindReferencesAsync(string? sourceGarment = null, List<JsonElement>? sourceRecords = null, int maximum = 9)
    {
        var explicitRecords = sourceRecords is not null;
        // The ?? assignments must run after `foreign` is computed, otherwise a null sourceGarment
        // would compare equal to _garment and hide the distinction.
        var foreign = sourceGarment is not null && sourceGarment != _garment; sourceRecords ??= _records; sourceGarment ??= _garment;
        var sourceAssets = sourceRecords.Where(x => Text(x, "kind") == "ASSET" && IsGenerationMaterial(x) && !IsSourceDeleted(x) && !IsPreparedReference(x)).ToArray();
        var colorSelected = false;
        // 选中颜色时只使用该颜色绑定的原图。
        if (!foreign && !explicitRecords)
        {
            if (ProductColorChoice.SelectedItem is ComboBoxItem { Tag: string[] choice })
            {
                sourceAssets = sourceAssets.Where(x => choice.Contains(Id(x))).ToArray();
                if (sourceAssets.Length == 0) throw new InvalidOperationException("所选颜色的原图已不可用，请刷新或重新绑定颜色图片。");
                colorSelected = true;
            }
        }
        // Without an explicit list or a colour choice, only the cover (or, failing that, the first
        // primary image) is bound, so the result holds at most one id.
        if (!explicitRecords && !colorSelected)
        {
            var cover = GarmentMaterialPresentation.SelectCover(sourceAssets);
            if (cover.ValueKind != JsonValueKind.Object) cover = sourceAssets.FirstOrDefault(IsPrimaryMaterial);
            sourceAssets = cover.ValueKind == JsonValueKind.Object ? [cover] : [];
        }
        // Runs after the narrowing, so a colour selection or cover without a primary image is
        // rejected here, and so is an empty list.
        if (!sourceAssets.Any(IsPrimaryMaterial)) throw new InvalidOperationException("请先选择当前商品的正面主图，背面和细节只能作为辅助资料。");
        if (sourceAssets.Length > maximum) throw new InvalidOperationException($"本次每件商品最多支持{maximum}张参考图，请先选择资料。");
        var ids = new List<string>();
        foreach (var original in sourceAssets)
        {
            var cache = new GarmentReferenceCache(Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "confirmed-references"));
            var sha = Text(Payload(original), "sha256");
            // LastOrDefault takes the newest record with the same id, so a later confirmation wins
            // over earlier copies.
            var confirmed = sourceRecords.LastOrDefault(x => x.TryGetProperty("id", out var i) && i.GetString() == Id(original) && x.TryGetProperty("confirmedReferenced", out var v) && v.ValueKind is JsonValueKind.True);
            if (confirmed.ValueKind == JsonValueKind.Object)
            {
                // An already confirmed image skips face detection and the dialog; only the cache
                // entry is restored, keyed by the original's sha.
                var confirmedCached = await cache.FindAsync(sha, _lifetime.Token) is not null;
                if (!confirmedCached)
                {
                    var p = await CacheOriginalAsync(confirmed);
                    await cache.SaveAsync(sha, p, _lifetime.Token);
                }
                ids.Add(Id(confirmed));
                continue;
            }
            var current = await cache.FindAsync(sha, _lifetime.Token);
            if (current is null)
            {
                var path = await CacheOriginalAsync(original);
                var locator = HeadCrop.Faces ?? throw new InvalidOperationException("人脸检测暂不可用，请稍后重试。");
                var faces = await Task.Run(() => locator.Locate(path), _lifetime.Token);
                current = path;
                // With no faces the original path goes straight into the cache, and no dialog is
                // shown.
                if (faces.Count > 0)
                {
                    using var bitmap = SKBitmap.Decode(path) ?? throw new InvalidOperationException("商品图无法解码。");
                    var folder = Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "references");
                    Directory.CreateDirectory(folder);
                    // The default and lowest crop is two pixels below the lowest face, clamped to
                    // the image; e.g. faces ending at 410 on a 1200-pixel image give 412, range
                    // 412–1199.
                    var cut = new NumberBox { Header = "从顶部裁去的像素（0表示确认此图无人脸）", Minimum = faces.Count > 0 ? Math.Clamp(faces.Max(f => f.Bottom) + 2, 0, bitmap.Height - 1) : 0, Maximum = bitmap.Height - 1, Value = faces.Count > 0 ? Math.Clamp(faces.Max(f => f.Bottom) + 2, 0, bitmap.Height - 1) : 0, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline }; var preview = new Image { MaxHeight = 360, MaxWidth = StyleGalleryMinColumnWidth, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
                    // Each Refresh writes a new PNG and points `current` at it, so earlier
                    // previews stay on disk; the user-facing error fires when the crop leaves no
                    // rows.
                    current = path; void Refresh() { var start = (int)cut.Value; var h = bitmap.Height - start; if (h <= 0 || bitmap.Width <= 0) throw new InvalidOperationException("请将裁剪量调整到小于原图高度。"); using var img = SKImage.FromBitmap(bitmap); using var sub = img.Subset(SKRectI.Create(0, start, bitmap.Width, h)); using var png = sub.Encode() ?? throw new InvalidOperationException("去头参考图编码失败。"); var mid = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png"); File.WriteAllBytes(mid, png.ToArray()); preview.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(mid)); current = mid; }; Refresh(); var preview_update = new Button { Content = "更新裁剪预览" }; preview_update.Click += (_, _) => Refresh();
                    var body = new StackPanel { Spacing = 10 }; body.Children.Add(new TextBlock { Text = "原图会保留。请检查衣领、肩线和衣服是否完整。如果帽子等被误识别成人脸，或裁剪位置不合适，可选择“不裁切，使用原图”。确认后会记住这张图的选择。", TextWrapping = TextWrapping.Wrap, MaxWidth = StyleGalleryMinColumnWidth }); body.Children.Add(preview); body.Children.Add(cut); body.Children.Add(preview_update);
                    var useOriginal = new CheckBox { Content = "不裁切，使用原图" }; body.Children.Add(useOriginal);
                    // The secondary button confirms; choosing the original resets `current` to the
                    // uncropped path, and any other result cancels the whole binding.
                    var check = ProductDialog(faces.Count > 0 ? "去头参考图预览" : "确认服装参考图", body, "确认参考图"); check.SecondaryButtonClick += (_, _) => { if (useOriginal.IsChecked == true) current = path; else Refresh(); }; if (await check.ShowAsync() != ContentDialogResult.Secondary) throw new OperationCanceledException("已取消参考图确认。");
                }
                current = await cache.SaveAsync(sha, current, _lifetime.Token);
            }
            await using var stream = File.OpenRead(current);
            var uploadSha = Convert.ToHexString(await SHA256.HashDataAsync(stream, _lifetime.Token));
            CheckIdentity();
            // A foreign image whose uploaded bytes equal the catalog original is reused by id
            // without uploading.
            if (foreign && uploadSha.Equals(sha, StringComparison.OrdinalIgnoreCase)) { ids.Add(Id(original)); continue; }
            var result = foreign
                ? await _client.UploadCatalogReferenceAsync(_garment, sourceGarment, Id(original), current, $"catalog:{Id(original)}:{uploadSha}", _lifetime.Token)
                : await _client.UploadAssetAsync(_garment, current, $"reference:{Id(original)}:{uploadSha}", "WEAR_REFERENCE", Id(original), _lifetime.Token);
            CheckIdentity();
            ids.Add(Id(result));
            _records.Add(result);
        }
        return ids.ToArray();
    }
#endif
}
