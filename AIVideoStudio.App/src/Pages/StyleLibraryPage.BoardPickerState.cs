using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Windows.Storage.Pickers;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>搭配板中的一行：我的搭配品，或公共搭配品库里某个套组的搭配品。</summary>
    sealed record BoardPick(StyleLibraryItem Item, PublicStyle? SourceStyle)
    {
        public bool IsPublic => SourceStyle != null;
        /// <summary>
        /// Public keys carry the style id because the same companion id may appear under more than
        /// one public style; "mine:" keeps own items apart from public ones with an equal id.
        /// </summary>
        public string Key => (IsPublic ? $"public:{SourceStyle!.Id}" : "mine:") + Item.Id;
        public string SourceLabel => IsPublic ? SourceStyle!.DisplayName : "我的搭配品";
    }

    static string BoardCategoryLabel(string? category)
    {
        var raw = category?.Trim();
        if (string.IsNullOrEmpty(raw)) return "未分类";
        raw = raw.Replace('\\', '/');
        if (raw.Contains('/'))
        {
            var parts = raw.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // For a path such as "a/b/c" the second segment is the label ("b"); a single segment
            // after empty parts are dropped is used as is.
            var major = parts.Length >= 2 ? parts[1] : parts.LastOrDefault();
            return string.IsNullOrWhiteSpace(major) ? raw : major.Trim();
        }
        return StyleLibraryItem.CategoryLabel(raw);
    }

    static string CategoryFilterTag(string? category)
    {
        var raw = category?.Trim();
        if (string.IsNullOrEmpty(raw)) return "";
        raw = raw.Replace('\\', '/');
        // Path-shaped categories and "mine" are grouped by their display label so the filter
        // matches what the row shows; any other value compares raw.
        if (raw.Contains('/') || string.Equals(raw, "mine", StringComparison.OrdinalIgnoreCase))
            return BoardCategoryLabel(raw);
        return raw;
    }

    /// <summary>公共搭配品库里的单件也是一种搭配品——把它摊平成和我的搭配品同构的一行。</summary>
    static StyleLibraryItem AsItem(PublicStyleCompanion c, PublicStyle s) => new()
    {
        Id = c.Id,
        Name = c.DisplayName,
        NameEnglish = c.DisplayNameEnglish,
        ImagePath = c.ImageUrl,
        Category = c.Category,
        ClothingPrompt = c.GarmentLibraryPrompt ?? "",
        SourceStyleName = s.DisplayName,
    };

#if false // second copy of the cover render in LoadCoverAsync: the page builds the one in StyleLibraryPage.BatchRecordsRefresh.cs
    sealed partial class CoverLoad
    {
        internal async void Start()
        {
            try
            {
                try
                {
                    // Bail out before opening the file when the card was cancelled, its cover is
                    // no longer in the tree, or the page has started a newer session since this
                    // card was built; a stale load must not paint over a newer card.
                    if (Card.ct.IsCancellationRequested || !Card.cover.IsLoaded || Card.scope != Card.Page._session)
                        return;
                    Card.Page.CheckSession();
                    using var stream = File.OpenRead(path);
                    var bitmap = new BitmapImage { DecodePixelWidth = 400 };
                    await bitmap.SetSourceAsync(stream.AsRandomAccessStream());
                    Card.ct.ThrowIfCancellationRequested();
                    Card.Page.CheckSession();
                    // The decode awaits, so the card may have unloaded or the session may have
                    // moved on meanwhile; re-check both before touching the cover.
                    if (!Card.cover.IsLoaded || Card.scope != Card.Page._session)
                        return;
                    Card.cover.Source = bitmap;
                    Card.placeholder.Visibility = Visibility.Collapsed;
                }
                catch (OperationCanceledException) { }
                catch (Exception)
                {
                    Card.placeholder.Text = "图片暂未加载";
                }
            }
            finally
            {
                // Signalled in finally so whoever awaits the render always resumes, whether the
                // load succeeded, was cancelled, failed or returned early.
                rendered.TrySetResult();
            }
        }
    }
#endif

    sealed class BoardSession
    {
        public StyleLibraryPage Page;
        public CancellationTokenSource dialogCts;
        public CancellationToken ct;
        public CloudStyleLibraryClient client;

        internal List<BoardPick> BuildPicks()
        {
            var picks = new List<BoardPick>();
            foreach (var item in Page._items)
                picks.Add(new BoardPick(item, null));
            foreach (var style in Page._publicStyles)
                foreach (var companion in style.Companions ?? Array.Empty<PublicStyleCompanion>())
                    picks.Add(new BoardPick(AsItem(companion, style), style));
            return picks;
        }

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            // Closing the dialog cancels the session token, which stops queued thumbnail loads and
            // any pending public-list fetch.
            dialogCts.Cancel();
        }
    }

    sealed partial class PickerState
    {
        public string previewPath;
        public TextBox name;
        public TextBlock selectedCount;
        public HashSet<string> selectedIds;
        public TextBox search;
        public SemaphoreSlim thumbGate;
        public int listVersion;
        public TextBlock status;
        public bool rebuilding;
        public ListView list;
        public ComboBox source;
        public ComboBox categoryFilter;
        public List<BoardPick> allPicks;
        public int page;
        public TextBlock pagerText;
        public Button pagerPrev;
        public Button pagerNext;
        public ContentDialog dialog;
        public Image preview;
        public TextBlock previewHint;
        public ProgressBar progress;
        public Button extract;
        public Button previewButton;
        public Button upload;
        public ComboBox uploadCategory;
        public CheckBox extractConfirm;
        public BoardSession Session;

        internal void UpdateSelectedCount()
        {
            selectedCount.Text = selectedIds.Count == 0 ? "已选 0 件" : $"已选 {selectedIds.Count} 件";
        }

        internal bool MatchesSearch(StyleLibraryItem item)
        {
            var q = search.Text.Trim();
            if (q.Length == 0) return true;
            return item.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                || (item.NameEnglish ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)
                || (item.SourceStyleName ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)
                || BoardCategoryLabel(item.Category).Contains(q, StringComparison.OrdinalIgnoreCase);
        }

        internal async Task LoadThumbAsync(BoardPick pick, Image image, Border placeholder, int version)
        {
            var thumb = new ThumbSource { Owner = this, pick = pick, item = pick.Item };
            try
            {
                // The gate bounds how many thumbnails decode at once; waiting on the session token
                // lets a closed dialog drop queued loads.
                await thumbGate.WaitAsync(Session.ct);
                try
                {
                    // A rebuild bumps listVersion, so loads queued for rows that are gone stop
                    // here; a non-null Source means another load already filled this image.
                    if (version != listVersion || image.Source != null) return;
                    string path;
                    try
                    {
                        path = await thumb.ResolvePathAsync(true);
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                        // When resolving with true fails, one retry is made with false; a
                        // cancellation is not retried.
                        path = await thumb.ResolvePathAsync(false);
                    }
                    var bitmap = await LocalBitmap.LoadAsync(path, 120, Session.ct);
                    // Checked again after the decode, since a rebuild can happen while the bitmap
                    // loads.
                    if (version != listVersion) return;
                    image.Source = bitmap;
                    placeholder.Visibility = Visibility.Collapsed;
                }
                finally
                {
                    thumbGate.Release();
                }
            }
            catch (OperationCanceledException) { }
            catch { }
        }

        internal void RebuildList()
        {
            const int PageSize = 30;
            // Set while items are removed and re-selected so OnListSelectionChanged ignores those
            // events and selectedIds survives paging and filtering.
            rebuilding = true;
            listVersion++;
            list.Items.Clear();
            var sourceTag = (source.SelectedItem as ComboBoxItem)?.Tag as string ?? "mine";
            var categoryTag = (categoryFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
            var matches = allPicks
                .Where(pick => MatchesBoardFilter(pick, sourceTag, categoryTag))
                .OrderBy(pick => pick.Item.Name)
                .ToList();
            // Ceiling division with a floor of one page: 61 matches give 3 pages, 0 matches still
            // give page 1 of 1.
            var pageCount = Math.Max(1, (matches.Count + PageSize - 1) / PageSize);
            // Clamping also absorbs OnPagerNext, which increments without an upper check.
            page = Math.Clamp(page, 1, pageCount);
            var visible = matches.Skip((page - 1) * PageSize).Take(PageSize).ToList();
            Services.Logger.Write($"搭配板搭配品列表：{sourceTag} / 类别={categoryTag} / 搜索={search.Text.Trim()} / 第 {page}/{pageCount} 页 / 共 {matches.Count} 件");
            pagerText.Text = $"第 {page}/{pageCount} 页 · 共 {matches.Count} 件";
            pagerPrev.IsEnabled = page > 1;
            pagerNext.IsEnabled = page < pageCount;
            foreach (var pick in visible)
            {
                var item = pick.Item;
                var image = new Image
                {
                    Width = 64, Height = 80, Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                };
                var placeholder = new Border
                {
                    Width = 64, Height = 80, CornerRadius = new CornerRadius(6),
                    Background = new SolidColorBrush(Color.FromArgb(255, 38, 38, 44)),
                    Child = new FontIcon
                    {
                        Glyph = "\uE91B", FontSize = 20, Opacity = 0.45,
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                    },
                };
                var thumb = new Grid { Width = 64, Height = 80, IsDoubleTapEnabled = true };
                thumb.Children.Add(placeholder);
                thumb.Children.Add(image);
                // The thumbnail marks the tap handled so the row handler below does not open the
                // same pick a second time.
                thumb.DoubleTapped += (_, args) => ShowBoardPickOnDoubleTapped(pick, args);
                var title = new TextBlock
                {
                    Text = item.Name, FontWeight = FontWeights.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis, MaxLines = 1,
                };
                var meta = new TextBlock
                {
                    Text = BoardCategoryLabel(item.Category)
                        + (pick.IsPublic ? " · " + pick.SourceLabel : "")
                        + (string.IsNullOrWhiteSpace(item.NameEnglish) ? "" : " · " + item.NameEnglish),
                    FontSize = 12, Opacity = 0.65, TextTrimming = TextTrimming.CharacterEllipsis, MaxLines = 1,
                };
                var text = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
                text.Children.Add(title);
                text.Children.Add(meta);
                var row = new Grid { ColumnSpacing = 12, Padding = new Thickness(4, 6, 4, 6), MinHeight = 92, IsDoubleTapEnabled = true };
                row.DoubleTapped += (_, args) => ShowBoardPickOnUnhandledDoubleTapped(pick, args);
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.Children.Add(thumb);
                Grid.SetColumn(text, 1);
                row.Children.Add(text);
                var entry = new ListViewItem { Content = row, Tag = pick, HorizontalContentAlignment = HorizontalAlignment.Stretch };
                list.Items.Add(entry);
                // Rows whose key was chosen on another page or under another filter come back
                // selected.
                if (selectedIds.Contains(pick.Key))
                    list.SelectedItems.Add(entry);
                // Thumbnails load only when a row is realised, and only once per image; the
                // version captured here lets a stale load drop itself.
                HookBoardPreviewHoverPlay(pick, image, placeholder, listVersion);
            }
            rebuilding = false;
            UpdateSelectedCount();
            if (list.Items.Count > 0)
                list.ScrollIntoView(list.Items[0]);
            // The empty-source messages take precedence over the no-match message, so an empty
            // library is not reported as a search miss.
            if (sourceTag == "public" && Session.Page._publicStyles.Count == 0)
            {
                status.Text = "公共搭配库还没有可用的搭配品。";
                return;
            }
            if (sourceTag != "public" && Session.Page._items.Count == 0)
            {
                status.Text = "我的搭配品还是空的。先上传单品，或上传整套搭配图抽离。";
                return;
            }
            if (matches.Count == 0)
            {
                status.Text = "没有匹配的搭配品，换个关键词或类别试试。";
                return;
            }
            status.Text = $"共 {matches.Count} 件{(sourceTag == "public" ? "公共" : "")}搭配品；勾选后点「预览白底板」。";
        }

        internal List<BoardPick> SelectedPicks() =>
            allPicks.Where(pick => selectedIds.Contains(pick.Key)).ToList();

        internal void ResetPreview()
        {
            previewPath = "";
            dialog.IsPrimaryButtonEnabled = false;
            preview.Source = null;
            previewHint.Visibility = Visibility.Visible;
        }

        internal void ShowBusy(string text)
        {
            progress.Visibility = Visibility.Visible;
            status.Text = text;
        }

        internal void HideBusy()
        {
            progress.Visibility = Visibility.Collapsed;
        }

        internal async Task EnsurePublicStylesAsync()
        {
            // Fetches only when the public source (index 1) is chosen and nothing is cached yet;
            // an empty result is fetched again next time.
            if (source.SelectedIndex != 1 || Session.Page._publicStyles.Count > 0) return;
            ShowBusy("正在加载公共搭配品…");
            try
            {
                List<PublicStyle> styles;
                // Admins receive the management list, everyone else the public listing.
                if (CloudAdmin.IsSignedInAsAdmin(Services.Settings))
                    styles = (await Session.client.PublicManageAsync(Session.ct)).ToList();
                else
                    styles = (await Session.client.PublicListAsync(Session.ct)).ToList();
                Session.Page._publicStyles = styles;
                // allPicks is rebuilt so the newly fetched public companions become searchable.
                allPicks = Session.BuildPicks();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // On failure _publicStyles stays empty, so the list shows the empty-public message
                // after the rebuild.
                status.Text = "公共搭配品加载失败：" + ex.Message;
            }
            finally
            {
                HideBusy();
            }
        }

        internal void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made by RebuildList itself are not user choices and must not clear
            // selections from other pages.
            if (rebuilding) return;
            var shown = list.Items.OfType<ListViewItem>().Select(entry => entry.Tag).OfType<BoardPick>()
                .Select(pick => pick.Key).ToArray();
            var selected = list.SelectedItems.OfType<ListViewItem>().Select(entry => entry.Tag).OfType<BoardPick>()
                .Select(pick => pick.Key).ToHashSet(StringComparer.Ordinal);
            // Only keys of rows on the current page are added or removed; picks held on other
            // pages stay in selectedIds.
            foreach (var key in shown)
            {
                if (selected.Contains(key)) selectedIds.Add(key);
                else selectedIds.Remove(key);
            }
            UpdateSelectedCount();
            // Any change to the selection makes a rendered preview stale, so it is cleared and the
            // primary button is turned off.
            ResetPreview();
        }

        internal void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            page = 1;
            RebuildList();
        }

        internal void OnCategoryFilterChanged(object sender, SelectionChangedEventArgs e)
        {
            page = 1;
            RebuildList();
        }

        internal async void OnSourceChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                await EnsurePublicStylesAsync();
            }
            catch (OperationCanceledException) { return; }
            // Rebuilt even when no fetch happened, so the list reflects the current _items and
            // _publicStyles.
            allPicks = Session.BuildPicks();
            page = 1;
            RebuildList();
        }

        internal void OnPagerPrev(object sender, RoutedEventArgs e)
        {
            if (page > 1)
            {
                page--;
                RebuildList();
            }
        }

        internal void OnPagerNext(object sender, RoutedEventArgs e)
        {
            page++;
            RebuildList();
        }

        internal void OnExtractConfirmChecked(object sender, RoutedEventArgs e)
        {
            extract.IsEnabled = true;
        }

        internal void OnExtractConfirmUnchecked(object sender, RoutedEventArgs e)
        {
            extract.IsEnabled = false;
        }

        internal async void OnPreviewButtonClick(object sender, RoutedEventArgs e)
        {
            await RenderPreviewAsync();
        }

        internal void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            // Saving needs both a rendered preview and a non-blank name.
            dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(previewPath) && !string.IsNullOrWhiteSpace(name.Text);
        }
    }
}
