using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Controls;

/// <summary>Lets the operator tick which generated candidates to keep; null when closed.</summary>
public static class PublicCandidateDialog
{
    public static async Task<IReadOnlyList<OutputCandidate>?> ResolveAsync(XamlRoot root, string title,
        IReadOnlyList<OutputCandidate> candidates, CancellationToken cancellation = default)
    {
        var checks = candidates.Select(candidate => new CheckBox
        {
            IsChecked = true,
            Content = new Image { Source = new BitmapImage(new Uri(candidate.Path)), Width = 200, Height = 200 }
        }).ToArray();
        var grid = new VariableSizedWrapGrid { Orientation = Orientation.Horizontal };
        foreach (var check in checks) grid.Children.Add(check);
        var dialog = new ContentDialog
        {
            XamlRoot = root, Title = title, Content = new ScrollViewer { Content = grid, MaxHeight = 640 },
            PrimaryButtonText = "保存所选", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Primary
        };
        using var registration = cancellation.Register(() => dialog.DispatcherQueue.TryEnqueue(dialog.Hide));
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || cancellation.IsCancellationRequested) return null;
        return candidates.Where((_, index) => checks[index].IsChecked == true).ToArray();
    }
}
