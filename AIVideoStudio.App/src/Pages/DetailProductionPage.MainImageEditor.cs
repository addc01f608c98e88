/*
 * Drives the handlers behind two settings dialogs and a folder-import prompt. Logo import turns
 * the picked image into a transparent PNG in a freshly named file. The main-image editor keeps the
 * logo centre as fractions of a 360-unit square preview and sets the background from swatches, a
 * hex box or a colour sampled from the rendered preview. Small handler classes carry one captured
 * value into an editor or compare combo-box tags. Save sets a flag before hiding a dialog, so
 * callers can tell it apart from Cancel.
 */
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    private sealed partial class MediaSettingsScope
    {
        /// <summary>
        /// Save and Cancel both just hide the dialog; the saved flag set first is the only thing
        /// that tells them apart.
        /// </summary>
        internal void OnSaveClick(object sender, RoutedEventArgs e)
        {
            saved = true;
            dialog.Hide();
        }

        internal void OnCancelClick(object sender, RoutedEventArgs e)
        {
            dialog.Hide();
        }

        /// <summary>
        /// This is an async void event handler, so every failure is caught here and reported in
        /// logoNote rather than left to escape.
        /// </summary>
        internal async void OnImportLogoClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var picked = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
                // A blank path from the picker ends the handler with nothing changed.
                if (string.IsNullOrWhiteSpace(picked))
                {
                    return;
                }

                // Each import gets its own GUID-based file name, so a new upload does not
                // overwrite the file the preview may still be showing.
                var target = Path.Combine(page.MediaSettingsDirectory, "logo-upload-" + Guid.NewGuid().ToString("N") + ".png");
                // Background removal runs off the UI thread; if the page lifetime token is already
                // cancelled the task is not started and the resulting OperationCanceledException
                // is ignored below.
                await Task.Run(() => LogoTransparency.RemoveLightBackground(picked, target), page._lifetime.Token);
                // The previous temporary upload is deleted only after the new file was written, so
                // a failed import keeps the earlier logo and its file.
                if (temporaryLogo != null && File.Exists(temporaryLogo))
                    File.Delete(temporaryLogo);
                temporaryLogo = target;
                logoPath = target;
                ShowLogo(target);
                logoNote.Text = "已扣透明底（免费），可在「主图设置」调整位置。";
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                logoNote.Text = $"Logo 处理失败：{ex.Message}";
                Logger.Write($"详情 Logo 处理失败：{ex.GetType().Name} {ex.Message}");
            }
        }
    }

    /// <summary>
    /// The control fields are dereferenced without null checks, so they must all be assigned before
    /// any of these handlers can run.
    /// </summary>
    private sealed class MainImageSettingsEditor
    {
        public Image logoLayer;
        /// <summary>
        /// Size in the units read from sizeSlider; UpdateLogoLayout scales it by 360/1440 for the
        /// preview.
        /// </summary>
        public int logoHeight;
        public Border logoPlaceholder;
        /// <summary>
        /// logoX and logoY are the logo centre as fractions of the preview, kept between 0.02 and
        /// 0.98 by MoveLogo.
        /// </summary>
        public double logoX;
        public double logoY;
        public bool dragging;
        public Canvas canvas;
        public Slider sizeSlider;
        public List<(Button Button, string Color)> swatchButtons;
        public string mainBackground;
        public SolidColorBrush accent;
        public SolidColorBrush cardStroke;
        public TextBox hexBox;
        public bool picking;
        public Button pickButton;
        public TextBlock pickStatus;
        public bool sampling;
        public bool saved;
        public ContentDialog dialog;

        /// <summary>
        /// Example: logoHeight 79 gives 79/1440*360 = 19.75 units tall; a 2:1 bitmap is then 39.5
        /// wide, and at logoX 0.5 its left edge is 180 - 19.75 = 160.25.
        /// </summary>
        internal void UpdateLogoLayout()
        {
            var bitmap = logoLayer.Source as BitmapImage;
            // Until the bitmap has decoded, its pixel size is zero, so a placeholder with a 2.2:1
            // box is shown instead.
            var ready = bitmap is not null &&
                        bitmap.PixelWidth > 0 &&
                        bitmap.PixelHeight > 0;
            var logoDisplayHeight = Math.Clamp(logoHeight / 1440.0 * 360.0, 16, 130);
            var logoDisplayWidth = ready
                ? logoDisplayHeight * bitmap!.PixelWidth / bitmap.PixelHeight
                : logoDisplayHeight * 2.2;
            logoLayer.Width = logoDisplayWidth;
            logoLayer.Height = logoDisplayHeight;
            logoLayer.Visibility = ready ? Visibility.Visible : Visibility.Collapsed;
            logoPlaceholder.Width = logoDisplayWidth;
            logoPlaceholder.Height = logoDisplayHeight;
            logoPlaceholder.Visibility = ready ? Visibility.Collapsed : Visibility.Visible;
            // The Math.Max(0, …) bound stops Math.Clamp from throwing when a very wide logo is
            // wider than 360; the box is then pinned to the left or top edge.
            var logoLeft = Math.Clamp(logoX * 360 - logoDisplayWidth / 2, 0, Math.Max(0, 360 - logoDisplayWidth));
            var logoTop = Math.Clamp(logoY * 360 - logoDisplayHeight / 2, 0,
                Math.Max(0, 360 - logoDisplayHeight));
            Canvas.SetLeft(logoLayer, logoLeft);
            Canvas.SetTop(logoLayer, logoTop);
            Canvas.SetLeft(logoPlaceholder, logoLeft);
            Canvas.SetTop(logoPlaceholder, logoTop);
        }

        internal void LoadLogo(string? path)
        {
            // A missing file clears the image, and the layout then shows the placeholder.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                logoLayer.Source = null;
                UpdateLogoLayout();
                return;
            }

            var bitmap = new BitmapImage
            {
                DecodePixelWidth = 512
            };
            // The layout is computed again once the image opens, because only then is the real
            // aspect ratio known; the handler is attached before UriSource is set.
            bitmap.ImageOpened += (_, _) => UpdateLogoLayout();
            bitmap.UriSource = new Uri(Path.GetFullPath(path));
            logoLayer.Source = bitmap;
            // This first call shows the placeholder while decoding is still pending.
            UpdateLogoLayout();
        }

        internal void MoveLogo(double x, double y)
        {
            // Example: a pointer at x = 360 gives 1.0, stored as 0.98; UpdateLogoLayout then still
            // clamps the box fully inside the preview.
            logoX = Math.Clamp(x, 0.02, 0.98);
            logoY = Math.Clamp(y, 0.02, 0.98);
            UpdateLogoLayout();
        }

        internal void OnCanvasPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // Moves only between a press that started a drag and its release or cancel.
            if (!dragging) return;
            var point = e.GetCurrentPoint(canvas).Position;
            MoveLogo(point.X / 360.0, point.Y / 360.0);
            e.Handled = true;
        }

        internal void OnCanvasPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            dragging = false;
            // Ends the capture taken in OnCanvasPointerPressed.
            canvas.ReleasePointerCapture(e.Pointer);
        }

        internal void OnCanvasPointerCanceled(object sender, PointerRoutedEventArgs e)
        {
            dragging = false;
        }

        internal void OnSizeChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // 左右滑动调节 Logo 显示高度（正方形 Logo 本身按长宽等比显示，不拉伸）。
            logoHeight = (int)Math.Round(sizeSlider.Value);
            UpdateLogoLayout();
        }

        //
        // 背景颜色：预设按钮与自定义输入框的值保持一致，画布即时变色。
        //
        internal void UpdateSwatchSelection()
        {
            foreach (var (button, color) in swatchButtons)
            {
                // Case is ignored so that "#eeeeec" typed by hand still highlights the matching
                // preset.
                var selected = string.Equals(color, mainBackground, StringComparison.OrdinalIgnoreCase);
                button.BorderThickness = new Thickness(selected ? 2 : 1);
                button.BorderBrush = selected ? accent : cardStroke;
            }
        }

        internal void ApplyBackground(string? value)
        {
            // Text that does not normalize is ignored, leaving the current colour and hex box
            // untouched.
            if (!DetailProductionMediaSettings.TryNormalizeMainBackground(value, out var color))
            {
                return;
            }

            mainBackground = color;
            canvas.Background = new SolidColorBrush(UiColor(color));
            // The box is written only when it differs, which avoids pushing the same text back
            // through OnHexTextChanged.
            if (!string.Equals(hexBox.Text, color, StringComparison.Ordinal))
                hexBox.Text = color;
            UpdateSwatchSelection();
        }

        internal void OnHexTextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike ApplyBackground, this leaves the box text as typed and only stores the
            // normalized colour; partial or invalid input changes nothing.
            if (DetailProductionMediaSettings.TryNormalizeMainBackground(hexBox.Text, out var color))
            {
                mainBackground = color;
                canvas.Background = new SolidColorBrush(UiColor(color));
                UpdateSwatchSelection();
            }
        }

        internal void SetPicking(bool active)
        {
            picking = active;
            pickButton.Content = picking ? "取消吸色" : "吸色";
            pickButton.BorderBrush = picking ? accent : cardStroke;
            pickButton.BorderThickness = new Thickness(picking ? 2 : 1);
            pickStatus.Text = picking ? "点击预览图取色" : "点「吸色」后在左侧预览图取色";
        }

        internal void OnPickClick(object sender, RoutedEventArgs e)
        {
            SetPicking(!picking);
        }

        internal async Task SampleColorAsync(Point point)
        {
            // A second sample request while one render is pending is dropped.
            if (sampling) return;
            sampling = true;
            try
            {
                // 直接读取刚刚看到的预览画面。
                var render = new RenderTargetBitmap();
                // Renders the preview canvas itself, so the sampled colour includes the logo as
                // well as the background.
                await render.RenderAsync(canvas);
                var width = render.PixelWidth;
                var height = render.PixelHeight;
                if (width <= 0 || height <= 0)
                {
                    pickStatus.Text = "预览还没有准备好，请稍后再试。";
                    return;
                }

                // RenderTargetBitmap returns pixels as BGRA, four bytes each, which is why blue is
                // read first below.
                var pixels = await render.GetPixelsAsync();
                var bytes = new byte[checked((int)pixels.Length)];
                using (var reader = DataReader.FromBuffer(pixels))
                    reader.ReadBytes(bytes);

                // The pointer is in canvas units while the render is in pixels; at a 1.5 scale a
                // 360-wide canvas renders 540 pixels, so x = 100 maps to pixel 150. Math.Max(1, …)
                // guards against a zero ActualWidth.
                var x = Math.Clamp((int)(point.X / Math.Max(1, canvas.ActualWidth) * width), 0, width - 1);
                var y = Math.Clamp((int)(point.Y / Math.Max(1, canvas.ActualHeight) * height), 0, height - 1);
                var offset = (y * width + x) * 4;
                if (offset < 0 || offset + 2 >= bytes.Length)
                {
                    pickStatus.Text = "取色位置超出预览范围。";
                    return;
                }

                // 这里的目标始终是“主商品图背景”，不是深色的详情页卡片背景。
                var blue = bytes[offset];
                var green = bytes[offset + 1];
                var red = bytes[offset + 2];
                // A zero alpha means nothing was drawn there, so the background is left as it is.
                if (bytes[offset + 3] == 0)
                {
                    pickStatus.Text = "这个点没有颜色；已保留原背景。";
                    return;
                }

                // Formatted as #RRGGBB, the form ApplyBackground normalizes and stores.
                var color = $"#{red:X2}{green:X2}{blue:X2}";
                ApplyBackground(color);
                pickStatus.Text = $"已取色 {color}";
            }
            catch (Exception ex)
            {
                pickStatus.Text = $"取色失败：{ex.Message}";
                Logger.Write($"详情主图取色失败：{ex.GetType().Name} {ex.Message}");
            }
            finally
            {
                sampling = false;
            }
        }

        internal async void OnCanvasPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            var point = e.GetCurrentPoint(canvas).Position;
            // Picking mode is switched off before sampling, so each click samples once and does
            // not also start a drag.
            if (picking)
            {
                e.Handled = true;
                SetPicking(false);
                await SampleColorAsync(point);
                return;
            }

            dragging = true;
            // Capturing the pointer keeps move and release events arriving even if the pointer
            // leaves the canvas during the drag.
            canvas.CapturePointer(e.Pointer);
            MoveLogo(point.X / 360.0, point.Y / 360.0);
            e.Handled = true;
        }

        internal void OnResetClick(object sender, RoutedEventArgs e)
        {
            // 恢复为默认居中位置/默认大小，背景色与画布背景一并恢复默认。
            logoX = 0.5;
            logoY = 0.5;
            // Setting the slider raises OnSizeChanged, which writes the same 79 back into
            // logoHeight.
            logoHeight = 79;
            sizeSlider.Value = 79;
            ApplyBackground("#EEEEEC");
            UpdateLogoLayout();
        }

        internal void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Same contract as the media dialog: only Save sets saved before hiding.
            saved = true;
            dialog.Hide();
        }

        internal void OnCancelClick(object sender, RoutedEventArgs e)
        {
            dialog.Hide();
        }
    }

    /// <summary>
    /// Binds one fixed position to a button; a click moves the logo through MoveLogo, so the same
    /// 0.02 to 0.98 limits apply.
    /// </summary>
    private sealed class LogoPositionPreset
    {
        public double x;
        public double y;
        public DetailProductionPage.MainImageSettingsEditor editor;

        internal void OnClick(object sender, RoutedEventArgs e)
        {
            editor.MoveLogo(x, y);
        }
    }

    /// <summary>
    /// The captured colour goes through ApplyBackground, so an invalid preset value is ignored
    /// rather than applied.
    /// </summary>
    private sealed class BackgroundSwatch
    {
        public string captured;
        public DetailProductionPage.MainImageSettingsEditor editor;

        internal void OnClick(object sender, RoutedEventArgs e)
        {
            editor.ApplyBackground(captured);
        }
    }

    private sealed class TemplateSelection
    {
        public TemplateEditorState state;

        internal bool IsCurrent(ComboBoxItem item)
        {
            // A non-string Tag and a null current template both become null, so with no current
            // template only such items match.
            return string.Equals(item.Tag as string, state.Current?.Id, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Holds three selected tag values; each predicate marks the combo-box item whose tag matches
    /// its value exactly, case included.
    /// </summary>
    private sealed class SafetySelection
    {
        public string focus;
        public string detailsFit;
        public string galleryFit;

        internal bool IsFocus(ComboBoxItem item)
        {
            return string.Equals(item.Tag as string, focus, StringComparison.Ordinal);
        }

        internal bool IsDetailsFit(ComboBoxItem item)
        {
            return string.Equals(item.Tag as string, detailsFit, StringComparison.Ordinal);
        }

        internal bool IsGalleryFit(ComboBoxItem item)
        {
            return string.Equals(item.Tag as string, galleryFit, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Returns Primary for importing each subfolder, Secondary for importing only the given folder,
    /// and None when closed or cancelled.
    /// </summary>
    private async Task<ContentDialogResult> AskFolderImportModeAsync(string folder, int subfolderCount, int rootFileCount)
    {
        var content = new StackPanel { Spacing = 8, Width = 500 };
        content.Children.Add(new TextBlock
        {
            Text = $"「{new DirectoryInfo(folder).Name}」里有 {subfolderCount} 个子文件夹，根目录还有 {rootFileCount} 个资料文件。",
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeights.SemiBold
        });
        content.Children.Add(new TextBlock
        {
            Text = "默认按每个子文件夹一款导入。",
            TextWrapping = TextWrapping.Wrap
        });
        content.Children.Add(new TextBlock
        {
            Text = "如果当前文件夹本身就是一款商品，子文件夹只是白底图/原图，请选择「只导入当前文件夹」。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = 0.7
        });

        // XamlRoot is required for a ContentDialog to show in WinUI 3; the resource overrides
        // restyle only this dialog, and Primary is the default button.
        return await new ContentDialog
        {
            Title = "选择导入方式",
            Content = content,
            PrimaryButtonText = $"按 {subfolderCount} 个子文件夹导入",
            SecondaryButtonText = "只导入当前文件夹",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot,
            Resources =
            {
                ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16),
                ["ContentDialogMaxWidth"] = 620.0
            }
        }.ShowAsync();
    }
}
