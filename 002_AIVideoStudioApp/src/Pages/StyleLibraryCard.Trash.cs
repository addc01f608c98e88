namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryCard
{
    // A style in the trash keeps its card; the status filters let it through unfiltered.
    public bool IsTrash => Style?.DeletedAt > 0;
}
