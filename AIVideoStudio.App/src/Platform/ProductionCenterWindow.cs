using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// The window that holds production results not yet delivered; a double-tap on one confirms that
/// the user has dealt with it and takes it off the list.
/// </summary>
public static class ProductionCenterWindow
{
    private static Window? _open;
    private static ListView? _list;

    /// <summary>Adds the deliveries to the open window, opening it first when there is none.</summary>
    public static Task<Window> EnsureOpenAsync(IEnumerable<ProductionDelivery> deliveries)
    {
        if (_open is null || _list is null)
        {
            var list = new ListView { SelectionMode = ListViewSelectionMode.None, IsDoubleTapEnabled = true };
            list.DoubleTapped += (_, args) =>
            {
                if (args.OriginalSource is TextBlock entry) list.Items.Remove(entry);
            };
            var window = new Window { Title = "生产中心 · 待确认的结果", Content = new ScrollViewer { Content = list, Padding = new Thickness(16) } };
            window.AppWindow.Resize(new(560, 480));
            window.Closed += (_, _) => (_open, _list) = (null, null);
            (_open, _list) = (window, list);
        }
        foreach (var delivery in deliveries)
            _list.Items.Add(new TextBlock { Text = $"{delivery.Title} · {delivery.FinishedAt:MM-dd HH:mm}\n{delivery.Note}", TextWrapping = TextWrapping.Wrap });
        return Task.FromResult(_open);
    }

    public static void ShowExisting(Window window) => window.Activate();
}
