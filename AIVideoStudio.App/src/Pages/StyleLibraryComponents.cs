/*
 * A display card that binds one library entry (a style, a single item, a board or a public style)
 * to text, visibility flags and two preview images, plus a panel that wraps toolbar buttons onto
 * new rows. The card derives each label from whichever source object is set, checking them in a
 * fixed order so one card shows one kind of entry. Only the batch status and the two images raise
 * change notifications, and the other values are read again when those fire.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.ComponentModel;
using System;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryCard : INotifyPropertyChanged
{
    public StyleLibraryStyle? Style { get; set; }
    public StyleLibraryItem? Item { get; set; }
    public StyleLibraryBoard? Board { get; set; }
    public PublicStyle? Public { get; set; }
    public bool Published { get; set; }
    /// <summary>
    /// When set, the item subtitle names this public style as the owner instead of the item's
    /// source style.
    /// </summary>
    public PublicStyle? PublicItemOwner { get; set; }

    /// <summary>
    /// Takes the first source that is set, in the order Public, Style, Board, then Item; an item
    /// with Name "A" and NameEnglish "B" shows "A · B", and with no source at all the name is
    /// empty.
    /// </summary>
    public string Name => Public?.DisplayTitle ?? Style?.Name ?? Board?.Name ?? (Item is null
        ? ""
        : string.IsNullOrWhiteSpace(Item.NameEnglish)
            ? Item.Name
            : $"{Item.Name} · {Item.NameEnglish}");
    string _batchStatus = "";
    public string BatchStatus
    {
        get => _batchStatus;
        set
        {
            if (_batchStatus == value) return;
            _batchStatus = value;
            // Raises the change for Subtitle, since the status text is shown as the subtitle's
            // last line.
            PropertyChanged?.Invoke(this, new(nameof(Subtitle)));
        }
    }
    public string Subtitle
    {
        get
        {
            // A public style wins over every other source, so nothing after this line is added for
            // it.
            if (Public is { } publicItem)
                return publicItem.DisplaySubtitle + (publicItem.Background is null ? "" : " · 有背景");
            // For a style with 3 photos and 2 backgrounds this gives the photo count, the status
            // text, then the background count of 2; an empty or null background list adds nothing.
            return (Style is not null
                ? $"{Style.Photos.Count} 张照片 · {StyleLibraryPage.StyleStatus(Style)}" + (Style.Backgrounds is { Count: >0 } backgrounds ? $" · 背景 {backgrounds.Count}" : "")
                : Board is not null
                    ? $"{Board.Items.Count} 件单品 · {(Board.Public ? "公共搭配板" : "白底搭配板")}"
                    : StyleLibraryPage.CategoryLabel(Item?.Category ?? "") + (PublicItemOwner is null ? string.IsNullOrWhiteSpace(Item?.SourceStyleName) ? "" : " · 来自 " + Item!.SourceStyleName : " · 公共 · " + PublicItemOwner.DisplayTitle))
                + (Published ? " · 公共" : "")
                + (BatchStatus.Length > 0 ? "\n" + BatchStatus : "");
        }
    }
    /// <summary>
    /// Public comes first; a board is labelled by its Public flag; otherwise a missing Style means
    /// an item card, and a style with DeletedAt above zero is labelled as moved to the recycle bin.
    /// </summary>
    public string ActionLabel => Public is not null
        ? "公共风格 · 只读"
        : Board switch
        {
            not null when !Board.Public => "查看搭配板",
            not null => "查看公共搭配板",
            _ => Style is null ? "查看与复用" : Style.DeletedAt > 0 ? "已移入回收站" : "查看风格"
        };
    public Visibility StyleActionVisibility => Public is null && Style is not null ? Visibility.Visible : Visibility.Collapsed;
    public Visibility BoardActionVisibility => Board is null ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ItemActionVisibility => Item is null ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// With no Style the comparison is false, so the label falls back to delete.
    /// </summary>
    public string StyleActionLabel => Style?.DeletedAt > 0 ? "恢复" : "删除";
    /// <summary>
    /// The second preview is shown only for a non-public style with at least two photos.
    /// </summary>
    public Visibility SecondVisibility => Public is null && Style is { Photos.Count: > 1 } ? Visibility.Visible : Visibility.Collapsed;

    ImageSource? _first;
    public ImageSource? FirstImage
    {
        get => _first;
        // Raises the change on every set, even when the same image is assigned again.
        set { _first = value; PropertyChanged?.Invoke(this, new(nameof(FirstImage))); }
    }

    ImageSource? _second;
    public ImageSource? SecondImage
    {
        get => _second;
        set { _second = value; PropertyChanged?.Invoke(this, new(nameof(SecondImage))); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>
/// Lays children left to right and starts a new row when the next child would pass the width,
/// keeping an 8-pixel gap between items and between rows.
/// </summary>
internal sealed class StyleToolbarPanel : Panel
{
    const double Gap = 8;
    protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
    {
        var width = availableSize.Width;
        double lineWidth = 0, lineHeight = 0, totalHeight = 0, maxWidth = 0;
        foreach (UIElement child in Children)
        {
            // Each child may take the full width and any height, so its desired size is its
            // natural size.
            child.Measure(new(width, double.PositiveInfinity));
            var desired = child.DesiredSize;
            // A child is never wrapped when it starts an empty row, so one wider than the panel
            // sits alone on its row. With width 100 and children 60 and 50 wide, 60 + 8 + 50 = 118
            // passes 100, so the second child moves down.
            if (lineWidth > 0 && lineWidth + Gap + desired.Width > width)
            {
                maxWidth = Math.Max(maxWidth, lineWidth);
                totalHeight += lineHeight + Gap;
                lineWidth = 0;
                lineHeight = 0;
            }
            lineWidth += lineWidth > 0 ? Gap : 0;
            lineWidth += desired.Width;
            lineHeight = Math.Max(lineHeight, desired.Height);
        }
        // With unbounded width the result is the widest row; otherwise the panel takes the whole
        // available width. The height adds the last row, which is never added inside the loop.
        return new(double.IsInfinity(width) ? Math.Max(maxWidth, lineWidth) : width, totalHeight + lineHeight);
    }

    protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
    {
        double x = 0, y = 0, lineHeight = 0;
        foreach (UIElement child in Children)
        {
            var desired = child.DesiredSize;
            // Uses the same wrap rule as measuring, but against the final width.
            if (x > 0 && x + Gap + desired.Width > finalSize.Width)
            {
                y += lineHeight + Gap;
                x = 0;
                lineHeight = 0;
            }
            if (x > 0) x += Gap;
            child.Arrange(new(x, y, desired.Width, desired.Height));
            x += desired.Width;
            lineHeight = Math.Max(lineHeight, desired.Height);
        }
        return finalSize;
    }
}
