/*
 * Opens the board-building dialog and assembles its controls. OnCreateBoard blocks a second
 * dialog, creates a cancellation source linked to the page lifetime, and hands a session holding
 * the page, client and token to a new PickerState. That state's ShowAsync builds the two-column
 * layout, wires its handlers and awaits the dialog. The aliases below route the picker's reads and
 * writes through the session to the page's shared lists, so work done in the picker changes the
 * page's data directly.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    // 新建搭配板 (CreateBoardButton): the board picker over my accessories and the public ones.
    async void OnCreateBoard(object sender, RoutedEventArgs e)
    {
        // Returns when a dialog is already open or there is no client; the pattern also copies the
        // client into a non-null local for the session.
        if (_dialogOpen || _client is not { } client) return;
        _dialogOpen = true;
        try
        {
            // Linked to the page lifetime, so leaving the page cancels the dialog's work as well.
            // It is disposed when the try block exits, after the dialog has closed.
            using var dialogCts = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
            await new PickerState { Session = new BoardSession { Page = this, dialogCts = dialogCts, ct = dialogCts.Token, client = client } }.ShowAsync();
            // Runs only when ShowAsync completes; a cancellation or error skips it.
            ShowList();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "制作搭配板失败：" + ex.Message; }
        finally { _dialogOpen = false; }
    }

    // The board picker's steps (StyleLibraryPage.BoardPickerActions/.BoardEditor.cs) name the page, the session and the
    // picker's own helpers as below.
    sealed partial class PickerState
    {
        // Builds the picker's dialog on its session and shows it; saving closes it.
        internal async Task ShowAsync()
        {
            // Ordinal, matching the ordinal key sets built from pick keys in the selection
            // handler.
            selectedIds = new(StringComparer.Ordinal);
            // Lets at most four thumbnail loads run at once; LoadThumbAsync waits on it.
            thumbGate = new SemaphoreSlim(4);
            allPicks = PickCandidates();
            page = 1;
            previewPath = "";
            source = new ComboBox { Header = "来源", Items = { new ComboBoxItem { Content = "我的搭配品", Tag = "mine" }, new ComboBoxItem { Content = "公共搭配品", Tag = "public" } }, SelectedIndex = 0 };
            categoryFilter = new ComboBox { Header = "类别", Items = { new ComboBoxItem { Content = "全部类别", Tag = "" } } };
            // The filter is filled once from this snapshot, so categories of public styles fetched
            // later are missing. Empty tags are dropped, which leaves uncategorised picks
            // reachable only through the "" tag.
            foreach (var tag in allPicks.Select(pick => CategoryFilterTag(pick.Item.Category)).Where(tag => tag.Length > 0).Distinct())
                categoryFilter.Items.Add(new ComboBoxItem { Content = BoardCategoryLabel(tag), Tag = tag });
            categoryFilter.SelectedIndex = 0;
            search = new TextBox { PlaceholderText = "搜索搭配品" };
            list = new ListView { SelectionMode = ListViewSelectionMode.Multiple, Height = 420 };
            (pagerPrev, pagerNext, pagerText, selectedCount) = (new Button { Content = "上一页" }, new Button { Content = "下一页" }, new TextBlock(), new TextBlock());
            name = new TextBox { Header = "搭配板名称", Text = $"搭配板 {DateTime.Now:MM-dd HH:mm}", MaxLength = 100 };
            preview = new Image { Height = 360, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            previewHint = new TextBlock { Text = "勾选单品后点「预览白底板」", Opacity = .6, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            previewButton = new Button { Content = "预览白底板" };
            uploadCategory = new ComboBox { Header = "上传单品的类别" };
            foreach (var (label, tag) in new[] { ("上装", "TOP"), ("下装", "LOWER"), ("外套", "OUTER"), ("连衣裙", "DRESS"), ("鞋履", "SHOES"), ("包袋", "BAG"), ("配饰", "ACCESSORY") })
                uploadCategory.Items.Add(new ComboBoxItem { Content = label, Tag = tag });
            // Index 6 preselects ACCESSORY, the same value Upload_Click falls back to.
            uploadCategory.SelectedIndex = 6;
            upload = new Button { Content = "上传单品" };
            extractConfirm = new CheckBox { Content = "确认从整套搭配图抽离单品（约 ¥0.50）" };
            // Enabled only while the confirmation box is checked; the Checked and Unchecked
            // handlers toggle it.
            extract = new Button { Content = "上传搭配图抽离", IsEnabled = false };
            progress = new ProgressBar { IsIndeterminate = true, Visibility = Visibility.Collapsed };
            status = new TextBlock { TextWrapping = TextWrapping.Wrap };
            var left = new StackPanel { Spacing = 8, Width = 360, Children = { source, categoryFilter, search, list,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { pagerPrev, pagerText, pagerNext } }, selectedCount } };
            var right = new StackPanel { Spacing = 8, Width = 360, Children = { name, new Grid { Children = { preview, previewHint } }, previewButton,
                uploadCategory, upload, extractConfirm, extract, progress, status } };
            dialog = Session.Page.Dialog("制作搭配板", new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16, Children = { left, right } }, "保存搭配板");
            // Widens the dialog so two 360-wide columns plus 16 spacing fit side by side.
            dialog.Resources["ContentDialogMaxWidth"] = 900d;
            // Saving starts disabled. OnNameChanged and ResetPreview toggle it once a preview
            // exists or goes stale.
            dialog.IsPrimaryButtonEnabled = false;
            list.SelectionChanged += OnListSelectionChanged;
            search.TextChanged += OnSearchTextChanged;
            categoryFilter.SelectionChanged += OnCategoryFilterChanged;
            source.SelectionChanged += OnSourceChanged;
            pagerPrev.Click += OnPagerPrev;
            pagerNext.Click += OnPagerNext;
            extractConfirm.Checked += OnExtractConfirmChecked;
            extractConfirm.Unchecked += OnExtractConfirmUnchecked;
            previewButton.Click += OnPreviewButtonClick;
            name.TextChanged += OnNameChanged;
            upload.Click += Upload_Click;
            extract.Click += (sender, _) => Extract_Tapped(sender);
            preview.DoubleTapped += Preview_DoubleTapped;
            // previewPath and name are read when the button is clicked, so the latest rendered
            // preview is the one saved.
            dialog.PrimaryButtonClick += (sender, args) => SaveStyleBoardAsync(sender, args, previewPath, name);
            // Closing cancels the session token, which stops queued thumbnail loads.
            dialog.Closed += Session.OnDialogClosed;
            // Fills the first page before showing, with the source at "mine" and page 1.
            RebuildList();
            await dialog.ShowAsync();
        }

        private CloudStyleLibraryClient client => Session.client;
        private CancellationToken ct => Session.ct;
        private XamlRoot XamlRoot => dialog.XamlRoot;
        private TextBlock Status => Session.Page.Status;
        private List<StyleLibraryStyle> _styles => Session.Page._styles;
        /// <summary>
        /// The setter writes back to the page, so a list refreshed inside the picker persists after
        /// the dialog closes.
        /// </summary>
        private List<StyleLibraryItem> _items { get => Session.Page._items; set => Session.Page._items = value; }
        private List<StyleLibraryBoard> _boards => Session.Page._boards;
        /// <summary>
        /// Write-only; steps elsewhere can mark the page's boards as needing a reload.
        /// </summary>
        private bool _boardsLoaded { set => Session.Page._boardsLoaded = value; }

        private void CheckSession() => Session.Page.CheckSession();
        private List<BoardPick> PickCandidates() => Session.BuildPicks();
        private void RenderPicks() => RebuildList();
        private void RenderSelected() => UpdateSelectedCount();
        private bool MatchesBoardSearch(StyleLibraryItem item) => MatchesSearch(item);
        private static string NormalizeCategory(string? category) => CategoryFilterTag(category);
        private Task RenderPreviewAsync() => PreviewStyleBoardAsync();
        /// <summary>
        /// Not awaited; LoadThumbAsync catches its own failures and cancellations.
        /// </summary>
        private void LoadBoardHoverPreview(BoardPick pick, Image image, Border placeholder, int version) =>
            _ = LoadThumbAsync(pick, image, placeholder, version);

        // Long steps show the bar with what they do; the buttons are theirs to lock.
        private void ShowComposeProgress(string text)
        {
            progress.Visibility = Visibility.Visible;
            status.Text = text;
        }

        private void HideComposeProgress() => progress.Visibility = Visibility.Collapsed;
        /// <summary>
        /// SetBusy and ShowComposeProgress do the same thing; neither touches the buttons, which
        /// callers lock themselves.
        /// </summary>
        private void SetBusy(string text) => ShowComposeProgress(text);
        private void ClearBusy() => HideComposeProgress();

        // A thumbnail's source for LoadThumbAsync: the pick's own or its public style's picture.
        sealed class ThumbSource
        {
            public PickerState Owner = null!;
            public BoardPick pick = null!;
            public StyleLibraryItem item = null!;

            /// <summary>
            /// true asks for a thumbnail path. LoadThumbAsync retries once with false when that
            /// call throws.
            /// </summary>
            internal Task<string> ResolvePathAsync(bool thumbnail) => Owner.LoadBoardAccessoryPreviewPathAsync(pick, item, thumbnail);
        }
    }
}
