using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Shared;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Net.Http.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

/// <summary>印花中心：建立 L 码胚衫并逐色逐面校准。</summary>
public sealed partial class PrintCenterPage : Page
{
    sealed partial class BlankCalibrationDialog
    {
        private bool[]? detectEnabled;
        /// <summary>
        /// Copies calibration state onto a geometry node. The node is updated in place, so keys the
        /// state does not cover are kept.
        /// </summary>
        internal void WriteGeometry(JsonObject g, LPrintCalibrationState s, string fileId)
        {
            PrintCalibrationValue v = s.Value;
            g["file_id"] = fileId;
            g["center_x"] = v.CenterX;
            g["neck_y"] = v.NeckY;
            g["printable_box"] = new JsonArray(v.Left, v.Top, v.Right, v.Bottom);
            // The same horizontal scale is written under px_per_cm and px_per_cm_x, so readers of
            // either key get the same value.
            g["px_per_cm"] = s.PixelsPerCm;
            g["px_per_cm_x"] = s.PixelsPerCm;
            g["px_per_cm_y"] = s.PixelsPerCmY;
            g["chest_reference"] = PrintCenterPage.Ref(s.ChestReference);
            g["length_reference"] = PrintCenterPage.Ref(s.LengthReference);
            g["reference_size"] = "L";
            g["size_chart_hash"] = SizeChartHash();
            // These per-image reference keys are removed because the size chart is now carried by
            // reference_size and size_chart_hash.
            g.Remove("reference_length_cm");
            g.Remove("reference_chest_width_cm");
            g["l_image_confirmed"] = s.ImageConfirmed;
            g["image_width"] = s.Width;
            g["image_height"] = s.Height;
            g["approved"] = v.Approved;
            g["calibration_version"] = 3;
            g["source_file_id"] = fileId;
            // This stays empty until the face is approved, so a saved file id alone never counts
            // as confirmed.
            g["confirmed_file_id"] = v.Approved ? fileId : "";
        }
        /// <summary>
        /// Writes the editor's fields back into the selected variant. Nothing happens when no
        /// colour is selected, and only colour and size are written when the face has no image.
        /// </summary>
        internal void SaveCurrent()
        {
            if (current < 0) return;
            variants[current]!["color"] = color.Text.Trim(); variants[current]!["size"] = size.Text.Trim();
            if (state is null || geometry["file_id"] is null) return;
            string fileId = geometry["file_id"]!.ToString();
            WriteGeometry(geometry, state, fileId);
            // A deep clone is stored so later edits to geometry cannot reach the saved variant.
            variants[current]![face] = geometry.DeepClone();
            if (state.Value.Approved)
            {
                // Approved frames become per-face defaults, stored as thousandths of image width.
                // For example, Left 300 on a 1200 px image gives 250.
                var d = calibrationDefaults[face] as JsonObject ?? new JsonObject();
                d["left"] = state.Value.Left / state.Width * 1000;
                d["right"] = state.Value.Right / state.Width * 1000;
                calibrationDefaults[face] = d;
            }
        }
        /// <summary>
        /// Reads the L row and pushes its measurements to every cached state. First throws if the
        /// chart has no L row.
        /// </summary>
        internal void ApplyReferenceSize()
        {
            JsonNode row = sizeChart.First(r => r?["size"]?.ToString() == "L")!;
            // A missing or unparsable measurement becomes 0, which the summary shows as not yet
            // filled in.
            lLength = PrintCenterPage.N(row?["length_cm"], 0); lChest = PrintCenterPage.N(row?["chest_width_cm"], 0);
            lSummary.Text = $"L码 · 衣长 {(lLength > 0 ? lLength.ToString("0.##") : "待填写")} cm · 平铺胸宽 {(lChest > 0 ? lChest.ToString("0.##") : "待填写")} cm";
            foreach (LPrintCalibrationState s in states.Values) s.SetDimensions(lLength, lChest);
            // Every approval in every variant is cleared, because frames drawn against the old L
            // dimensions no longer match.
            foreach (JsonNode v in variants)
                foreach (string f in new[] { "front", "back" })
                    if (v?[f] is JsonObject g) { g["approved"] = false; g["l_image_confirmed"] = false; g["confirmed_file_id"] = ""; }
            ShowState();
            editor.Draw();
        }
        /// <summary>
        /// Rebuilds the whole size chart UI from sizeChart. Each editor writes straight into its
        /// row node.
        /// </summary>
        internal void RenderSizeChart()
        {
            chartPanel.Children.Clear();
            JsonNode[] rows = sizeChart.ToArray();
            for (int i = 0; i < rows.Length; i++)
            {
                JsonNode row = rows[i]!;
                // The L row is the print reference. Its label is read-only and it has no delete
                // button, so the row that ApplyReferenceSize looks up always stays in the chart.
                bool fixedL = row?["size"]?.ToString() == "L";
                TextBox label = PrintCenterPage.Field(fixedL ? "L · 印花开发基准" : "尺码", row?["size"]?.ToString() ?? "");
                label.IsReadOnly = fixedL;
                NumberBox length = PrintCenterPage.Number("衣长 cm", PrintCenterPage.N(row?["length_cm"], double.NaN), 0.1, 300),
                    chest = PrintCenterPage.Number("平铺胸宽 cm", PrintCenterPage.N(row?["chest_width_cm"], double.NaN), 0.1, 300);
#if false // the row's handlers again, storing a cleared box as NaN, which no JSON can hold; SizeChartRowEditor and SizeChartRow (.SizeChartRows.cs) are built
                label.TextChanged += (_, _) => { row["size"] = label.Text.Trim(); };
                foreach (NumberBox n in new[] { length, chest }) n.ValueChanged += (_, _) =>
                {
                    row[n == length ? "length_cm" : "chest_width_cm"] = n.Value;
                    // Editing any measurement rebuilds the panel. Editing an L measurement also
                    // re-applies the reference, which resets approvals.
                    RenderSizeChart(); if (fixedL) { row[n == length ? "length_cm" : "chest_width_cm"] = n.Value; ApplyReferenceSize(); }
                };
                StackPanel panel = PrintCenterPage.Stack(label, length, chest);
                if (!fixedL) panel.Children.Add(PrintCenterPage.Toolbar("删除此尺码", () => { sizeChart.Remove(row); RenderSizeChart(); }));
#endif
                // Each row's editor writes its label and measurements into the row (a cleared box as null);
                // an L measurement re-applies the reference, which resets approvals.
                SizeChartRow owner = new() { row = row, session = this };
                SizeChartRowEditor rowEditor = new() { label = label, length = length, chest = chest, fixedL = fixedL, owner = owner };
                label.TextChanged += rowEditor.LabelChanged; length.ValueChanged += rowEditor.ValueChanged; chest.ValueChanged += rowEditor.ValueChanged;
                StackPanel panel = PrintCenterPage.Stack(label, length, chest);
                if (!fixedL) panel.Children.Add(PrintCenterPage.Toolbar("删除此尺码", owner.Remove));
                chartPanel.Children.Add(new Border { Padding = new Thickness(8), BorderThickness = new Thickness(fixedL ? 2 : 1), BorderBrush = new SolidColorBrush(fixedL ? Colors.MediumPurple : Colors.Gray), Child = panel });
            }
        }
        internal void AddSize()
        {
            // The new row starts with an empty label. Saving rejects it until a size is typed in.
            sizeChart.Add(new JsonObject { ["size"] = "" }); RenderSizeChart();
        }
        /// <summary>
        /// Loads the selected variant's image for the current face. A working copy of its geometry
        /// is used, so edits reach the variant only through SaveCurrent.
        /// </summary>
        internal async Task LoadImageAsync()
        {
            geometry = variants[current]?[face] is JsonObject stored ? stored.DeepClone().AsObject() : new JsonObject();
            var fileId = geometry["file_id"]?.ToString();
            // A face with no uploaded image has no state, and the editor is left empty.
            if (string.IsNullOrEmpty(fileId))
            {
                state = null;
                editor.Clear();
                return;
            }
            // While switching is set, field events ignore the programmatic updates. While loading
            // is set, upload, confirm and save are refused.
            switching = loading = true; editor.Clear();
            try
            {
                using HttpResponseMessage response = await page._client.GetAsync($"files/{fileId}/content", page._life.Token);
                page.Check();
                byte[] b = await response.Content.ReadAsByteArrayAsync(page._life.Token);
                // The dialog can close during the download, so there is nothing left to update.
                if (closed) return;
                using InMemoryRandomAccessStream stream = new(); await stream.WriteAsync(b.AsBuffer()); stream.Seek(0);
                var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
                // Oriented sizes are used so that frame coordinates match the image as displayed
                // after EXIF rotation.
                int width = (int)decoder.OrientedPixelWidth, height = (int)decoder.OrientedPixelHeight;
                // A cached state is reused only when it was built for this same file. A replaced
                // photo always gets fresh calibration. Keys have the form "variantIndex/face".
                state = states.TryGetValue($"{current}/{face}", out LPrintCalibrationState? s) && s.AssetHash == fileId ? s : new(width, height, lLength, lChest);
                state.Load(geometry); state.Initialize(); states[$"{current}/{face}"] = state;
                editor.State = state;
                WriteGeometry(geometry, state, fileId);

                BitmapImage img = new();
                // A second stream is used because the first has already been read by the decoder.
                InMemoryRandomAccessStream canonicalStream = new(); await canonicalStream.WriteAsync(b.AsBuffer()); canonicalStream.Seek(0);
                await img.SetSourceAsync(canonicalStream);
                // current becomes negative when there is no selection, so the image is not shown.
                if (closed || current < 0) return;
                await editor.SetImageAsync(img);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                if (current >= 0)
                {
                    state = null;
                    editor.Clear();
                    error.Text = ex.Message;
                }
            }
            finally { loading = switching = false; }
        }
        /// <summary>
        /// Rebuilds the colour tiles and selects the given index. Setting switching suppresses the
        /// SelectionChanged handler during the rebuild.
        /// </summary>
        internal void RenderColors(int index)
        {
            switching = true;
            colors.Items.Clear();
            foreach (JsonNode entry in variants)
            {
                var tile = new StackPanel { Spacing = 4 };
                tile.Children.Add(PrintCenterPage.Label(entry?["color"]?.ToString() ?? "新颜色", 14));
                // The tile thumbnail prefers the front photo and falls back to the back.
                string preview = entry?["front"]?["file_id"]?.ToString() ?? entry?["back"]?["file_id"]?.ToString() ?? "";
                if (preview.Length > 0) tile.Children.Add(page.Photo(preview, 52));
                tile.Children.Add(PrintCenterPage.Label("正 " + PrintCenterPage.StatusText("front", entry) + " / 背 " + PrintCenterPage.StatusText("back", entry), 11));
                colors.Items.Add(tile);
            }
            colors.SelectedIndex = index; current = index;
            // Size is always shown as L, because calibration is done only on the reference size.
            color.Text = variants[index]?["color"]?.ToString() ?? ""; size.Text = "L";
            switching = false;
        }
        internal void OnFieldChanged(object? a, TextChangedEventArgs b)
        { if (!switching && state is not null) { state.Change(v => v, true); ShowState(); SaveCurrent(); } }
        internal async void OnColorSelected(object? a, SelectionChangedEventArgs b)
        {
            if (switching || colors.SelectedIndex < 0) return;
            // Pending edits are saved under the old index before current changes.
            SaveCurrent();
            switching = true;
            state = null;
            editor.Clear();
            current = colors.SelectedIndex;
            color.Text = variants[current]?["color"]?.ToString() ?? "";
            size.Text = "L";
            switching = false;
            await LoadImageAsync();
        }
        internal async void OnSideSelected(object? a, SelectionChangedEventArgs b) { if (!switching && current >= 0) { SaveCurrent(); face = side.SelectedIndex == 0 ? "front" : "back"; await LoadImageAsync(); } }
        internal void OnToolSelected(object? a, SelectionChangedEventArgs b)
        { editor.Tool = (tool.SelectedItem)?.ToString() ?? "中线"; }
        internal void OnImageConfirmed(object? a, RoutedEventArgs b)
        { if (!switching && state is not null) { state.SetImageConfirmed(true); ShowState(); SaveCurrent(); } }
        internal void OnImageUnconfirmed(object? a, RoutedEventArgs b)
        { if (!switching && state is not null) { state.SetImageConfirmed(false); ShowState(); SaveCurrent(); } }
        internal void Refresh() { ShowState(); SaveCurrent(); }
        internal PrintCalibrationValue ReadFields(PrintCalibrationValue v)
        { v.CenterX = center.Value; v.NeckY = neck.Value; v.Left = left.Value; v.Top = top.Value; v.Right = right.Value; v.Bottom = bottom.Value; return v; }
        /// <summary>
        /// current and face are captured before the picker opens. If the user switches colour or
        /// side while it is open, the upload is dropped.
        /// </summary>
        internal async void OnUploadClick(object? a, RoutedEventArgs b)
        {
            if (loading) return;
            int current = this.current;
            string face = this.face;
            try
            {
                var picker = AIVideoStudio.App.Platform.FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
                string? file = await picker;
                if (file is null || closed || current != this.current || face != this.face) return;
                loading = true;
                // Selection controls are locked so the upload is written to the colour and face
                // captured above.
                upload.IsEnabled = false; colors.IsEnabled = side.IsEnabled = false;
                SaveCurrent();
                JsonElement blank = await PrintCenterPage.UploadBlankImageAsync(page._client, file, page._life.Token);
                page.Check(); if (closed) return;
                // The face is replaced by a bare unapproved node, and its cached state is removed
                // so the next load builds calibration for the new file.
                variants[current]![face] = new JsonObject { ["file_id"] = PrintCenterPage.S(blank, "id"), ["approved"] = false };
                states.Remove($"{current}/{face}");
                // The image is reloaded only if the same colour and face are still shown.
                if (current == this.current && face == this.face) await LoadImageAsync();
            }
            catch (Exception ex) { error.Text = ex.Message; }
            finally { loading = false; upload.IsEnabled = true; colors.IsEnabled = side.IsEnabled = true; }
        }
        internal void Confirm()
        {
            try
            {
                if (state is null || loading) throw new InvalidOperationException("请等待原图读取完成。");
                if (string.IsNullOrWhiteSpace(size.Text)) throw new InvalidOperationException("请填写实际标定尺码。");
                state.Confirm(); SaveCurrent(); ShowState(); RenderColors(current);
            }
            catch (Exception ex) { error.Text = ex.Message; }
        }
        internal void ZoomIn()
        { editor.Zoom(1.25); }
        internal void ZoomOut()
        { editor.Zoom(0.8); }
        internal void Undo()
        { state?.Undo(); ShowState(); editor.Draw(); SaveCurrent(); }
        internal void Redo()
        { state?.Redo(); ShowState(); editor.Draw(); SaveCurrent(); }
        internal void AddColor()
        {
            SaveCurrent();
            variants.Add(new JsonObject { ["color"] = "新颜色", ["size"] = "L" });
            RenderColors(variants.Count - 1);
            _ = LoadImageAsync();
        }
        internal void OnAiTimerTick(object? a, object b)
        {
            aiElapsed++;
            if (aiTotal > 0) aiStatus.Text = $"正在分析 {aiTotal} 张底图 · 已用 {aiElapsed} 秒 · 通常 30–90 秒";
        }
        internal async Task DetectAsync()
        {
            // Variants whose colour equals the preview colour are skipped.
            JsonNode[] selected = variants.Where((_, i) => !IsPreview(i)).Select(v => v!).ToArray();
            if (selected.Length == 0) return;
            SaveCurrent();
            Control[] actions = new Control[] { upload, colors, side, tool, center, neck, left, top, right, bottom };
            // Each control's prior enabled state is recorded by the first of any overlapping runs,
            // so the ones disabled before the run stay disabled afterwards.
            bool[] wasEnabled = detectEnabled ??= Array.ConvertAll(actions, c => c.IsEnabled);
            // Each run takes a new generation, and closing the dialog also bumps it. A run that
            // sees a different number stops and leaves the UI to the newer owner.
            int generation = ++this.generation;
            foreach (Control c in actions) c.IsEnabled = false;
            try
            {
                PrintOpsModels.ArtworkBankState? banks = await PrintAiCore.LoadBanksAsync(page._client, page._life.Token);
                for (int i = 0; i < selected.Length; i++)
                {
                    if (closed || generation != this.generation) return;
                    JsonNode node = selected[i]; string name = node["color"]?.ToString() ?? $"颜色 {i + 1}";
                    int index = variants.IndexOf(node);
                    error.Text = $"AI 处理中 {i + 1}/{selected.Length}：{name}";
                    foreach (string faceName in new[] { "front", "back" })
                    {
                        if (closed || generation != this.generation) return;
                        JsonObject? data = node[faceName] as JsonObject;
                        string fileId = data?["file_id"]?.ToString() ?? "";
                        if (fileId.Length == 0) continue;
                        // Faces not yet opened in the editor get a state built on demand from
                        // their image and stored geometry.
                        if (!states.TryGetValue($"{index}/{faceName}", out LPrintCalibrationState? calibration) || calibration.AssetHash != fileId)
                        {
                            using HttpResponseMessage imageResponse = await page._client.GetAsync($"files/{fileId}/content", page._life.Token);
                            page.Check();
                            byte[] image = await imageResponse.Content.ReadAsByteArrayAsync(page._life.Token);
                            if (closed || generation != this.generation) return;
                            using InMemoryRandomAccessStream stream = new();
                            await stream.WriteAsync(image.AsBuffer());
                            stream.Seek(0);
                            var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
                            calibration = new LPrintCalibrationState((int)decoder.OrientedPixelWidth, (int)decoder.OrientedPixelHeight, lLength, lChest);
                            calibration.Load(data!);
                            calibration.Initialize();
                            states[$"{index}/{faceName}"] = calibration;
                        }
                        PrintArtworkPreset? preset = PrintAiCore.PresetFor(banks, fileId);
                        PrintAiProfile? profile = await PrintAiCore.LoadProfileAsync(page._client, preset, page._life.Token);
                        // A size hint is sent only when a single colour is processed. With several
                        // colours, the typed size belongs to the selected one only.
                        PrintAiResult result = await PrintAiCore.DetectAsync(page._client, fileId, selected.Length > 1 ? null : size.Text.Trim(), preset, profile, page._life.Token);
                        if (closed || generation != this.generation) return;
                        JsonObject candidateJson = result.CandidateJson is null ? new JsonObject() : PrintCenterPage.Obj(result.CandidateJson);
                        // When a body box is returned, the reported image size must still be able
                        // to anchor against the L measurements. If it cannot, the whole run stops
                        // with an error.
                        if (candidateJson["candidates"] is JsonArray candidates
                            && candidates.Any(c => c?["body_box"] is JsonArray body && body.Count == 4))
                        {
                            Windows.Graphics.SizeInt32 imageSize = PrintAiCore.ParseSize(candidateJson["calibrated_image"]);
                            if (!new LPrintCalibrationState(imageSize.Width, imageSize.Height, lLength, lChest).CanAnchor)
                                throw new InvalidOperationException($"{name} {faceName}：借套尺寸与主体框提供的胸围/长度参照不一致，不能绘制框线。");
                        }
                        calibration.Load(candidateJson);
                        calibration.EnsureAnchored();
                        // Results are written to a copy that then replaces the variant's face
                        // node, so the stored geometry is swapped in one step.
                        JsonObject written = data!.DeepClone().AsObject();
                        WriteGeometry(written, calibration, fileId);
                        node[faceName] = written;
                        // Only the face currently in the editor is rebound to the new state.
                        if (index == current && faceName == face)
                        {
                            geometry = written.DeepClone().AsObject();
                            state = calibration;
                            editor.State = calibration;
                            ShowState();
                            editor.Draw();
                        }
                    }
                }
                if (current >= 0) RenderColors(current);
                error.Text = $"AI 完成：已写入 {selected.Length} 个颜色";
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { if (this.generation == generation) error.Text = ex.Message; }
            finally
            {
                // Controls are restored only by the run that still owns them, so a newer run's
                // lockout is not undone.
                if (this.generation == generation)
                {
                    for (int i = 0; i < actions.Length; i++) actions[i].IsEnabled = wasEnabled[i];
                    detectEnabled = null;
                }
            }
        }
        internal async Task SegmentAsync()
        {
            if (state is null) throw new InvalidOperationException("请先等待原图读取完成。");
            var response = await PrintPhotoCore.SegmentAsync(page._client,
                PrintPhotoCore.DecodeAnchors(state.Width, state.Height, state.Value.Left, state.Value.Top, state.Value.Right, state.Value.Bottom),
                "portrait", page._life.Token);
            JsonElement root = response.Root;
            // The mask is requested at the state's full pixel size so it lines up with the
            // displayed image.
            byte[] b = await PrintAiCore.FixedMaskPngAsync(page._client, state.Width, state.Height, PrintPhotoCore.Decode(root.GetProperty("mask_png_base64").GetString() ?? ""), page._life.Token);
            editor.SetMask(b);
        }
        internal void OnDetectClick(object? a, RoutedEventArgs b)
        {
            _ = DetectAsync();
        }
        internal async void OnSegmentClick(object? a, RoutedEventArgs b)
        {
            try { await SegmentAsync(); }
            catch (Exception ex) when (ex is not OperationCanceledException) { error.Text = ex.Message; }
        }
        internal bool IsPreview(int i)
        { return variants[i]?["color"]?.ToString() == page._previewColor; }
        internal async void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            await LoadImageAsync();
        }
        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            // Marks the page closed and bumps generation, so every pending async path returns
            // early.
            closed = true;
            generation++;
            aiTimer.Stop();
        }
        internal async void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The dialog stays open unless the save succeeds, which sets Cancel back to false. The
            // deferral holds the close decision across the await.
            args.Cancel = true;
            if (saving) return;
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            saving = true;
            dialog.IsSecondaryButtonEnabled = false;
            try
            {
                if (loading) throw new InvalidOperationException("请等待底图加载完成再保存。");
                SaveCurrent();
                if (string.IsNullOrWhiteSpace(name.Text) || string.IsNullOrWhiteSpace(code.Text))
                    throw new InvalidOperationException("请在胚衫资料填写名称和款号。");
                node["name"] = name.Text;
                node["code"] = code.Text;
                node["fabric"] = fabric.Text;
                node["weight"] = weight.Text;
                node["sizes"] = sizes.Text;
                node["supplier"] = supplier.Text;
                node["target_scope"] = scopes[category.SelectedIndex];
                node["calibration_defaults"] = calibrationDefaults.DeepClone();
                node["variants"] = variants.DeepClone();
                // Size labels must be non-empty and unique, ignoring case. A measurement may be
                // left out, but if present it must be a finite value from 0.1 to 300 cm.
                HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
                foreach (JsonNode? row in sizeChart)
                {
                    string label = row?["size"]?.ToString()?.Trim() ?? "";
                    if (label.Length == 0 || !seen.Add(label)) throw new InvalidOperationException("尺码不能为空或重复。");
                    foreach (string key in new[] { "length_cm", "chest_width_cm" })
                        if (row?[key] is not null
                            && (!double.IsFinite(PrintCenterPage.N(row[key], double.NaN)) || PrintCenterPage.N(row[key], 0) < 0.1 || PrintCenterPage.N(row[key], 0) > 300))
                            throw new InvalidOperationException("实测尺寸须为0.1至300厘米，未测量请留空。");
                }
                node["size_chart"] = sizeChart.DeepClone();
                node["print_reference_size"] = "L";
                // An existing blank sends its revision back with the update.
                if (existing) node["revision"] = int.Parse(PrintCenterPage.S(original, "revision"));
                JsonElement saved = await page.Api(existing ? "blanks/l-size/" + PrintCenterPage.S(original, "id") : "blanks/l-size", node, existing ? HttpMethod.Put : HttpMethod.Post);
                // On success, the server's response is stored as the current blank.
                page._blank = saved;
                args.Cancel = false;
            }
            catch (Exception ex) { error.Text = ex.Message; }
            finally
            {
                saving = false;
                dialog.IsSecondaryButtonEnabled = true;
                deferral.Complete();
            }
        }
    }
}
