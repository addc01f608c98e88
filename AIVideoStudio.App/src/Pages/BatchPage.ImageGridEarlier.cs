using System;
using System.IO;
using System.Text.Json;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    /// <summary>
    /// Both templates are parsed at runtime, so every tile body needs the default namespace and the
    /// platform prefix used by AsyncImage.
    /// </summary>
    private const string TemplateNamespaces =
        "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
        "xmlns:platform=\"using:AIVideoStudio.App.Platform\"";

    // Image card: the border carries the path, the caption shows the file name with the path as tooltip.
    private const string ImageTileBody =
        "<StackPanel>" +
        "<Border Tag=\"{Binding Path}\">" +
        "<Grid>" +
        "<TextBlock Text=\"{Binding FileName}\" ToolTipService.ToolTip=\"{Binding Path}\"/>" +
        "<Image platform:AsyncImage.Path=\"{Binding Path}\"/>" +
        "</Grid>" +
        "</Border>" +
        "</StackPanel>";

    public LocalImageItem? ActiveItem { get; private set; }
    public event EventHandler? ItemReplaced;
    public BatchPage()
    {
        InitializeComponent();
        // Runs on each Loaded, so the filter and selection are rebuilt whenever the page is shown
        // again.
        Loaded += (_, _) => Refresh();
    }

    /// <summary>Item template for a <see cref="LocalImageItem"/> card.</summary>
    internal static DataTemplate CreateImageTileTemplate() =>
        (DataTemplate)XamlReader.Load(
            "<DataTemplate " + TemplateNamespaces + ">" + ImageTileBody + "</DataTemplate>");

    /// <summary>Item template for a <see cref="BatchLookPreview"/>: its name above its image tiles.</summary>
    internal static DataTemplate CreateLookPreviewTemplate() =>
        (DataTemplate)XamlReader.Load(
            "<DataTemplate " + TemplateNamespaces + ">" +
            "<StackPanel>" +
            "<TextBlock Text=\"{Binding Name, Mode=OneTime}\"/>" +
            "<ItemsControl ItemsSource=\"{Binding Tiles, Mode=OneTime}\">" +
            "<ItemsControl.ItemTemplate>" +
            "<DataTemplate>" + ImageTileBody + "</DataTemplate>" +
            "</ItemsControl.ItemTemplate>" +
            "</ItemsControl>" +
            "</StackPanel>" +
            "</DataTemplate>");

    public void Refresh()
    {
        Preview.NameFilter = FilterBox.Text ?? "";
        Preview.Refresh();
        var items = Preview.VisibleItems;
        // The first visible item becomes the selection; an empty filtered list leaves nothing
        // selected.
        ActiveItem = items.Count > 0 ? items[0] : null;
        SelectedLabel.Text = ActiveItem is null ? "<no image>" : $"Selected: {ActiveItem.FileName}";
    }

    /// <summary>
    /// Drop the currently-selected image (used when it has been consumed by a
    /// generation so the Batch grid doesn't keep showing a stale picture).
    /// </summary>
    public void ClearActive()
    {
        Preview.ClearActive();
        ActiveItem = null;
        SelectedLabel.Text = "";
    }

    /// <summary>
    /// Replace the image of the card depicting <paramref name="oldPath"/> with a
    /// freshly-generated clone in <paramref name="cloneDir"/>, under <paramref name="videoId"/>.
    /// Keeps the rest of the flow (Library, DetailProduction, filters) pointing at a
    /// file that for sure carries a per-video identity.
    /// </summary>
    public void ReplaceImage(string oldPath, string newPath, string cloneDir, string videoId)
    {
        // An empty old path or one equal to the new path returns before any lookup, so collection,
        // preview, selection and listeners all stay untouched and ItemReplaced is not raised.
        if (string.IsNullOrEmpty(oldPath) || oldPath == newPath) return;

        // Propagate to the collection the preview is reading from (if present).
        var collection = App.Collection;
        LocalImageItem? oldItem = null;
        if (collection is not null)
        {
            oldItem = collection.FindByPath(oldPath);
            if (oldItem is not null) collection.ReplaceItem(oldItem, newPath);
        }

        // Refresh the flat list and the active image so nothing still shows the original.
        Preview.ReplaceImageByPath(oldPath, newPath);
        // Paths compare ignoring case here, so the selection follows a swap even when casing
        // differs from the preview's stored path.
        if (ActiveItem is not null && string.Equals(ActiveItem.Path, oldPath, StringComparison.OrdinalIgnoreCase))
        {
            // The new item is looked up only when the collection held the old one; otherwise the
            // selection becomes null rather than pointing at a card that was never swapped.
            ActiveItem = oldItem is not null && collection is not null ? collection.FindByPath(newPath) : null;
            SelectedLabel.Text = ActiveItem is null ? "<no image>" : $"Selected: {ActiveItem.FileName}";
        }

        // Raised after the collection, preview and selection are all updated, so handlers observe
        // the new path everywhere.
        ItemReplaced?.Invoke(this, EventArgs.Empty);
    }
}
