using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>Compared before an accessory dialog writes its result back to the page.</summary>
    private int _generation, _sessionGeneration;

    void UseAccessory(StyleLibraryItem item, string target) => _ = ImportStylingItemAsync(item, null, target == "video");

    /// <summary>The page while it is still shown for the account it was loaded for.</summary>
    StyleLibraryPage? GetHome() => IsLoaded && _session == Session ? this : null;

    /// <summary>Takes a saved accessory into the list and redraws the open style's detail.</summary>
    Task ShowDetailAsync(StyleLibraryItem saved)
    {
        int index = _items.FindIndex(item => item.ItemId == saved.ItemId);
        if (index >= 0) _items[index] = saved;
        else _items.Add(saved);
        return _selected is null ? Task.CompletedTask : ShowDetailSafe();
    }
}
