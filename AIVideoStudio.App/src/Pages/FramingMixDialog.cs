/*
 * Builds and shows a modal dialog that splits the planned image count across six framing choices
 * with percentage sliders, and writes the chosen weights back to the composer view model on Apply.
 * ShowAsync builds the whole UI in code. A local Refresh function recomputes the total, progress
 * bar, status text and per-image plan pills from the current slider values; it runs when a slider
 * moves or a preset is clicked. Refresh captures the dialog variable, so Apply is enabled or
 * disabled only once the dialog exists. Helpers draw a scaled stick figure for each framing, build
 * pill badges and look up app resources.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

internal static class FramingMixDialog
{
    /// <summary>
    /// Read both by slider position and by the integer value of each PhotoFraming in the plan, so
    /// the order must match that enum's numeric order.
    /// </summary>
    private static readonly string[] ShortLabels = ["自动", "全身", "七分身", "半身", "上半身", "特写"];
    /// <summary>
    /// Indexed by slider position, in the same order as vm.ImageFramingChoices.
    /// </summary>
    private static readonly string[] Descriptions =
    [
        "剩余部分跟随参考/风格",
        "头到鞋，保留完整造型",
        "膝上构图，保留大身",
        "头顶到大腿中部，突出廓形",
        "胸上构图，突出领口",
        "脸部细节，突出妆发",
    ];

    /// <summary>
    /// Returns true only when the dialog closes through Apply and the weights have been stored; any
    /// other close returns false and leaves the view model unchanged.
    /// </summary>
    public static async Task<bool> ShowAsync(XamlRoot root, ComposerViewModel vm)
    {
        // Six slots, one per framing, filled by the construction loop below; Value treats a
        // still-empty slot as 0.
        var sliders = new global::Microsoft.UI.Xaml.Controls.Slider[6];
        var valueLabels = new global::Microsoft.UI.Xaml.Controls.TextBlock[6];
        var planPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var total = new global::Microsoft.UI.Xaml.Controls.TextBlock { FontSize = 12, TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.Wrap };
        var progress = new global::Microsoft.UI.Xaml.Controls.ProgressBar { Minimum = 0, Maximum = 100, Height = 6, HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Stretch };
        // Stays null until the dialog is created near the end, so Refresh calls made before then
        // skip the Apply-button update.
        ContentDialog? dialog = null;
        var presets = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

        // Rounds and clamps the slider value, so 47.6 reads as 48 and anything outside 0..100 is
        // pinned; a bad index or missing slider yields 0.
        int Value(int index) => index >= 0 && index < sliders.Length && sliders[index] is not null
            ? Math.Clamp((int)Math.Round(sliders[index].Value), 0, 100)
            : 0;

        void Refresh()
        {
            // Weights come out in slider order, and their sum drives every status element below.
            var weights = Enumerable.Range(0, 6).Select(Value).ToArray();
            var sum = weights.Sum();
            for (var i = 0; i < valueLabels.Length; i++) valueLabels[i].Text = $"{weights[i]}%";

            // The bar is capped, so a total of 130 shows as a full bar and only the text reveals
            // the overflow.
            progress.Value = Math.Min(100, sum);
            // Three cases: over 100 asks for adjustment, exactly 100 is complete, and below 100
            // shows the remainder, e.g. 70 leaves 30% to follow the reference.
            total.Text = sum > 100
                ? $"合计 {sum}%，超过 100%，请调整后再应用。"
                : sum == 100 ? "合计 100%，分配已完整。" : $"合计 {sum}%，其余 {100 - sum}% 自动跟随参考/风格。";
            // Turns the status text red when over the limit and otherwise uses the secondary text
            // brush.
            total.Foreground = sum > 100 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 138, 138)) : ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(190, 255, 255, 255));

            // The pills are rebuilt from scratch so the preview matches the plan for the current
            // weights and an image count of at least 1.
            planPanel.Children.Clear();
            var plan = ComposerViewModel.BuildFramingPlan(weights, Math.Max(1, vm.ImageGenerationCount));
            for (var i = 0; i < plan.Count; i++)
            {
                var auto = plan[i] == PhotoFraming.Auto;
                // Each pill is numbered from 1; Auto entries use the glass colors and fixed
                // framings use the accent colors.
                planPanel.Children.Add(Pill($"{i + 1} {ShortLabels[(int)plan[i]]}", auto ? ResourceBrush("SurfaceGlassBrush", Windows.UI.Color.FromArgb(255, 34, 37, 46)) : ResourceBrush("SurfaceAccentSoftBrush", Windows.UI.Color.FromArgb(45, 183, 166, 249)), auto ? ResourceBrush("StrokeGlassBrush", Windows.UI.Color.FromArgb(80, 255, 255, 255)) : ResourceBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(160, 183, 166, 249))));
            }
            // Keeps Apply unavailable while the total exceeds 100.
            if (dialog is not null) dialog.IsPrimaryButtonEnabled = sum <= 100;
        }

        // The weights array is read in slider order and needs at least six entries.
        void AddPreset(string label, int[] weights)
        {
            var button = new global::Microsoft.UI.Xaml.Controls.Button { Content = label, Style = ResourceStyle("GlassButtonStyle"), Padding = new Thickness(10, 3, 10, 3), MinHeight = 28, FontSize = 11 };
            AutomationProperties.SetName(button, $"景别预设：{label}");
            button.Click += (_, _) =>
            {
                // Each assignment can fire that slider's ValueChanged refresh while the mix is
                // only partly applied; the Refresh that follows sees the complete preset.
                for (var i = 0; i < sliders.Length; i++) sliders[i].Value = weights[i];
                Refresh();
            };
            presets.Children.Add(button);
        }

        var header = new StackPanel { Spacing = 3 };
        header.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = "按张数分配取景", FontSize = 18, FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold });
        // The image count is read once when the dialog opens and is not refreshed afterwards.
        header.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = $"当前计划 {Math.Max(1, vm.ImageGenerationCount)} 张。按比例分配后以下方逐张预览为准；不足 100% 的余量自动跟随参考。指定景别决定取景范围，机位、透视和动作仍按参考风格配合。", FontSize = 12, TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.Wrap, Foreground = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(190, 255, 255, 255)) });
        var content = new StackPanel { Spacing = 12, Width = 560 };
        content.Children.Add(header);

        var previewPanel = new Border { Style = ResourceStyle("InsetTileStyle"), Padding = new Thickness(12), Background = ResourceBrush("SurfaceAccentSoftBrush", Windows.UI.Color.FromArgb(45, 183, 166, 249)), BorderBrush = ResourceBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(160, 183, 166, 249)) };
        var previewStack = new StackPanel { Spacing = 7 };
        previewStack.Children.Add(total);
        previewStack.Children.Add(progress);
        previewStack.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = "实际分配", FontSize = 11, Margin = new Thickness(0, 2, 0, 0), Foreground = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(190, 255, 255, 255)) });
        // Scrolls horizontally so a long plan of pills stays on one row.
        var previewScroll = new ScrollViewer { Content = planPanel, HorizontalScrollMode = ScrollMode.Enabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollMode = ScrollMode.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        previewStack.Children.Add(previewScroll);
        previewPanel.Child = previewStack;
        content.Children.Add(previewPanel);

        // Preset arrays follow slider order (auto, full, seven-tenths, half, upper, close-up); the
        // all-zero preset leaves every image on auto.
        AddPreset("全部全身", [0, 100, 0, 0, 0, 0]);
        AddPreset("全身 + 半身", [0, 50, 0, 50, 0, 0]);
        AddPreset("半身为主", [0, 0, 0, 100, 0, 0]);
        AddPreset("重置自动", [0, 0, 0, 0, 0, 0]);
        content.Children.Add(presets);

        for (var i = 0; i < sliders.Length; i++)
        {
            var tile = new Border { Style = ResourceStyle("InsetTileStyle"), Padding = new Thickness(10) };
            var row = new Grid { ColumnSpacing = 10 };
            // Three columns hold the preview figure, the text column and the fixed-width slider
            // column.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(190) });
            row.Children.Add(FramingPreview(i));

            var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = vm.ImageFramingChoices[i], FontSize = 13, FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold });
            text.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = Descriptions[i], FontSize = 11, TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.Wrap, Foreground = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(180, 255, 255, 255)) });
            Grid.SetColumn(text, 1);
            row.Children.Add(text);

            var sliderPanel = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            // The slider starts from the stored weight and moves in steps of 5; the value is set
            // before ValueChanged is subscribed, so construction does not run Refresh while later
            // sliders and labels are still missing.
            var slider = new global::Microsoft.UI.Xaml.Controls.Slider { Minimum = 0, Maximum = 100, StepFrequency = 5, TickFrequency = 5, IsThumbToolTipEnabled = true, Value = vm.FramingWeights[i], HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Stretch };
            AutomationProperties.SetName(slider, $"{vm.ImageFramingChoices[i]}占比");
            sliders[i] = slider;
            slider.ValueChanged += (_, _) => Refresh();
            // The label gets its initial text here because Refresh does not run until every row
            // exists.
            var valueLabel = new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = $"{(int)Math.Round(slider.Value)}%", FontSize = 11, HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Right, Foreground = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(190, 255, 255, 255)) };
            valueLabels[i] = valueLabel;
            sliderPanel.Children.Add(slider);
            sliderPanel.Children.Add(valueLabel);
            Grid.SetColumn(sliderPanel, 2);
            row.Children.Add(sliderPanel);
            tile.Child = row;
            content.Children.Add(tile);
        }

        content.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock
        {
            Text = "半身=头顶到大腿中部（不裁在胯或膝盖），上半身=胸/腰以上，七分身=膝上；三者都会裁掉画面外的商品部位，不会改变整套搭配。景别比例与风格拍摄台共用并保存到本机；更改张数后会重新分配。",
            FontSize = 11,
            TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.Wrap,
            Foreground = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(160, 255, 255, 255))
        });

        dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Dark,
            Title = "景别设置",
            Content = new ScrollViewer { Content = content, MaxHeight = 680, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryButtonText = "应用",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        // Raises the dialog's width limit so the 560-wide content fits without being squeezed.
        dialog.Resources["ContentDialogMaxWidth"] = 640.0;
        dialog.PrimaryButtonStyle = ResourceStyle("PrimaryActionButtonStyle");
        dialog.PrimaryButtonClick += (_, args) =>
        {
            // A total within the limit lets the dialog close with the Primary result; this check
            // repeats the guard that the disabled Apply button already provides.
            if (Enumerable.Range(0, 6).Select(Value).Sum() <= 100) return;
            total.Text = $"合计 {Enumerable.Range(0, 6).Select(Value).Sum()}%，超过 100%，请调整。";
            total.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 138, 138));
            // Cancelling keeps the dialog open so the user can lower the sliders.
            args.Cancel = true;
        };

        // Runs after the dialog is assigned, so the initial plan, text and Apply state all reflect
        // the stored weights.
        Refresh();
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return false;
        // Weights are read from the sliders again after closing, using the same rounding and
        // clamping as the preview.
        vm.SetFramingWeights(Enumerable.Range(0, 6).Select(Value).ToArray());
        return true;
    }

    /// <summary>
    /// Draws a 58x100 stick figure inside a 56x72 clip. Scaling about the figure's top center keeps
    /// the head in place and pushes the lower body out of view: at 0.68 about 106 units fit, so the
    /// whole figure shows; at 2.45 only about 29 fit, which leaves the head and shoulders.
    /// </summary>
    private static FrameworkElement FramingPreview(int index)
    {
        const double width = 56, height = 72;
        var frame = new Border
        {
            Width = width + 2,
            Height = height + 2,
            CornerRadius = new CornerRadius(8),
            Background = ResourceBrush("SurfaceInsetBrush", Windows.UI.Color.FromArgb(255, 14, 16, 21)),
            BorderBrush = index == 0 ? ResourceBrush("StrokeGlassBrush", Windows.UI.Color.FromArgb(70, 255, 255, 255)) : ResourceBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(160, 183, 166, 249)),
            BorderThickness = new Thickness(1)
        };
        var cropper = new Grid { Width = width, Height = height, HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Center, VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Center, Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, 56, 72) } };
        // The auto tile is dimmed and later labelled AUTO to set it apart from the fixed framings.
        var figure = new Microsoft.UI.Xaml.Controls.Canvas { Width = 58, Height = 100, Opacity = index == 0 ? 0.55 : 0.95 };
        var stroke = ResourceBrush("TextSecondaryOnGlassBrush", Windows.UI.Color.FromArgb(210, 226, 226, 236));
        var head = new Ellipse { Width = 14, Height = 16, Fill = stroke };
        Microsoft.UI.Xaml.Controls.Canvas.SetLeft(head, 22);
        Microsoft.UI.Xaml.Controls.Canvas.SetTop(head, 4);
        figure.Children.Add(head);
        // Torso from the neck to the hip, arms from the shoulder point at y 28, and legs from the
        // hip down to y 92.
        AddLine(figure, 29, 20, 29, 54, 9, stroke);
        AddLine(figure, 29, 28, 17, 44, 6, stroke);
        AddLine(figure, 29, 28, 41, 44, 6, stroke);
        AddLine(figure, 29, 52, 21, 92, 6, stroke);
        AddLine(figure, 29, 52, 37, 92, 6, stroke);
        // Any index outside 0..5 falls back to the full-figure scale.
        var scale = index switch { 0 => 0.68, 1 => 0.68, 2 => 0.82, 3 => 1.22, 4 => 1.62, 5 => 2.45, _ => 0.68 };
        figure.RenderTransform = new CompositeTransform { ScaleX = scale, ScaleY = scale, CenterX = 29, CenterY = 0 };
        cropper.Children.Add(figure);
        // AUTO sits at the bottom of the clip area, on top of the dimmed figure.
        if (index == 0)
            cropper.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = "AUTO", FontSize = 8, FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold, HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Center, VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 3), Foreground = ResourceBrush("BrandAccentBrush", Windows.UI.Color.FromArgb(255, 183, 166, 249)) });
        frame.Child = cropper;
        return frame;
    }

    /// <summary>
    /// Round caps give the limbs rounded ends instead of square cut-offs.
    /// </summary>
    private static void AddLine(Microsoft.UI.Xaml.Controls.Canvas canvas, double x1, double y1, double x2, double y2, double thickness, Microsoft.UI.Xaml.Media.Brush brush)
    {
        canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = thickness, StrokeStartLineCap = global::Microsoft.UI.Xaml.Media.PenLineCap.Round, StrokeEndLineCap = global::Microsoft.UI.Xaml.Media.PenLineCap.Round });
    }

    /// <summary>
    /// The very large corner radius makes both ends fully round at any pill height.
    /// </summary>
    private static Border Pill(string text, Microsoft.UI.Xaml.Media.Brush background, Microsoft.UI.Xaml.Media.Brush border) => new()
    {
        Background = background,
        BorderBrush = border,
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(999),
        Padding = new Thickness(8, 3, 8, 3),
        Child = new global::Microsoft.UI.Xaml.Controls.TextBlock { Text = text, FontSize = 11, Foreground = ResourceBrush("TextPrimaryOnGlassBrush", Colors.White) }
    };

    /// <summary>
    /// A missing style throws, unlike brushes, which fall back to a color.
    /// </summary>
    private static Microsoft.UI.Xaml.Style ResourceStyle(string key) =>
        Application.Current.Resources.TryGetValue(key, out var value) && value is Style style ? style : throw new InvalidOperationException($"Missing app style: {key}");

    /// <summary>
    /// When the key is absent or is not a brush, a new solid brush of the fallback color is
    /// returned, so the dialog still renders without the theme resource.
    /// </summary>
    private static Microsoft.UI.Xaml.Media.Brush ResourceBrush(string key, Windows.UI.Color fallback) =>
        Application.Current.Resources.TryGetValue(key, out var value) && value is Microsoft.UI.Xaml.Media.Brush brush ? brush : new SolidColorBrush(fallback);
}
