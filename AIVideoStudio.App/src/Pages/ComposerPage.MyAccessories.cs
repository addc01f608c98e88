/*
 * Opens a dialog over the user's saved accessories and the public library, downloads the photos of
 * the checked items, and hands the local paths to one receiver. The session holds the request
 * context and the dialog; the state holds the controls and loaded lists, and its handlers drive
 * filtering, paging and the status text. One cancellation source spans the whole pick and is
 * cancelled on every exit.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// 「我的搭配品」: the picker session (AccessorySession, .Cloud.cs) and its list state
// (AccessoryCloudState, .DetailProduction.cs) in one dialog.
public sealed partial class ComposerPage
{
    /// <summary>
    /// Picks saved (or public) accessories of the style library; their images go to the long-video
    /// workspace while it asks for images, to a style shoot's own pieces, otherwise into the outfit images.
    /// </summary>
    private async Task PickMyAccessoriesAsync()
    {
        // Without a logged-in client, nothing opens and only the status bar explains why.
        if (CreateStyleShootClient() is not { } client)
        {
            App.ViewModel.StatusBar = "请先登录账号，再选择我的搭配品。";
            return;
        }
        // Cancelled in the finally block, which stops loads or downloads still using its token
        // once the dialog is done.
        using var lifetime = new CancellationTokenSource();
        var session = new AccessorySession
        {
            lifetime = lifetime, page = this, token = Services.Settings.CloudAccountToken, taskKind = ViewModel.TaskKind,
            presentation = ViewModel.VideoPresentationIndex, photoMode = ViewModel.PhotoCaptureModeIndex,
            url = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? "https://studio.example:18444/cloud",
        };
        var state = new AccessoryCloudState
        {
            gate = new SemaphoreSlim(4), publicLookup = [], client = client, picker = new([]), all = [], publicAll = [], session = session,
            status = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "正在加载我的搭配品…" },
            search = new TextBox { PlaceholderText = "搜索名称", MinWidth = 180 },
            category = new ComboBox { MinWidth = 140, IsEnabled = false },
            source = new ComboBox { MinWidth = 140 },
            gallery = new GridView { SelectionMode = ListViewSelectionMode.Multiple, MaxHeight = 420 },
            previous = new Button { Content = "上一页" },
            next = new Button { Content = "下一页" },
            pageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center },
        };
        // Index 0 is the user's own list; only the public entry carries a tag.
        state.source.Items.Add(new ComboBoxItem { Content = "我的搭配品" });
        state.source.Items.Add(new ComboBoxItem { Content = "公共搭配库", Tag = "public" });
        state.source.SelectedIndex = 0;
        var cancel = new Button { Content = "取消", HorizontalAlignment = HorizontalAlignment.Right };
        var filters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { state.source, state.category, state.search } };
        var paging = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { state.previous, state.pageLabel, state.next } };
        var dialog = new ContentDialog
        {
            Title = "我的搭配品", XamlRoot = XamlRoot, RequestedTheme = ElementTheme.Dark,
            Content = new StackPanel { Spacing = 10, Children = { filters, state.gallery, paging, state.status, cancel } },
            PrimaryButtonText = "添加所选", IsPrimaryButtonEnabled = false, DefaultButton = ContentDialogButton.Primary,
        };
        // Set after construction because the dialog is built from the state's controls.
        session.dialog = dialog;
        state.search.TextChanged += state.OnSearchChanged;
        state.category.SelectionChanged += state.OnCategoryChanged;
        state.source.SelectionChanged += state.OnSourceChanged;
        state.previous.Click += state.OnPreviousClick;
        state.next.Click += state.OnNextClick;
        state.gallery.SelectionChanged += state.OnGallerySelectionChanged;
        // The confirm button follows the selection; the picker's own handler only records it.
        state.gallery.SelectionChanged += (_, _) => { if (!state.filtering) state.UpdateStatus(); };
        cancel.Click += session.OnCancelClick;
        // Loading starts only once the dialog is shown, and errors are reported inside the dialog.
        dialog.Opened += async (_, _) => await state.LoadSavedReportingErrorsAsync();
        try
        {
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            var paths = new List<string>();
            // Items in both lists are counted once by ItemId, so each photo is downloaded only
            // once.
            var picked = state.all.Concat(state.publicAll).Where(state.IsPicked).DistinctBy(item => item.ItemId).ToList();
            // A public entry is fetched by its reference key, anything else as the user's own
            // item. The sequential awaits keep paths in the same order as picked, which the index
            // match below relies on.
            foreach (var item in picked)
                paths.Add(state.publicLookup.TryGetValue(item.ItemId, out var shared)
                    ? await client.PublicAccessoryPhotoAsync(shared.ReferenceKey, shared.Source, false, lifetime.Token)
                    : await client.AccessoryPhotoAsync(item, false, lifetime.Token));
            // Checked after the downloads, before any result is handed on.
            session.EnsureCurrent();
            // While the long-video workspace is waiting for images, it gets the paths and nothing
            // else changes.
            if (_longVideoImageSink is { } sink)
            {
                sink(paths);
                return;
            }
            // A style shoot wears the picks as the user's own pieces beside the style, not as outfit images.
            if (ViewModel.IsImageMode && ViewModel.HasPhotoStyleReference)
            {
                ViewModel.SelectedAccessoryPaths = paths;
                ViewModel.SelectedAccessories = picked.Select((item, index) => new SelectedAccessoryImage
                {
                    ItemId = item.ItemId, Name = item.Name, NameEnglish = item.NameEnglish, Category = item.Category, Path = paths[index],
                }).ToArray();
                App.ViewModel.StatusBar = $"已选 {paths.Count} 件搭配品，按风格拍摄时一起穿上。";
                return;
            }
            // Accepted may be lower than the number picked; the description adds why any were left
            // out.
            var appended = ViewModel.AppendImagePathsDetailed(paths);
            App.ViewModel.StatusBar = ViewModel.DescribeImagePick($"已添加 {appended.Accepted} 件搭配品。{ViewModel.ImageCountText}");
        }
        catch (OperationCanceledException ex) { App.ViewModel.StatusBar = ex.Message; }
        catch (Exception ex) { App.ViewModel.StatusBar = "搭配品没有添加：" + ex.Message; }
        finally { lifetime.Cancel(); }
    }
}
