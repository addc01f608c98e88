/*
 * Lets the user edit, for each size, which source images are used and in what order: each button
 * click edits that size's list in place, then the list is redrawn from it, with chosen images
 * first in order and unused ones below.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    /// <summary>
    /// Redraws one size's order list: the chosen source images in order (first is the cover) with ↑ ↓ and remove,
    /// then the unused ones with add. A double tap opens the image large.
    /// </summary>
    private void RebuildMainOrderList(StackPanel list, IReadOnlyList<MainImageFile> mainImages, IReadOnlyList<string> sourceFiles,
        Dictionary<string, List<string>> working, string key, DetailProductionFolderInput input, Action<string> refreshSummary)
    {
        list.Children.Clear();
        // This is the list stored in working itself, so every edit below changes the working order
        // directly; the key must already be present.
        var chosen = working[key];
        void Changed() { refreshSummary(key); RebuildMainOrderList(list, mainImages, sourceFiles, working, key, input, refreshSummary); }
        Button Small(string text, Action action)
        {
            var button = new Button { Content = text, FontSize = 11, Padding = new Thickness(8, 2, 8, 2) };
            // The action runs first so that Changed refreshes the summary and rebuilds the rows
            // from the edited list; a click that changes nothing, such as ↑ on the first row,
            // still redraws.
            button.Click += (_, _) => { action(); Changed(); };
            return button;
        }
        // The orders hold paths relative to the product folder (DetailProductionMainImagePlan.Build).
        UIElement Row(string file, string label, params Button[] buttons)
        {
            var path = DetailProductionMainImageSources.Absolute(input, file);
            // DecodePixelWidth is twice the 56-pixel thumbnail width.
            var thumb = new Image { Width = 56, Height = 56, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
                Source = new BitmapImage { DecodePixelWidth = 112, UriSource = new Uri(path) } };
            // FindIndex gives -1 when the path is not among sourceFiles, and Math.Max turns that
            // into 0, so the viewer then opens at the first image.
            thumb.DoubleTapped += async (_, _) => await ImageViewer.ShowAsync(XamlRoot, sourceFiles, Math.Max(0, sourceFiles.ToList().FindIndex(source => string.Equals(source, path, StringComparison.OrdinalIgnoreCase))));
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            row.Children.Add(thumb);
            row.Children.Add(new TextBlock { Text = label + Path.GetFileName(file), VerticalAlignment = VerticalAlignment.Center, Width = 170, TextTrimming = TextTrimming.CharacterEllipsis });
            foreach (var button in buttons) row.Children.Add(button);
            return row;
        }
        for (var index = 0; index < chosen.Count; index++)
        {
            // A copy of index is taken so that each button's lambda keeps its own row position.
            var position = index;
            var file = chosen[position];
            list.Children.Add(Row(file, position == 0 ? "首图 · " : $"{position + 1} · ",
                Small("↑", () => { if (position > 0) (chosen[position - 1], chosen[position]) = (chosen[position], chosen[position - 1]); }),
                Small("↓", () => { if (position < chosen.Count - 1) (chosen[position + 1], chosen[position]) = (chosen[position], chosen[position + 1]); }),
                Small("移除", () => chosen.RemoveAt(position))));
        }
        // Source paths are made relative with forward slashes so they match the stored entries;
        // the comparison ignores case.
        foreach (var file in sourceFiles.Select(source => Path.GetRelativePath(input.Folder, source).Replace('\\', '/')).Where(file => !chosen.Contains(file, StringComparer.OrdinalIgnoreCase)))
            list.Children.Add(Row(file, "未选 · ", Small("加入", () => chosen.Add(file))));
    }
}
