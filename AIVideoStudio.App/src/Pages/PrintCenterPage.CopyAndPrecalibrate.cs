using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using WinRT.Interop;
using Page = Microsoft.UI.Xaml.Controls.Page;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    // Second copies of CopySource and CopyScale (PrintCenterPage.SizeChartRows.cs), the closure ApplyToOtherColorsAsync builds.
#if false
    private sealed class CalibrationCopySource
    {
        public LPrintCalibrationState source;
    }

    private sealed partial class CalibrationCopyScale
    {
        public double sx;
        public double sy;
        public CalibrationCopySource copy;
    }
#endif

    private sealed partial class BlankCalibrationDialog
    {
        private async Task ApplyToOtherColorsAsync()
        {
            // Only an approved layout on the selected colour may be copied, and never while
            // another load, save or AI run could be rewriting the same variant entries.
            if (calibrating || loading || saving || closed || current < 0 || state == null || !state.Value.Approved)
                return;

            var origin = new CopySource();
            origin.source = state;
            string faceName = face;
            int applied = 0;
            int skipped = 0;

            for (int index = 0; index < variants.Count; index++)
            {
                var scale = new CopyScale();
                scale.copy = origin;
                // The selected colour is the source itself; an absent face entry is silently
                // passed over, while an entry without a photo is counted as skipped.
                if (index == current)
                    continue;

                var target = variants[index][faceName] as JsonObject;
                if (target == null)
                    continue;

                string fileId = target["file_id"]?.ToString() ?? "";
                if (fileId.Length == 0)
                {
                    skipped++;
                    continue;
                }

                double width = N(target["image_width"], 0d);
                double height = N(target["image_height"], 0d);
                // Missing or sub-pixel stored dimensions are treated as unknown, so the target
                // photo is downloaded and only its header is decoded to read width and height; any
                // download or decode failure counts the colour as skipped instead of aborting the
                // loop.
                if (width < 1d || height < 1d)
                {
                    try
                    {
                        byte[] bytes = await page._client.FileAsync(fileId, page._life.Token);
                        using (SKCodec codec = SKCodec.Create(new SKMemoryStream(bytes)))
                        {
                            if (codec == null)
                                throw new InvalidOperationException("底图无法解码");
                            width = codec.Info.Width;
                            height = codec.Info.Height;
                        }
                    }
                    catch
                    {
                        skipped++;
                        continue;
                    }
                }

                // The copy keeps the source's proportions per axis: a 1000×1200 source and a
                // 2000×2400 target give sx = sy = 2, so a chest line from (100,300) to (500,300)
                // becomes (200,600) to (1000,600).
                scale.sx = width / scale.copy.source.Width;
                scale.sy = height / scale.copy.source.Height;

                var copy = new LPrintCalibrationState(width, height, null);
                copy.SetDimensions(lLength, lChest);
                LPrintReference chest = scale.copy.source.ChestReference;
                copy.MeasureChest(chest.X1 * scale.sx, chest.Y1 * scale.sy, chest.X2 * scale.sx, chest.Y2 * scale.sy);
                LPrintReference length = scale.copy.source.LengthReference;
                copy.MeasureLength(length.X1 * scale.sx, length.Y1 * scale.sy, length.X2 * scale.sx, length.Y2 * scale.sy);
                copy.SetImageConfirmed(true);
                copy.Change(scale.Apply, false);

                // The scaled lines can still fail the state's own checks on a photo with different
                // framing; such a colour is left untouched and reported as skipped rather than
                // saved with a bad layout.
                if (!copy.CanConfirm)
                {
                    skipped++;
                    continue;
                }

                copy.Confirm();
                WriteGeometry(target, copy, fileId);
                // The stored entry now comes from a human-approved layout, so the AI confidence
                // and warnings from an earlier pre-calibration no longer describe it and are
                // dropped.
                target.Remove("ai_confidence");
                target.Remove("ai_warnings");
                states[$"{index}/{faceName}"] = copy;
                applied++;
            }

            // Changes live only in memory until the user saves, which the status text states.
            RenderColors(current);
            status.Text = $"已将当前{(faceName == "front" ? "正面" : "背面")}应用到 {applied} 个颜色"
                + (skipped <= 0 ? "" : $"；{skipped} 个颜色缺图或对位不一致，请单独处理")
                + "。保存后生效。";
        }

        private async Task PrecalibrateWithAiAsync()
        {
            if (calibrating || loading || saving || closed)
                return;

            if (lLength <= 0d || lChest <= 0d)
            {
                error.Text = "请先在「胚衫资料」填写款级 L 码衣长和平铺胸宽。";
                return;
            }

            var images = new JsonArray();
            var lookup = new Dictionary<string, (int Index, string Side)>();
            for (int i = 0; i < variants.Count; i++)
            {
                foreach (string sideName in new[] { "front", "back" })
                {
                    string fileId = (variants[i]?[sideName] as JsonObject)?["file_id"]?.ToString() ?? "";
                    // A photo shared by several colours or sides is sent once; its drafts go only
                    // to the first colour and side that used it.
                    if (fileId.Length != 0 && !lookup.ContainsKey(fileId))
                    {
                        lookup[fileId] = (i, sideName);
                        images.Add(new JsonObject
                        {
                            ["fileId"] = fileId,
                            ["color"] = variants[i]?["color"]?.ToString() ?? "",
                            ["side"] = sideName
                        });
                    }
                }
            }

            if (images.Count == 0)
            {
                error.Text = "请先上传至少一张颜色底图。";
                return;
            }

            // The request is capped at 12 images, six colours front and back, before any charge is
            // made.
            if (images.Count > 12)
            {
                error.Text = "一次最多 12 张（6 个颜色正反）；请减少颜色或分批。";
                return;
            }

            // Every control that could change variants or start another action is disabled for the
            // whole request; the finally block re-enables them whatever the outcome.
            calibrating = true;
            aiElapsed = 0;
            aiTotal = images.Count;
            aiStatus.Foreground = Muted;
            aiStatus.Text = $"正在准备 {images.Count} 张底图…";
            aiProgress.IsIndeterminate = true;
            aiProgress.Value = 0d;
            aiProgressPanel.Visibility = Visibility.Visible;
            aiTimer.Start();
            aiButton.IsEnabled = false;
            applyButton.IsEnabled = false;
            colors.IsEnabled = false;
            side.IsEnabled = false;
            upload.IsEnabled = false;
            confirm.IsEnabled = false;
            dialog.IsSecondaryButtonEnabled = false;
            error.Text = "";
            status.Text = $"正在用 AI 预标定 {images.Count} 张图（分析费 ¥0.20）…";

            try
            {
                try
                {
                    JsonElement result = await page._client.SendAsync("calibration/analyze", HttpMethod.Post, new { images }, page._life.Token);
                    page.Check();
                    // The dialog may close while the request is pending; after that no variant or
                    // UI field is touched.
                    if (closed)
                        return;

                    int created = 0;
                    var failures = new List<string>();
                    // A cached result means the service did not bill again, which only changes the
                    // wording of the finish message.
                    bool cached = result.TryGetProperty("cached", out JsonElement cachedElement) && cachedElement.ValueKind == JsonValueKind.True;

                    foreach (JsonElement item in A(result, "items"))
                    {
                        string fileId = S(item, "fileId");
                        if (!lookup.TryGetValue(fileId, out var target))
                            continue;

                        double imageIndex = NE(item, "imageIndex", 0d);
                        // Items that are not objects or that carry ok = false become a failure
                        // line for manual marking; an absent ok flag is treated as success.
                        if (item.ValueKind != JsonValueKind.Object || item.TryGetProperty("ok", out JsonElement ok) && ok.ValueKind == JsonValueKind.False)
                        {
                            failures.Add($"第{imageIndex:0}张：{S(item, "error")}");
                            continue;
                        }

                        double width = NE(item, "width", 0d);
                        double height = NE(item, "height", 0d);
                        JsonElement[] chestLine = A(item, "chestLine");
                        JsonElement[] lengthLine = A(item, "lengthLine");
                        if (width < 1d || height < 1d || chestLine.Length < 4 || lengthLine.Length < 4)
                        {
                            failures.Add($"第{imageIndex:0}张：坐标不完整");
                            continue;
                        }

                        // The service returns coordinates on a 0–1000 scale per axis; a centerX of
                        // 500 on a 1600-pixel-wide photo gives 800 px.
                        double centerX = NE(item, "centerX", 0d) / 1000d * width;
                        double neckY = NE(item, "neckY", 0d) / 1000d * height;
                        var chestReference = new LPrintReference(
                            Num(chestLine[0]) / 1000d * width,
                            Num(chestLine[1]) / 1000d * height,
                            Num(chestLine[2]) / 1000d * width,
                            Num(chestLine[3]) / 1000d * height);
                        var lengthReference = new LPrintReference(
                            Num(lengthLine[0]) / 1000d * width,
                            Num(lengthLine[1]) / 1000d * height,
                            Num(lengthLine[2]) / 1000d * width,
                            Num(lengthLine[3]) / 1000d * height);

                        // Per-side default left and right margins are passed on only when finite
                        // and positive; otherwise the draft is built without them.
                        var defaults = calibrationDefaults[target.Side] as JsonObject;
                        double left = N(defaults?["left"], double.NaN);
                        double right = N(defaults?["right"], double.NaN);

                        LPrintCalibrationState draft = PrintCalibrationDefaults.CreateDraft(
                            width,
                            height,
                            lLength,
                            lChest,
                            centerX,
                            neckY,
                            chestReference,
                            lengthReference,
                            double.IsFinite(left) && left > 0d ? left : (double?)null,
                            double.IsFinite(right) && right > 0d ? right : (double?)null);

                        // A draft needs a positive scale on both axes and a non-empty print box,
                        // or the photo is left for manual marking.
                        if (!(draft.PixelsPerCm > 0d && draft.PixelsPerCmY > 0d
                            && draft.Value.Right > draft.Value.Left
                            && draft.Value.Bottom > draft.Value.Top))
                        {
                            failures.Add($"第{imageIndex:0}张：AI 尺线不可用");
                            continue;
                        }

                        JsonNode variant = variants[target.Index];
                        var entry = variant[target.Side] as JsonObject;
                        // Pre-calibration may fill a side that had no entry object yet, so one is
                        // created in place.
                        if (entry == null)
                        {
                            entry = new JsonObject();
                            variant[target.Side] = entry;
                        }

                        WriteGeometry(entry, draft, fileId);
                        entry["ai_confidence"] = NE(item, "confidence", 0d);
                        entry["ai_warnings"] = new JsonArray(A(item, "warnings").Select(w => JsonValue.Create(w.ToString())).ToArray());
                        states[$"{target.Index}/{target.Side}"] = draft;
                        created++;
                    }

                    RenderColors(current);
                    await LoadImageAsync();
                    if (closed)
                        return;

                    aiTimer.Stop();
                    aiProgress.IsIndeterminate = false;
                    aiProgress.Value = created > 0 ? 100 : 0;
                    aiStatus.Foreground = Muted;
                    aiStatus.Text = $"完成：生成 {created}/{images.Count} 张草稿"
                        + (failures.Count > 0 ? $"，{failures.Count} 张需手标" : "")
                        + (cached ? "（缓存命中，未重复扣费）" : "（已扣 ¥0.20）");
                    status.Text = $"AI 已生成 {created}/{images.Count} 张草稿；逐张核对后点「核对完成」，再点底部「保存胚衫」。";
                    // At most three failures are listed by name to keep the error line short; the
                    // rest are only counted.
                    error.Text = failures.Count == 0
                        ? ""
                        : string.Join("；", failures.Take(3)) + (failures.Count > 3 ? $" 等 {failures.Count} 张需手标" : "");
                    if (created > 0)
                        aiButtonLabel.Text = "重新预标定";
                }
                catch (Exception ex)
                {
                    aiTimer.Stop();
                    aiProgress.IsIndeterminate = false;
                    aiProgress.Value = 0d;
                    aiStatus.Foreground = Ink(255, 120, 120);
                    aiStatus.Text = ex.Message;
                    if (!closed)
                        error.Text = ex.Message;
                }
            }
            finally
            {
                aiTimer.Stop();
                calibrating = false;
                aiButton.IsEnabled = true;
                // The apply button returns only if the current colour still holds an approved
                // layout.
                applyButton.IsEnabled = state != null && state.Value.Approved;
                colors.IsEnabled = true;
                side.IsEnabled = true;
                upload.IsEnabled = true;
                confirm.IsEnabled = true;
                // The dialog's secondary button is restored only while the dialog is still open.
                if (!closed)
                    dialog.IsSecondaryButtonEnabled = true;
            }
        }
    }
}
