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

    // The batch records dialog (ShowRecipeBatchRecordsRecoverable): its records scope.
    private sealed partial class BatchRecordsSession
    {
        private BatchRecordsScope context => scope;
    }
}
