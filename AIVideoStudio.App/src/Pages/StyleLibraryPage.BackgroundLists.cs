using System.Diagnostics;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// What LoadAsync applies once the full lists arrive behind the items-only first paint.
public sealed partial class StyleLibraryPage : Page
{
    void ApplyList(List<StyleLibraryStyle> list, CancellationToken token, Stopwatch watch, Func<StyleLibraryStyle, bool> coherence, bool styles)
    {
        if (token.IsCancellationRequested) return;
        var kept = list.Where(style => !IsExtractionStyle(style)).ToList();
        if (styles) { _styles = kept; _tilesOnly = false; }
        else _trash = kept;
        // The open style is swapped for its fresh copy; coherence tells which copy that is.
        if (styles && _selected is not null && kept.FirstOrDefault(coherence) is { } fresh) _selected = fresh;
        Services.Logger.Write($"风格库后台{(styles ? "风格" : "回收站")}列表：{watch.ElapsedMilliseconds}ms，{kept.Count} 个");
        if (_selected is null) ShowList();
        UpdateLibraryCounts();
    }

    bool OnTrashCoherence(StyleLibraryStyle s) => s.StyleId == _selected!.StyleId;

    void RenderPublic(List<PublicStyle> publicStyles)
    {
        _publicStyles = publicStyles;
        if (_selected is null) ShowList();
        UpdateLibraryCounts();
    }

    // The open style is gone from the list: back to the list view.
    void StopGroup()
    {
        _selected = null;
        ShowList();
    }
}
