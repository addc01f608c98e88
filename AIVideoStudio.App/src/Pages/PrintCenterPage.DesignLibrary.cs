/*
 * Opens the print design library as a modal dialog over the page and applies its outcome once it
 * closes. A design picked there replaces the current face's artwork, and either a pick or a
 * library change triggers a reload of the page data. The dialog's layout, paging buttons and close
 * rules are built in code, and a flag stops a second copy opening while one is shown. Cleanup
 * answers from the service also strip trashed designs from the current draft.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

// The print design library and its recycle bin (印花素材 / 回收站): the dialog whose state and
// handlers are the closure class DesignLibraryDialog (.BlankImportHandlers.cs, .xaml.Actions.cs).
public sealed partial class PrintCenterPage
{
    static Button BorderlessButton(string text) => new() { Content = text, MinHeight = 32, Padding = new(10, 4, 10, 4), Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new(0) };

    async Task ShowDesignLibrary()
    {
        if (_designLibraryOpen) return;
        SaveFace();
        var library = new DesignLibraryDialog { owner = this };
        library.Build();
        _designLibraryOpen = true;
        // The finally block clears the open flag even if ShowAsync throws, so the library can be
        // opened again.
        try { await library.dialog.ShowAsync(); } finally { _designLibraryOpen = false; }
        Check();
        // A design picked in the library becomes the current face's artwork; the placement is reset
        // only when it is another design.
        var use = library.use;
        if (UsableDesign(use))
        {
            var changed = S(_design, "id") != S(use, "id");
            RememberEdit();
            // A different id resets the placement to width 24, offset 8 and center 0; picking the
            // same design again keeps the current placement.
            if (changed) { _width = 24; _offset = 8; _center = 0; }
            _design = use; ChangedDevelopment(); SaveFace(); _screen = "develop";
        }
        // A reload is needed whenever designs were trashed or restored, or a design was picked, so
        // the page reflects the library's new state.
        if (library.mutated || UsableDesign(use)) await Reload();
        Render();
    }

    sealed partial class DesignLibraryDialog
    {
        const int PageSize = 40, MaxBatchSize = 100;
        int _total;

        internal void Build()
        {
            availableTab = new Button { Content = "可用印花" }; trashTab = new Button { Content = "回收站" };
            availableTab.Click += ModeMine_Click; trashTab.Click += ModeTrash_Click;
            search = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch }; find = new Button { Content = "搜索", MinWidth = 76 };
            progress = new ProgressRing { Width = 18, Height = 18 };
            count = Label("", 12); all = new Button { Content = "选择本页" }; clear = new Button { Content = "清空选择" }; bulk = new Button { Content = "移入回收站", MinWidth = 112 };
            all.Click += SelectPage_Click; clear.Click += ClearSelection_Click; bulk.Click += RecycleSelected_Click;
            previous = new Button { Content = "上一页" }; next = new Button { Content = "下一页" }; page = Quiet("第 1 页", 12); page.HorizontalAlignment = HorizontalAlignment.Center;
            // Previous steps back one page and clamps at zero, so offset 40 becomes 0 and a click
            // at offset 0 does nothing.
            previous.Click += async (_, _) => { if (loading || offset == 0) return; offset = Math.Max(0, offset - PageSize); await LoadAsync(); };
            next.Click += async (_, _) => { if (loading) return; offset += PageSize; await LoadAsync(); };
            // A new search always starts again from the first page.
            find.Click += async (_, _) => { offset = 0; await LoadAsync(); };
            search.KeyDown += async (_, args) => { if (args.Key == Windows.System.VirtualKey.Enter) { offset = 0; await LoadAsync(); } };
            var close = new Button { Content = "关闭", MinWidth = 88 }; close.Click += CloseClicked;
            hint = Quiet("", 12); rows = new StackPanel { Spacing = 8 }; scroll = Scroll(rows);
            status = new InfoBar { IsOpen = false, IsClosable = true };
            content = new Grid { RowSpacing = 10 };
            // Six rows: only row 2, the scrolling list, takes the leftover height, and every other
            // row sizes to its content.
            for (var i = 0; i < 6; i++) content.RowDefinitions.Add(new RowDefinition { Height = i == 2 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            var parts = new FrameworkElement[] { Row((availableTab, -1), (trashTab, -1), (search, 1), (progress, -1), (find, -1)), SurfaceCard(Row((count, 1), (all, -1), (clear, -1), (bulk, -1)), 8),
                scroll, Row((previous, -1), (page, 1), (next, -1)), Row((hint, 1), (close, -1)), status };
            for (var i = 0; i < parts.Length; i++) { content.Children.Add(parts[i]); Grid.SetRow(parts[i], i); }
            // The size follows the window with clamps: a 1200-wide root gives 1100, which is
            // capped to 980. Without a XamlRoot, 1200×800 is assumed, giving 980×640.
            content.Width = Math.Max(480, Math.Min(980, (owner.XamlRoot?.Size.Width ?? 1200) - 100));
            content.Height = Math.Max(320, Math.Min(640, (owner.XamlRoot?.Size.Height ?? 800) - 150));
            // Both overlays sit after the content in the root grid, so they draw on top of it
            // while visible and stay collapsed until needed.
            confirmLayer = new Grid { Background = new SolidColorBrush(Windows.UI.Color.FromArgb(178, 8, 8, 10)), Visibility = Visibility.Collapsed };
            previewLayer = new Grid { Background = new SolidColorBrush(Windows.UI.Color.FromArgb(190, 8, 8, 10)), Visibility = Visibility.Collapsed };
            root = new Grid { Width = content.Width, Height = content.Height, Children = { content, confirmLayer, previewLayer } };
            dialog = new ContentDialog { Title = "印花素材管理", Content = root, XamlRoot = owner.XamlRoot, RequestedTheme = ElementTheme.Dark };
            // The dialog's maximum width is raised to fit the computed content width plus 48 for
            // its own padding.
            dialog.Resources["ContentDialogMaxWidth"] = content.Width + 48;
            var escape = new KeyboardAccelerator { Key = Windows.System.VirtualKey.Escape }; escape.Invoked += EscapeInvoked; root.KeyboardAccelerators.Add(escape);
            // Only the close button and Escape end the dialog, and never while a load runs.
            dialog.Closing += (_, args) => { if (!allowClose || loading) args.Cancel = true; else closed = true; };
            // The first page loads only after the dialog has opened.
            dialog.Opened += async (_, _) => await LoadAsync();
            RefreshControls();
        }

        internal void UpdateSelectionVisuals() { SyncChecks(); RefreshControls(); }

        Task UpdatePageControlsAsync()
        {
            // With offset 80 the label reads page 3; a total of 81 gives (81 + 39) / 40 = 3 pages,
            // and a total of 0 still shows 1 page.
            page.Text = $"第 {offset / PageSize + 1} 页 · 共 {Math.Max(1, (_total + PageSize - 1) / PageSize)} 页";
            RefreshControls();
            return Task.CompletedTask;
        }

        // The trash/restore answer lists the changed designs; trashed ones leave the current draft.
        void ApplyCleanupToDrafts(JsonElement changed)
        {
            mutated = true;
            // Only the ids of items whose status is trashed are passed on; restored items are
            // ignored here.
            owner.ForgetTrashedDesigns(A(changed, "items").Where(design => S(design, "status") == "trashed").Select(design => S(design, "id")));
        }

        Task UseDesignInProjectionAsync(JsonElement design)
        {
            // use and allowClose are set before Hide so the Closing handler lets the dialog close,
            // and ShowDesignLibrary reads use afterwards.
            use = design; allowClose = true; dialog.Hide();
            return Task.CompletedTask;
        }
    }
}
