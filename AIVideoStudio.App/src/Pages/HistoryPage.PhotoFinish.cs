using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// A finished photo beside its finish (后期), which the job runner saves next to it.
public sealed partial class HistoryPage
{
    /// <summary>The finish the job runner saved beside <paramref name="photo"/>, or null when there is none.</summary>
    internal static string? PhotoFinishOf(string photo) =>
        File.Exists(JobRunner.PhotoFinishPath(photo)) ? JobRunner.PhotoFinishPath(photo) : null;

    /// <summary>The photo and its finish in the before/after viewer, with the viewer's zoom steps.</summary>
    private async Task ComparePhotoFinishAsync(string photo, string finish)
    {
        var comparison = new PhotoFinishComparison { Width = 720, Height = 560 };
        comparison.SetImages(photo, finish);
        var zoom = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var (text, apply) in new (string, Action)[]
            { ("适应", comparison.ResetView), ("2×", () => comparison.SetZoom(2)), ("3×", () => comparison.SetZoom(3)), ("1:1 像素", comparison.SetPixelView) })
        {
            var button = new Button { Content = text };
            button.Click += (_, _) => apply();
            zoom.Children.Add(button);
        }
        await new ContentDialog
        {
            XamlRoot = XamlRoot, Title = "原图与后期对比", CloseButtonText = "关闭",
            Content = new StackPanel { Spacing = 8, Children = { comparison, zoom } },
        }.ShowAsync();
    }
}
