namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Lets a server-side change reach the library: waits out a library read already running (it may
    /// predate the change) and, with <paramref name="reread"/>, reads the library again.
    /// </summary>
    private async Task WaitForGarmentDeployAsync(bool reread)
    {
        await _libraryRefresh.WaitAsync(_lifetime.Token);
        _libraryRefresh.Release();
        if (reread) await RefreshAsync();
    }
}
