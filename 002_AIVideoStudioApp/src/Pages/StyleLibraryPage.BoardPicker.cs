using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    // The board picker's steps (StyleLibraryPage.23/24.xaml.cs) name the page, the session and the
    // picker's own helpers as below.
    sealed partial class PickerState
    {
        public StyleLibraryBoard deleting = null!;
        public StyleLibraryBoard? pendingGeneratedBoard;

        private CloudStyleLibraryClient client => Session.client;
        private CancellationToken ct => Session.ct;
        private XamlRoot XamlRoot => dialog.XamlRoot;
        private TextBlock Status => Session.Page.Status;
        private List<StyleLibraryStyle> _styles => Session.Page._styles;
        private List<StyleLibraryItem> _items { get => Session.Page._items; set => Session.Page._items = value; }
        private List<StyleLibraryBoard> _boards => Session.Page._boards;
        private bool _boardsLoaded { set => Session.Page._boardsLoaded = value; }

        private void CheckSession() => Session.Page.CheckSession();
        private List<BoardPick> PickCandidates() => Session.BuildPicks();
        private void RenderPicks() => RebuildList();
        private void RenderSelected() => UpdateSelectedCount();
        private bool MatchesBoardSearch(StyleLibraryItem item) => MatchesSearch(item);
        private static string NormalizeCategory(string? category) => CategoryFilterTag(category);
        private Task RenderPreviewAsync() => PreviewStyleBoardAsync();
        private Task ShowPickAsync(BoardPick pick) => ShowBoardPickAssemblyAsync(pick);
        private void LoadBoardHoverPreview(BoardPick pick, Image image, Border placeholder, int version) =>
            _ = LoadThumbAsync(pick, image, placeholder, version);

        // Long steps show the bar with what they do; the buttons are theirs to lock.
        private void ShowComposeProgress(string text)
        {
            progress.Visibility = Visibility.Visible;
            status.Text = text;
        }

        private void HideComposeProgress() => progress.Visibility = Visibility.Collapsed;
        private void SetBusy(string text) => ShowComposeProgress(text);
        private void ClearBusy() => HideComposeProgress();

        // A thumbnail's source for LoadThumbAsync: the pick's own or its public style's picture.
        sealed class ThumbSource
        {
            public PickerState Owner = null!;
            public BoardPick pick = null!;
            public StyleLibraryItem item = null!;

            internal Task<string> ResolvePathAsync(bool thumbnail) => Owner.LoadBoardAccessoryPreviewPathAsync(pick, item, thumbnail);
        }
    }
}
