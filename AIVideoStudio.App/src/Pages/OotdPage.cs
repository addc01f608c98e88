/*
 * Shows one generated outfit look as a read-only "scene config" dialog. Three small data classes
 * carry preview images, LOOK plan text and per-look scene and video state; the scene card raises
 * change notifications so bound UI follows its path and status fields. The page handler takes the
 * card from the clicked element's Tag and finds its look in the current recipe JSON by 1-based
 * number. It builds a thumbnail plus label/value rows, then shows them in a ContentDialog guarded
 * by a flag so it opens only once at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Converters;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

/// <summary>预览区左右对照的一张图。</summary>
public sealed class OotdAssetItem
{
    public string Path { get; }
    public string Name { get; }
    public OotdAssetItem(string path)
    {
        Path = path;
        // Name keeps only the file-name part, e.g. "C:\\out\\look1.png" gives "look1.png".
        Name = System.IO.Path.GetFileName(path);
    }
}

/// <summary>LOOK 方案卡：按 Codex 原始回复逐条展示。</summary>
public sealed class OotdLookCard
{
    public int Number { get; set; }
    /// <summary>
    /// Computed on each read, e.g. Number 3 gives "LOOK 3".
    /// </summary>
    public string NumberLabel => $"LOOK {Number}";
    /// <summary>这套方案用的 AI 主角编号。</summary>
    public string Persona { get; set; } = "";

    public string PlanText { get; init; } = "";   // 整条方案，逐行列出
    public string Pieces { get; init; } = "";     // Codex 从真实参考图里指出的件数
    public string Hook { get; init; } = "";       // 开场钩子
    public string Why { get; init; } = "";        // 为什么选这组
    public string Risk { get; init; } = "";       // 动作风险
}

/// <summary>一个场景图任务。</summary>
public sealed partial class OotdSceneCard : INotifyPropertyChanged
{
    public int Number { get; set; }
    public string NumberLabel => $"LOOK {Number}";

    /// <summary>
    /// CanResumeVideo is true only when no video file is set, VideoTaskId and VideoJobId are
    /// non-blank, and this usage id is above zero.
    /// </summary>
    public long VideoUsageId { get; set; }
    public int VideoSeconds { get; set; }

    /// <summary>可以接上次没交付的付费视频。</summary>
    public bool CanResumeVideo =>
        !HasVideo
        && !string.IsNullOrWhiteSpace(VideoTaskId)
        && VideoUsageId > 0
        && !string.IsNullOrWhiteSpace(VideoJobId);

    /// <summary>这张图对应的 AI 主角。</summary>
    public string Persona { get => _persona; set { _persona = value; PropertyChanged?.Invoke(this, new(nameof(Persona))); } }
    /// <summary>
    /// Also raises HasImage, because that property is derived from _path and has no setter to
    /// notify on its own; without it, bindings to HasImage would not refresh.
    /// </summary>
    public string Path { get => _path; set { _path = value; PropertyChanged?.Invoke(this, new(nameof(Path))); PropertyChanged?.Invoke(this, new(nameof(HasImage))); } }
    public bool HasImage => !string.IsNullOrWhiteSpace(_path);
    public string Status { get => _status; set { _status = value; PropertyChanged?.Invoke(this, new(nameof(Status))); } }

    /// <summary>
    /// Raises HasVideo as well, for the same reason as Path and HasImage.
    /// </summary>
    public string VideoPath { get => _videoPath; set { _videoPath = value; PropertyChanged?.Invoke(this, new(nameof(VideoPath))); PropertyChanged?.Invoke(this, new(nameof(HasVideo))); } }
    public bool HasVideo => !string.IsNullOrWhiteSpace(_videoPath);
    public bool IsSelected { get => _isSelected; set { _isSelected = value; PropertyChanged?.Invoke(this, new(nameof(IsSelected))); } }
    /// <summary>
    /// Raises HasVideoStatus alongside, since it is derived from _videoStatus.
    /// </summary>
    public string VideoStatus { get => _videoStatus; set { _videoStatus = value; PropertyChanged?.Invoke(this, new(nameof(VideoStatus))); PropertyChanged?.Invoke(this, new(nameof(HasVideoStatus))); } }
    public bool HasVideoStatus => !string.IsNullOrWhiteSpace(_videoStatus);
    /// <summary>
    /// These ids are plain auto-properties with no change notification; CanResumeVideo reads them
    /// only when it is evaluated.
    /// </summary>
    public string VideoTaskId { get; set; } = "";
    public string VideoJobId { get; set; } = "";
    public string VideoLineId { get; set; } = "";
    public string VideoTier { get; set; } = "";
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Empty-string defaults make HasImage, HasVideo and HasVideoStatus false on a new card, while
    /// _isSelected starts true.
    /// </summary>
    private string _path = "";
    private string _status = "";
    private string _videoPath = "";
    private string _videoStatus = "";
    private bool _isSelected = true;
    private string _persona = "";

}

public sealed partial class OotdPage
{
    private async void SceneConfigButton_Click(object sender, RoutedEventArgs e)
    {
        // Only elements whose Tag is an OotdSceneCard are handled; any other sender returns
        // silently.
        if (sender is not FrameworkElement { Tag: OotdSceneCard card }) return;
        if (_currentRecipe is null)
        {
            Status("还没有搭配方案，先生成后再查看场景配置。");
            return;
        }
        JsonArray? looks = _currentRecipe["looks"] as JsonArray;
        // Number is 1-based, so LOOK 2 reads looks[1]; a missing array, an out-of-range number or
        // a non-object entry ends with a message.
        if (looks is null || card.Number < 1 || card.Number > looks.Count || looks[card.Number - 1] is not JsonObject look)
        {
            Status($"LOOK {card.Number} 还没有场景配置。");
            return;
        }

        JsonObject? plan = look["video_plan"] as JsonObject;
        // True only when the key exists and holds boolean true; a missing key yields null, which
        // compares as not true.
        bool fixedScene = _currentRecipe["fixed_scene"]?.GetValue<bool>() == true;
        var panel = new StackPanel { Spacing = 8, MaxWidth = 460 };
        if (card.HasImage && File.Exists(card.Path))
        {
            ImageSource? image = null;
            try
            {
                // First tries the preview factory at 360 px width; any failure or exception falls
                // back to a BitmapImage decoded at 360 px, and if both fail the Image is added
                // with a null Source.
                ImagePreview preview = await AIVideoStudio.Core.Services.ImagePreviewFactory.LoadAsync(card.Path, 360);
                if (preview.Succeeded) image = PathToImageConverter.ThumbnailSource(preview);
            }
            catch { }
            try { image ??= new BitmapImage(new Uri(card.Path)) { DecodePixelWidth = 360 }; } catch { }
            panel.Children.Add(new Image
            {
                Source = image,
                Height = 180,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left
            });
        }
        // Row drops blank values, so missing JSON leaves simply produce no row.
        Row("场景", Leaf(look, "scene"));
        Row("人物", Leaf(look, "persona"));
        Row("场景模式", fixedScene ? "固定场景：严格沿用这张图的现有空间，所有镜头不换地点、不换背景" : "基础库场景（随方案抽取）");
        // Empty when the look has no video_plan, which also hides the format and shot-count rows.
        string formatId = plan == null ? "" : Leaf(plan, "format_id");
        if (formatId.Length > 0) Row("视频格式", $"{formatId} · {OotdPlanner.Describe(formatId)}");
        string hookId = plan == null ? "" : Leaf(plan, "hook_id");
        if (hookId.Length > 0) Row("开场钩子", $"{hookId} · {OotdPlanner.Describe(hookId)}");
        if (plan?["actions"] is JsonArray actions && actions.Count > 0)
        {
            // Null or empty action entries are filtered out, and each remaining id is shown with
            // its description; e.g. ["a1", null] becomes one entry "a1 …", joined with a
            // full-width semicolon.
            IEnumerable<string> descriptions = actions
                .Select(node => node?.GetValue<string>() ?? "")
                .Where(id => id.Length > 0)
                .Select(id => $"{id} {OotdPlanner.Describe(id)}");
            Row("动作序列", string.Join("；", descriptions));
        }
        // The shot count depends on both the format id and the currently selected duration.
        if (formatId.Length > 0) Row("镜头", $"{OotdVideoPlanner.ShotCountFor(formatId, SelectedDuration)} 个镜头 · {SelectedDuration}s · 9:16");
        Row("场景图", string.IsNullOrWhiteSpace(card.Path) ? "（还没有图）" : card.Path);
        Row("视频", card.VideoPath);

        var dialog = new ContentDialog
        {
            Title = $"LOOK {card.Number} · 场景配置",
            Content = new ScrollViewer { Content = panel, MaxHeight = 440, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Close,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot
        };
        // These overrides apply to this dialog's own resources only.
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        // Checked after the thumbnail await, so a second click during a shown dialog builds its
        // content but returns without showing it.
        if (_sceneConfigDialogOpen) return;
        _sceneConfigDialogOpen = true;
        try
        {
            await dialog.ShowAsync();
        }
        catch (Exception exception) when (exception is System.Runtime.InteropServices.COMException or InvalidOperationException)
        {
            // WinUI allows one open ContentDialog per XamlRoot, so a dialog opened elsewhere makes
            // ShowAsync throw one of these types.
            Status("已有一个弹框打开，先关掉它再看场景配置。");
        }
        finally
        {
            // Cleared in finally so the flag resets after a normal close or a caught failure
            // alike.
            _sceneConfigDialogOpen = false;
        }

        void Row(string label, string value)
        {
            // The local function captures panel and appends to it, so rows appear in call order.
            if (string.IsNullOrWhiteSpace(value)) return;
            var row = new Grid { ColumnSpacing = 12 };
            // Fixed 88 px label column, with the value column taking the remaining width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(88) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var key = new TextBlock
            {
                Text = label,
                Width = 88,
                MinWidth = 0,
                Foreground = (Brush)Application.Current.Resources["TextMuted"],
                FontSize = 12
            };
            Grid.SetColumn(key, 0);
            row.Children.Add(key);
            // The 340 px wrapped value plus the 88 px label and 12 px spacing fits within the
            // panel's 460 px MaxWidth.
            var text = new TextBlock { Text = value, Width = 340, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left, Foreground = (Brush)Application.Current.Resources["TextSecondary"], FontSize = 12 };
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            panel.Children.Add(row);
        }
    }
}
