/*
 * Loads the original base image for the current colour variant and face, reads its real pixel
 * size, and builds or reuses the calibration state that the editor shows for it. LoadAsync works
 * on a copy of the face geometry, downloads and decodes the image, and checks whether the stored
 * calibration is tied to this image's file id, pixel size, calibration version and L reference
 * size. The first load for an authority key creates a state and caches it in states, and later
 * loads of that key reuse the cached state. A generation counter makes sure that only the newest
 * call writes the UI, state or loading flag.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
    private sealed partial class CalibrationSession
    {
        internal async Task LoadAsync()
        {
            error.Text = "";
            // Each call takes a new generation number, so a slower earlier call can see that it
            // has been replaced once its awaits finish.
            int loadGeneration = ++generation;
            state = null;
            editor.Clear();
            loading = true;

            var authorityKey = AuthorityKey();
            // The geometry is deep-cloned, so captured stays fixed for this call even if the
            // variant JSON is replaced while the downloads are awaited.
            geometry = (variants[current][face] as JsonObject)?.DeepClone().AsObject() ?? new JsonObject();
            var captured = geometry;
            var sourceId = geometry["file_id"]?.ToString() ?? "";
            status.Text = sourceId.Length == 0 ? "缺图：请上传此颜色此面的原始底图。" : "正在读取原始底图和真实像素尺寸…";
            try
            {
                // With no source file id nothing is loaded, but the finally block still clears
                // loading.
                if (sourceId.Length == 0) return;
                var data = await page._client.FileAsync(sourceId, page._life.Token);
                page.Check();
                using (var codec = SKCodec.Create(new SKMemoryStream(data)))
                {
                    if (codec == null) throw new InvalidOperationException("原图无法解码");
                    // These are the image's real pixel dimensions, which the stored image_width
                    // and image_height must match.
                    int width = codec.Info.Width, height = codec.Info.Height;
                    var bitmap = await DecodeBitmap(data);
                    // After the awaits, the result is dropped if the session closed, a newer load
                    // started, or the authority key changed.
                    if (closed || loadGeneration != generation || authorityKey != AuthorityKey()) return;
                    var box = captured["printable_box"] as JsonArray;
                    bool valid = N(captured["calibration_version"], 0) == 3 && captured["reference_size"]?.ToString() == "L" && captured["source_file_id"]?.ToString() == sourceId && N(captured["image_width"], 0) == width &&
                        N(captured["image_height"], 0) == height;
                    // A cached state for this authority key takes priority, so the JSON geometry
                    // only seeds a key's first load.
                    if (!states.TryGetValue(authorityKey, out state))
                    {
                        // Missing values fall back to the image: for a 1200x1600 image, center_x
                        // becomes 600 and the printable box becomes 0,0,1200,1600.
                        state = new LPrintCalibrationState(width, height, new PrintCalibrationValue(N(captured["center_x"], width / 2.0), N(captured["neck_y"], 0),
                            N(box?.ElementAtOrDefault(0), 0), N(box?.ElementAtOrDefault(1), 0), N(box?.ElementAtOrDefault(2), width),
                            N(box?.ElementAtOrDefault(3), height), 0, false, 0, 0, 0, 0, 0));
                        state.SetDimensions(lLength, lChest);
                        var chartHash = captured["size_chart_hash"]?.ToString() ?? "";
                        // A stored size chart hash is compared when present, otherwise the stored
                        // L length and chest centimetres are compared.
                        bool sameReferenceSize = chartHash.Length > 0 ? chartHash == SizeChartHash() :
                            N(captured["reference_length_cm"], 0) == lLength && N(captured["reference_chest_width_cm"], 0) == lChest;
                        // Confirmation and approval come back only when the binding is valid and
                        // the L reference size is unchanged.
                        state.Restore(Missing("chest_reference", captured), Missing("length_reference", captured), valid && sameReferenceSize && captured["l_image_confirmed"]?.ToString() == "true",
                            valid && sameReferenceSize && captured["confirmed_file_id"]?.ToString() == sourceId && captured["approved"]?.ToString() == "true");
                        states[authorityKey] = state;
                    }
                    editor.SetImage(bitmap, state);
                    Refresh();
                    if (!valid) error.Text = "标定缺少可信的原图坐标/尺度绑定，或款级L码已变更。已标为待复核，请重新测距并确认。";
                }
            }
            catch (Exception e) { if (loadGeneration == generation) error.Text = e.Message; }
            finally { if (loadGeneration == generation) loading = false; }
        }
    }
}
