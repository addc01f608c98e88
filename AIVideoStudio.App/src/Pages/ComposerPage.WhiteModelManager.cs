using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

// Page state of the white-model manager (ShowWhiteModelManagerAsync, .WhiteModelDialog.cs).
public sealed partial class ComposerPage
{
    /// <summary>Set while the manager rebuilds its list, so boxes ticked by the code are not read as picks.</summary>
    private bool _suppressSelection;

    /// <summary>A notice over the manager; the manager stays open behind it.</summary>
    private void ShowMessageOverlay(string message) => _ = AppDialogs.ShowInfoAsync("白模管理", message);
}
