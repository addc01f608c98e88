using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryCard
{
    /// <summary>A card of a library model; <paramref name="hideMenu"/> hides its menu (in the picker and for look cards).</summary>
    public ModelLibraryCard(LibraryModel model, bool hideMenu)
    {
        Model = model;
        _hideMenu = hideMenu;
    }
}
