/*
 * Implements a small help button whose flyout shows an optional title, example media, body lines
 * and caution-coloured pitfalls. The flyout content is built on the first click and cached, so
 * property changes after that click are not reflected. Media paths are relative to the application
 * base directory and are checked for existence before use. A missing video is replaced by a
 * caution message, while a missing image simply shows no picture. Body and Donts are
 * pipe-separated strings that become one text line per piece.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Core;

namespace AIVideoStudio.App.Controls;
// 帮助角标：标题旁边的小问号按钮。不把帮助做成撑开布局的固定文本，
// 而是一个按需弹出的浮层（离开即消失）。
public sealed partial class HelpTip : UserControl
{
    /// <summary>
    /// Created lazily by OnHelpClick and reused for every later click.
    /// </summary>
    private Flyout? _flyout;

    /// <summary>
    /// Optional: a blank or whitespace-only title adds no heading.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    // 示例图片 / 示意视频，相对路径（"video/guide-x.mp4"、"image/...png"），从安装目录读。
    // 优先显示示例视频（不自动播放，图片作封面），没有视频才退回示例图片。
    public string ImagePath { get; set; } = string.Empty;
    public string VideoPath { get; set; } = string.Empty;
    // 常见误区（"|" 分隔），单独标红，方便一眼看出这一步最容易做错什么。
    public string Donts { get; set; } = string.Empty;

    public HelpTip()
    {
        InitializeComponent();
    }

    private void OnHelpClick(object sender, RoutedEventArgs e)
    {
        // ??= builds the content only once, and BuildContent reads the properties at that moment,
        // so they must be set before the first click.
        _flyout ??= new Flyout
        {
            Placement = FlyoutPlacementMode.Bottom,
            Content = BuildContent()
        };
        _flyout.ShowAt(HelpButton);
    }

    private UIElement BuildContent()
    {
        var panel = new StackPanel { Spacing = 8, MaxWidth = 288 };
        if (!string.IsNullOrWhiteSpace(Title))
        {
            panel.Children.Add(new TextBlock
            {
                Text = Title,
                FontSize = 14,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
        }
        if (!string.IsNullOrWhiteSpace(VideoPath))
        {
            // Returns null when the file does not exist under the base directory or the path
            // cannot be formed. For example, 'video/guide-x.mp4' is looked up as
            // BaseDirectory\video\guide-x.mp4 on Windows.
            var videoFull = ResolveAssetPath(VideoPath);
            if (videoFull == null)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "示例视频缺失：" + VideoPath,
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = (Brush)Application.Current.Resources["SystemFillColorCautionBrush"]
                });
            }
            else
            {
                // videoFull is an absolute file path, which new Uri accepts as a file URI.
                // AutoPlay false keeps the flyout silent until play is pressed.
                var player = new MediaPlayerElement
                {
                    Width = 260,
                    AreTransportControlsEnabled = true,
                    AutoPlay = false,
                    Stretch = Stretch.Uniform,
                    Source = MediaSource.CreateFromUri(new Uri(videoFull))
                };
                if (!string.IsNullOrWhiteSpace(ImagePath))
                {
                    // If the image file is missing, PosterSource is set to null and the player
                    // shows no cover.
                    player.PosterSource = LoadAssetImage(ImagePath);
                }
                panel.Children.Add(new Border
                {
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(1),
                    BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                    Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Child = player
                });
            }
        }
        else if (!string.IsNullOrWhiteSpace(ImagePath))
        {
            var image = new Image
            {
                Source = LoadAssetImage(ImagePath),
                Stretch = Stretch.Uniform,
                Width = 260,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            panel.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
                HorizontalAlignment = HorizontalAlignment.Left,
                Child = image
            });
        }
        // Body lines always come before the pitfalls, whichever media branch ran.
        AddLines(panel, Body, emphasis: false);
        AddLines(panel, Donts, emphasis: true);
        return panel;
    }

    private static BitmapImage? LoadAssetImage(string relative)
    {
        // Returns null for a missing file, so callers can assign the result straight to Source or
        // PosterSource.
        var full = ResolveAssetPath(relative);
        return full == null ? null : new BitmapImage(new Uri(full));
    }

    private static string? ResolveAssetPath(string relative)
    {
        try
        {
            // Forward slashes in the relative path are swapped for the platform separator before
            // combining it with AppContext.BaseDirectory.
            var full = System.IO.Path.Combine(AppContext.BaseDirectory,
                relative.Replace('/', System.IO.Path.DirectorySeparatorChar));
            return System.IO.File.Exists(full) ? full : null;
        }
        catch (Exception)
        {
            // Any exception while combining or checking the path, such as one caused by invalid
            // characters, is treated the same as a missing file.
            return null;
        }
    }

    private static void AddLines(Panel panel, string text, bool emphasis)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        // Each piece is trimmed and empty pieces are dropped, so 'a| |b|' yields two lines, 'a'
        // and 'b'.
        foreach (var line in text.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var block = new TextBlock
            {
                Text = (emphasis ? "✕ " : "· ") + line,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Margin = new Thickness(emphasis ? 4 : 0, 0, 0, 0)
            };
            if (emphasis)
            {
                block.Foreground = (Brush)Application.Current.Resources["SystemFillColorCautionBrush"];
            }
            panel.Children.Add(block);
        }
    }
}
