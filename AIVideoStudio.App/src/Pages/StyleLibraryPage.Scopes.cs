using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// State of the page's nested scopes that their fragments use and do not declare.
public sealed partial class StyleLibraryPage : Page
{
    // The open style's photo menu: which page, style, photo and detail render it acts for.
    private sealed partial class PhotoActionScope(StyleLibraryPage page, StyleLibraryStyle style, StyleLibraryPhoto? photo,
        CloudStyleLibraryClient client, int version, CancellationToken ct)
    {
        private readonly StyleLibraryPage page = page;
        private readonly StyleLibraryStyle style = style;
        private readonly StyleLibraryPhoto? photo = photo;
        private readonly CloudStyleLibraryClient client = client;
        private readonly int version = version;
        private readonly CancellationToken ct = ct;
        private bool openingOriginal;
    }

    // The batch records dialog (ShowRecipeBatchRecordsRecoverable): its records scope and reload.
    private sealed partial class BatchRecordsSession
    {
        private BatchRecordsScope context => scope;

        private Task www(bool continueBatch) => RefreshAsync(continueBatch);
    }

    // The cover dialog's session (CoverDialogSession): its parts name the page and their own helpers so.
    private sealed partial class CoverDialogSession
    {
        private StyleLibraryPage wqb => page;
        private void wqe(string path) => _ = LoadModelPreviewAsync(path);
        private void wqg(InfoBarSeverity severity, string title, string message) => ShowNotice(severity, title, message);
        private void wqj() => RefreshButtons();
        private Task wqk() => LoadCoverPreviewAsync();
        private Task wql(StyleLibraryStyle updated, string message) => ApplyUpdatedStyleAsync(updated, message);
        internal void wqm() => RefreshJob();
    }
}
