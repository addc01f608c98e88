/*
 * Static helpers for the model library page that build WinUI elements in code: a theme brush
 * lookup with a colour fallback, section labels, wrapped body text, padded rounded cards and
 * numbered step headers that reuse BodyText for their subtitle. Two records carry a grooming style
 * choice and the result of picking a model.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    internal static Brush ResourceBrush(string key, Windows.UI.Color fallback)
    {
        // A missing key or a resource that is not a Brush gives a new solid brush of the fallback
        // colour, so callers always get a brush.
        if (Application.Current.Resources.TryGetValue(key, out var value) && value is Brush brush)
        {
            return brush;
        }
        return new SolidColorBrush(fallback);
    }

    internal static TextBlock SectionLabel(string text)
    {
        return new TextBlock
        {
            Text = text,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 8, 0, 0)
        };
    }

    internal static TextBlock BodyText(string value, double size = 14, bool muted = false)
    {
        var block = new TextBlock
        {
            Text = value,
            TextWrapping = TextWrapping.Wrap,
            FontSize = size
        };
        // Muted text is dimmed with opacity instead of a different brush, so it keeps the default
        // foreground.
        if (muted)
        {
            block.Opacity = 0.72;
        }
        return block;
    }

    internal static Border Card(UIElement child)
    {
        // There is no fallback here, unlike ResourceBrush, because the resource value is cast
        // straight to Brush.
        return new Border
        {
            Background = (Brush)Application.Current.Resources["SurfaceSolidBrush"],
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12),
            Child = child
        };
    }

    internal static StackPanel StepHeader(string number, string title, string subtitle)
    {
        // A corner radius of 9 is half the 18-pixel width and height, which makes the badge a
        // circle around the step number.
        var badge = new Border
        {
            Background = (Brush)Application.Current.Resources["AccentFillColorDefaultBrush"],
            CornerRadius = new CornerRadius(9),
            Width = 18,
            Height = 18,
            Child = new TextBlock
            {
                Text = number,
                FontSize = 11,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Children.Add(badge);
        row.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 16,
            FontWeight = FontWeights.SemiBold
        });
        // The badge-and-title row sits above the subtitle, which BodyText renders at size 12 and
        // muted.
        return new StackPanel
        {
            Spacing = 4,
            Children = { row, BodyText(subtitle, 12, true) }
        };
    }

    /// <summary>
    /// Private and Public both default to null, and nothing in the record checks either of them
    /// against the IsPublic flag.
    /// </summary>
    private sealed record GroomingStyleChoice(
        string Id,
        string Name,
        bool IsPublic,
        StyleLibraryStyle? Private = null,
        PublicStyle? Public = null);

    // 挑中的模型 + 任务记录里的造型快照 + 是否六视图。
    public sealed record ModelLibraryPickResult(
        LibraryModel Model,
        string Path,
        ModelGroomingPreview? Look = null,
        bool SixView = false);
}
