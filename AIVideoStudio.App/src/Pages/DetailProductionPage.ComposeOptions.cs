/*
 * Two probe routines drive the composer page through cycles of resizing and inspecting, and write
 * what they measure as JSON under the app's root directory. TestWorkflowLayout resizes the main
 * window to three sizes and checks a materials grid, its large image and a video element at each
 * one, throwing when a size fails. CapturePreviewWorkflow runs only when environment variables
 * enable it, and at most once per page instance. It either hands off to a reference-preview probe,
 * or saves a PNG for each pair of window width and view-model mode and then checks what the view
 * model's edit operations leave behind. Any exception it hits goes to error.txt instead of
 * propagating.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;
using Wpf = Microsoft.Web.WebView2.Core;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private static async Task TestWorkflowLayout(FrameworkElement surface, MediaPlayerElement video)
    {
        var temp = Path.Combine(AppPaths.RootDirectory, "talking-materials-probe");
        Directory.CreateDirectory(temp);
        var samples = new List<object>();
        // At each size the label's grid cell must follow the grid width: below 560 px it must sit
        // in row 1, column 0, and otherwise in row 0, column 1.
        foreach (var (width, height) in new[] { (1280, 900), (960, 800), (760, 700) })
        {
            App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));
            // The delays let the resize and the layout settle, and UpdateLayout forces a pass, so
            // the Actual* sizes read below reflect the new window size.
            await Task.Delay(350);
            surface.UpdateLayout();
            await Task.Delay(100);
            // Single throws when the named element is missing or appears more than once, which
            // ends the probe with that exception.
            var grid = WorkflowElements(surface).OfType<Grid>().Single(x => x.Name == "WorkflowMaterials");
            var image = WorkflowElements(grid).OfType<Image>().Single(x => x.Name == "WorkflowLargeImage");
            var narrow = grid.ActualWidth < 560;
            // The grid must span all but 100 px of the surface; for example, a surface 900 px wide
            // needs a grid at least 800 px wide.
            var fitsWidth = grid.ActualWidth >= surface.ActualWidth - 100;
            var fitsImage = image.ActualHeight >= 239 && video.ActualHeight >= 299;
            // The label is taken as the grid's second child, and the cast throws if that child is
            // not a FrameworkElement.
            var label = (FrameworkElement)grid.Children[1];
            var positioned = Grid.GetRow(label) == (narrow ? 1 : 0) && Grid.GetColumn(label) == (narrow ? 0 : 1);
            samples.Add(new { width, surface = surface.ActualWidth, grid = grid.ActualWidth, imageH = image.ActualHeight, videoH = video.ActualHeight, narrow, fitsWidth, fitsImage, positioned });
            // The evidence file is rewritten after every sample, so the size that fails, and every
            // size before it, are already on disk when the next line throws.
            await File.WriteAllTextAsync(Path.Combine(temp, "evidence.json"), JsonSerializer.Serialize(new { sampled = true, samples }));
            // On a throw the window is left at the failing size, because the restore below is
            // skipped.
            if (!fitsWidth || !fitsImage || !positioned) throw new InvalidOperationException("复刻讲解大预览布局未通过：" + width);
        }
        App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(1280, 900));
        await Task.Delay(250);
    }

    private async Task CapturePreviewWorkflow()
    {
        // The probe needs AIVIDEO_WORKSPACE_PROBE set to exactly "1" and a non-blank
        // AIVIDEO_DATA_ROOT.
        if (_workspaceProbeStarted ||
            Environment.GetEnvironmentVariable("AIVIDEO_WORKSPACE_PROBE") != "1" ||
            string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT"))) return;
        // The flag is set before the first await, so a second call made while the probe is running
        // returns at the guard.
        _workspaceProbeStarted = true;
        var temp = Path.Combine(AppPaths.RootDirectory, "workspace-probe");
        Directory.CreateDirectory(temp);
        try
        {
            var referenceProbe = Environment.GetEnvironmentVariable("AIVIDEO_REFERENCE_PREVIEW_PROBE");
            // When a reference-preview probe is requested, it replaces the whole workspace
            // sampling and the evidence below.
            if (!string.IsNullOrEmpty(referenceProbe))
            {
                await CaptureReferencePreviewProbeAsync(temp, referenceProbe);
                return;
            }

            var samples = new List<object>();
            var voiceEntryProbe = Environment.GetEnvironmentVariable("AIVIDEO_VOICE_ENTRY_PROBE") == "1";
            // The voice-entry probe narrows the run to 2 widths and 2 modes, which gives 4
            // captures; the full run covers 4 widths and 13 modes, which gives 52. The height is
            // 800 at widths of 1280 or more, and 720 otherwise.
            var captureWidths = voiceEntryProbe ? new[] { 1280, 1024 } : new[] { 1280, 1024, 960, 760 };
            foreach (var width in captureWidths)
            {
                App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(width, width >= 1280 ? 800 : 720));
                var modes = voiceEntryProbe
                    ? new[] { "video-single", "video-specified" }
                    : new[] { "video-single", "video-specified", "video-self-directed", "video-self-specified", "video-collection", "video-group", "photo-original", "photo-specified", "photo-reference", "photo-new", "photo-product", "photo-original-after-product", "photo-product-again" };
                foreach (var mode in modes)
                {
                    // Each mode string is turned into view-model indices. For example,
                    // "video-self-specified" gives video mode, identity 1, capture 2 and
                    // presentation 0, while "photo-product-again" gives image mode, photo capture
                    // 1, identity 0 and pose replication on.
                    ViewModel.IsImageMode = mode.StartsWith("photo");
                    ViewModel.PhotoCaptureModeIndex = mode.StartsWith("photo-product") ? 1 : 0;
                    ViewModel.VideoPresentationIndex = mode == "video-collection" ? 1 : mode == "video-group" ? 2 : 0;
                    ViewModel.VideoIdentityIndex = mode is "video-specified" or "video-self-specified" ? 1 : 0;
                    ViewModel.VideoCaptureIndex = mode.StartsWith("video-self") ? 2 : 0;
                    ViewModel.SelfDirectedDurationIndex = 2;
                    ViewModel.ImageIdentityModeIndex = mode == "photo-specified" ? 1 : mode == "photo-reference" ? 2 : 0;
                    ViewModel.ImageReplicatePose = mode != "photo-new";
                    await Task.Delay(500);
                    UpdateLayout();
                    ResizeWorkspacePreviews();
                    await Task.Delay(250);
                    var renderTarget = new RenderTargetBitmap();
                    // The whole window content is rendered, falling back to the page itself when
                    // that content is not a FrameworkElement.
                    await renderTarget.RenderAsync(App.Window.Content as FrameworkElement ?? this);
                    var pixels = await renderTarget.GetPixelsAsync();
                    using (var stream = File.Create(Path.Combine(temp, $"{width}-{mode}.png")))
                    {
                        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
                        // The pixel size comes from the render target, so the PNG matches the
                        // rendered buffer rather than the logical layout size.
                        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                            (uint)renderTarget.PixelWidth, (uint)renderTarget.PixelHeight, 96, 96,
                            pixels.ToArray());
                        await encoder.FlushAsync();
                        // Every measurement below picks either the image-mode or the video-mode
                        // control, following the mode that was just applied.
                        var isImage = ViewModel.IsImageMode;
                        var clothing = isImage ? ImageClothingScroll : VideoClothingScroll;
                        var photography = isImage ? ImagePhotographyScroll : VideoPhotographyScroll;
                        var identity = isImage ? ImageIdentityScroll : VideoIdentityScroll;
                        var left = isImage ? ImageLeftScroll : VideoLeftScroll;
                        var slotCard = isImage ? ImageDetailCard : ProductCard;
                        // The slot card's bounds are taken in window coordinates, and its centre
                        // is scaled by RasterizationScale to physical pixels before the hit test.
                        // For example, a centre at (200,150) with a scale of 1.5 is tested at
                        // (300,225).
                        var slotPoint = slotCard.TransformToVisual(null).TransformBounds(new Windows.Foundation.Rect(0, 0, slotCard.ActualWidth, slotCard.ActualHeight));
                        var scale = XamlRoot.RasterizationScale;
                        var hitSlot = HitTestSlot((int)((slotPoint.X + slotPoint.Width / 2) * scale), (int)((slotPoint.Y + slotPoint.Height / 2) * scale));
                        samples.Add(new
                        {
                            width,
                            mode,
                            bodyWidth = (isImage ? ImageBodyViewport : VideoBodyViewport).ActualWidth,
                            clothingColumn = Grid.GetColumn(clothing),
                            photographyColumn = Grid.GetColumn(photography),
                            identityHeight = identity.ActualHeight,
                            materialCount = ViewModel.ProductImages.Count,
                            myVoicesVisible = !isImage && MyVoicesButton.ActualWidth > 0 && MyVoicesButton.ActualHeight > 0 &&
                                FitsViewport(MyVoicesButton, VideoBodyViewport),
                            clothingGalleryHeight = isImage ? PhotoClothingGallery.ActualHeight : VideoSourceGallery.ActualHeight,
                            referenceGalleryHeight = isImage ? PhotoReferenceGallery.ActualHeight : VideoReferencePlayer.ActualHeight,
                            selfDirected = ViewModel.IsSelfDirectedVideo,
                            requiresSource = ViewModel.RequiresVideoReference,
                            selfSeconds = ViewModel.SelfDirectedSeconds,
                            originalVisible = OriginalDurationChoice.Visibility == Visibility.Visible,
                            hitSlot,
                            slotInputFits = FitsViewport(slotCard, left),
                            uploadButtonFits = FitsViewport(isImage ? PhotoClothingAddButton : VideoSourceAddButton, left),
                            referenceButtonFits = FitsViewport(isImage ? PhotoReferenceAddButton : VideoReferenceAddButton, photography)
                        });
                    }
                }
            }
            // These paths are copied to arrays before any edit below, so the original images,
            // references and products can be put back afterwards.
            var samplePaths = ViewModel.AllImagePaths.ToArray();
            var photoReferenceSamples = ViewModel.StyleReferenceImages.Select(i => i.Path).ToArray();
            var productSamples = ViewModel.ProductImages.Select(i => i.Path).ToArray();
            // This records whether switching from self-directed capture (index 2) to presentation
            // 2 leaves the capture index at 0 and a video reference required.
            ViewModel.VideoPresentationIndex = 0;
            ViewModel.VideoCaptureIndex = 2;
            ViewModel.VideoPresentationIndex = 2;
            var videoSourceValidationPreserved = ViewModel.RequiresVideoReference && ViewModel.VideoCaptureIndex == 0;
            // This records whether presentation 1 keeps IsVideoSingle true and leaves capture
            // index 2 in place.
            ViewModel.VideoPresentationIndex = 0;
            ViewModel.VideoCaptureIndex = 2;
            ViewModel.VideoPresentationIndex = 1;
            var collectionValidationPreserved = ViewModel.IsVideoSingle && ViewModel.VideoCaptureIndex == 2;
            ViewModel.IsImageMode = true;
            // The remove handlers read the selected path from this field, so it is set first and
            // the handler is called directly.
            _photoClothingPath = samplePaths.FirstOrDefault();
            OnRemovePhotoClothing(this, new RoutedEventArgs());
            // Removing one image should leave exactly one fewer; Math.Max makes the expected count
            // 0 when the snapshot was empty.
            var imageIndependent = ViewModel.AllImagePaths.Count == Math.Max(0, samplePaths.Length - 1);
            // The snapshot is restored before the next check, so each check starts from the
            // original set.
            ViewModel.ReplaceImagePaths(samplePaths);
            _photoReferencePath = photoReferenceSamples.FirstOrDefault();
            OnRemovePhotoReference(this, new RoutedEventArgs());
            var referenceIndependent = ViewModel.StyleReferenceImages.Count == Math.Max(0, photoReferenceSamples.Length - 1);
            ViewModel.ClearStyleReferenceImages();
            ViewModel.AppendStyleReferenceImagePathsDetailed(photoReferenceSamples);
            // This records whether clearing the products leaves none; products are restored on the
            // next line.
            OnClearProductImages(this, new RoutedEventArgs());
            var productUnchanged = ViewModel.ProductImages.Count == 0;
            ViewModel.AppendProductImagePathsDetailed(productSamples);
            // If there were no image paths, indexing [0] throws, and the catch below writes the
            // exception to error.txt.
            ViewModel.ImportLookBoard(samplePaths[0], true);
            // An import with true is expected to leave image mode with only the first path, no
            // products, no imported outfit and identity index 0.
            var imageOnlyLayerPreserved = ViewModel.IsImageMode &&
                ViewModel.AllImagePaths.SequenceEqual(samplePaths.Take(1)) &&
                ViewModel.ProductImages.Count == 0 &&
                !ViewModel.HasImportedOutfit &&
                ViewModel.ImageIdentityModeIndex == 0;
            // With presentation 2 set, an import with false is expected to leave video mode with a
            // single video, identity 0, only the first path and no products.
            ViewModel.VideoPresentationIndex = 2;
            ViewModel.ImportLookBoard(samplePaths[0], false);
            var videoOnlyIdentityPreserved = !ViewModel.IsImageMode &&
                ViewModel.IsVideoSingle &&
                ViewModel.VideoIdentityIndex == 0 &&
                ViewModel.AllImagePaths.SequenceEqual(samplePaths.Take(1)) &&
                ViewModel.ProductImages.Count == 0;
            // The image paths and products are restored after the import checks.
            ViewModel.ReplaceImagePaths(samplePaths);
            ViewModel.AppendProductImagePathsDetailed(productSamples);
            // Unlike the layout probe, this evidence file is written once, after all the captures
            // and checks have finished.
            await File.WriteAllTextAsync(Path.Combine(temp, "evidence.json"), JsonSerializer.Serialize(new { samples, imageIndependent, referenceIndependent, productUnchanged, imageOnlyLayerPreserved, videoOnlyIdentityPreserved, videoSourceValidationPreserved, collectionValidationPreserved }));
            // The window and the main mode indices are reset to their defaults after a successful
            // run; the catch path skips this step.
            App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(1280, 800));
            ViewModel.IsImageMode = false;
            ViewModel.VideoPresentationIndex = 0;
            ViewModel.VideoIdentityIndex = 0;
        }
        catch (Exception ex)
        {
            // The full exception text is saved next to any captures already written, and the
            // exception is not rethrown.
            await File.WriteAllTextAsync(Path.Combine(temp, "error.txt"), ex.ToString());
        }
    }
}
