namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>The page a library-style picker (StylePickerScope) was opened from.</summary>
    private sealed class StylePickerHost
    {
        public GarmentLibraryPage page = null!;

        /// <summary>Previews still loading are dropped once the page has left or its lifetime ended.</summary>
        public bool IsAlive() => page._loaded && !page._lifetime.IsCancellationRequested;
    }
}
