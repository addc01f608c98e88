/*
 * Builds a modal dialog for editing a shot plan: four percentage boxes for horizontal angle
 * shares, a camera-height picker and a walking checkbox. A running total under the boxes is
 * refreshed whenever a share changes. Preset buttons overwrite all six controls at once. On Apply,
 * the controls are read back into a tuple. A cancelled dialog, or one that fails to open, yields
 * null.
 */
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>The reference-to-video shot-script dialog: how the shots split across 正面 (front), 三分之四 (¾),
/// 侧面 (profile) and 回眸 (look-back), plus camera height and 走位 (walking) motion. Presets handle the common cases —
/// 自动 uses the automatic angle mix, 全部正面 keeps the subject frontal at eye level, 街拍走位 mixes angles with walking.</summary>
public static class ShotMixDialog
{
    /// <returns>The chosen mix, whether to ask for walking motion and the camera height tag, or null if cancelled or the dialog couldn't open.</returns>
    public static async Task<(PhotoAngleMix Mix, bool Walk, string Height)?> ShowAsync(XamlRoot root, PhotoAngleMix mix, bool walk, string height, Action<string>? reportError = null)
    {
        var front = Box(mix.Front);
        var three = Box(mix.ThreeQuarter);
        var profile = Box(mix.Profile);
        var back = Box(mix.LookBack);
        var walkBox = new CheckBox { Content = "含走位（最后一张走起来）", IsChecked = walk };

        // Camera height choice: eye / varied / high / low.
        var heights = new ComboBox { Width = 320, HorizontalAlignment = HorizontalAlignment.Stretch };
        heights.Items.Add(new ComboBoxItem { Content = "平视（不主动变化）", Tag = "eye" });
        heights.Items.Add(new ComboBoxItem { Content = "有变化（至少一张俯视 + 一张仰视）", Tag = "varied" });
        heights.Items.Add(new ComboBoxItem { Content = "至少一张俯视", Tag = "high" });
        heights.Items.Add(new ComboBoxItem { Content = "至少一张仰视", Tag = "low" });
        // Any unrecognised tag falls back to index 1 ("varied"). This includes null and "varied"
        // itself, and matches the fallback used when reading the choice back.
        heights.SelectedIndex = height switch { "eye" => 0, "high" => 2, "low" => 3, _ => 1 };

        var sum = new TextBlock { FontSize = 12, Opacity = 0.75, TextWrapping = TextWrapping.Wrap };
        var stack = new StackPanel { Spacing = 10, MaxWidth = 460 };
        stack.Children.Add(new TextBlock { Text = "按百分比分配水平角度；机位高度由下方设置控制。距离和人物尺度保持不变，只变水平角度、机位高度和脸部朝向。", TextWrapping = TextWrapping.Wrap });
        stack.Children.Add(Row("正面", front));
        stack.Children.Add(Row("三分之四", three));
        stack.Children.Add(Row("侧面", profile));
        stack.Children.Add(Row("回眸", back));
        var heightGroup = new StackPanel { Spacing = 4 };
        heightGroup.Children.Add(new TextBlock { Text = "机位高度", FontSize = 12, Opacity = 0.8 });
        heightGroup.Children.Add(heights);
        stack.Children.Add(heightGroup);
        stack.Children.Add(walkBox);
        stack.Children.Add(sum);
        var presets = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var auto = new Button { Content = "自动（多角度轮换）" , FontSize = 12};
        var allFront = new Button { Content = "全部正面", FontSize = 12 };
        var walkPreset = new Button { Content = "街拍走位", FontSize = 12 };
        presets.Children.Add(auto); presets.Children.Add(allFront); presets.Children.Add(walkPreset);
        stack.Children.Add(presets);
        void UpdateSum()
        {
            // Example: 20+50+20+10 gives "合计 100%", while 30+30+0+0 gives "合计 60%".
            var total = Pct(front) + Pct(three) + Pct(profile) + Pct(back);
            sum.Text = total == 100 ? "合计 100%" : total == 0 ? "全是 0，会按自动处理" : $"合计 {total}%（应用时按比例换算成 100%）";
        }
        // Presets also refresh the total, because assigning Value raises ValueChanged.
        foreach (var b in new[] { front, three, profile, back })
            b.ValueChanged += (_, _) => UpdateSum();
        // Copies the four shares from PhotoAngleMix.Auto, clears walking and selects the varied
        // height.
        auto.Click += (_, _) => { front.Value = PhotoAngleMix.Auto.Front; three.Value = PhotoAngleMix.Auto.ThreeQuarter; profile.Value = PhotoAngleMix.Auto.Profile; back.Value = PhotoAngleMix.Auto.LookBack; walkBox.IsChecked = false; heights.SelectedIndex = 1; };
        allFront.Click += (_, _) => { front.Value = 100; three.Value = 0; profile.Value = 0; back.Value = 0; walkBox.IsChecked = false; heights.SelectedIndex = 0; };
        walkPreset.Click += (_, _) => { front.Value = 20; three.Value = 50; profile.Value = 20; back.Value = 10; walkBox.IsChecked = true; heights.SelectedIndex = 1; };
        // Handlers are attached after the boxes get their starting values, so this call is what
        // fills the total text on first display.
        UpdateSum();

        var dlg = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Dark,
            Title = "镜头脚本",
            Content = stack,
            PrimaryButtonText = "应用",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        // One ContentDialog per page at a time — if another dialog is already up (or just dismissed), don't
        // crash the app over it; just tell the user.
        ContentDialogResult result;
        try
        {
            result = await dlg.ShowAsync();
        }
        catch (Exception)
        {
            reportError?.Invoke("请先关闭当前弹窗，再设置镜头脚本。");
            return null;
        }
        // Any result other than Primary returns before the controls are read, whether from the
        // close button or another dismissal.
        if (result != ContentDialogResult.Primary) return null;
        // A missing selection or a non-string tag falls back to "varied".
        var pickedHeight = (heights.SelectedItem as ComboBoxItem)?.Tag as string ?? "varied";
        // IsChecked is a nullable bool, so the comparison treats the indeterminate state as false.
        // The raw, possibly non-100 percentages go to Normalize.
        return (PhotoAngleMix.Normalize(Pct(front), Pct(three), Pct(profile), Pct(back)), walkBox.IsChecked == true, pickedHeight);
    }

    /// <summary>
    /// Creates one share editor limited to 0–100, stepping by 5 for small changes and 10 for large
    /// ones.
    /// </summary>
    private static NumberBox Box(double value) => new()
    {
        Value = value,
        Minimum = 0,
        Maximum = 100,
        SmallChange = 5,
        LargeChange = 10,
        SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
        Width = 96,
        HorizontalAlignment = HorizontalAlignment.Right
    };

    /// <summary>
    /// A cleared NumberBox reports NaN, which counts as 0 here. The cast truncates fractions, so
    /// 33.7 becomes 33.
    /// </summary>
    private static int Pct(NumberBox box) => double.IsNaN(box.Value) ? 0 : (int)box.Value;

    /// <summary>
    /// Builds one label-and-box line for the share list.
    /// </summary>
    private static Grid Row(string label, NumberBox box)
    {
        var g = new Grid { ColumnSpacing = 12 };
        // The star-width first column takes the spare width, which keeps the label on the left and
        // the auto-sized box flush right.
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(box, 1);
        g.Children.Add(box);
        return g;
    }
}
