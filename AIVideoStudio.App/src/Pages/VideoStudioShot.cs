using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// The workspace probe's record of a page: every named element that is shown, with its bounds in
/// the page, written as JSON.
/// </summary>
internal static class VideoStudioShot
{
    public static async Task CaptureAsync(FrameworkElement root, string path)
    {
        var shown = new List<object>();
        void Visit(DependencyObject item)
        {
            if (item is FrameworkElement { Visibility: Visibility.Collapsed }) return;
            if (item is FrameworkElement { Name.Length: > 0 } element && element.ActualWidth > 0)
            {
                var at = element.TransformToVisual(root).TransformPoint(default);
                shown.Add(new { name = element.Name, x = at.X, y = at.Y, width = element.ActualWidth, height = element.ActualHeight });
            }
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(item); index++) Visit(VisualTreeHelper.GetChild(item, index));
        }
        Visit(root);
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(new { width = root.ActualWidth, height = root.ActualHeight, elements = shown }));
    }
}
