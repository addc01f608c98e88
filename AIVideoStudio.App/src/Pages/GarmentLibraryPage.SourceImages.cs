/*
 * Drives the source-image panel of the garment page and the busy state of style-gallery board
 * cards. Source records are filtered and shown as a two-column grid of buttons, paged by a "show
 * more" button. The selected id then drives the preview image, the preview, delete and cover
 * buttons, and the label. Thumbnails load one gate entry at a time, and each result is checked
 * against snapshots of the garment, scope, client, view request and selection, so a load that
 * finishes after the page has moved on is dropped. Board cards count overlapping runs so one
 * loading indicator stays up until the last run finishes.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Graphics;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    async void SourcePreviewClick(object sender, RoutedEventArgs e)
    {
        if (_selectedSource is { } id)
            await PreviewAsync(id);
    }

    async void SourceImageDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // The double-tap is marked handled before the selection check, so it stops here even when
        // no source is selected.
        e.Handled = true;
        if (_selectedSource is { } id)
            await PreviewAsync(id);
    }

    async void SourceDeleteClick(object sender, RoutedEventArgs e)
    {
        if (_selectedSource is { } id)
            await DeleteSourceImageAsync(id);
    }

    async void SourceCoverClick(object sender, RoutedEventArgs e)
    {
        // Setting a cover needs a selected source, a loaded garment and a client, and is refused
        // in demo or archived mode.
        if (_selectedSource is not { } source
            || _garment is not { } garment || _client is null || _demo || _archived)
            return;
        await RunAsync(async () =>
        {
            await _client.SetCoverAsync(garment, source, _lifetime.Token);
            // CheckIdentity runs right after the server call, before the cover flag is set and the
            // records are reloaded.
            CheckIdentity();
            _productCoverChanged = true;
            // Reloading records brings the new is_product_cover value into the grid and the cover
            // button.
            await LoadRecordsAsync();
            Message("商品封面已更新，返回商品库即可看到。", InfoBarSeverity.Informational);
        }, true);
    }

    void RenderSourceLibraryGrid()
    {
        SourceThumbnails.Children.Clear();
        // A missing combo item or tag becomes an empty string, which is passed to
        // MatchesSourceFilter as-is.
        var type = (SourceTypeFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var color = (SourceColorFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var covers = SourceColorCovers();
        var records = _sourceLibraryRecords.Where(r => MatchesSourceFilter(r, type, covers, color)).ToArray();
        // The label shows all matches and how many are rendered: 130 matches with a limit of 50
        // read as 130 total, 50 shown.
        SourceLibraryCount.Text = records.Length + " 张资料 · 已显示 " + Math.Min(records.Length, _sourceVisibleLimit) + " 张";
        // If the old selection no longer passes the filter, the current color's front image is
        // chosen when listed, else the first match, else null when nothing matches.
        if (!records.Any(r => Id(r) == _selectedSource))
            _selectedSource = records.Any(r => Id(r) == CurrentColorFrontId()) ? CurrentColorFrontId() : (records.FirstOrDefault() is { ValueKind: JsonValueKind.Object } first ? Id(first) : null);
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var visible = records.Take(_sourceVisibleLimit).ToArray();
        for (var index = 0; index < visible.Length; index++)
        {
            // Each even index opens a new auto-height row, so 5 visible records give 3 rows.
            if (index % 2 == 0) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var record = visible[index];
            var item = new StackPanel { Spacing = 5 };
            item.Children.Add(SourceThumbnail(record, 0, 92));
            item.Children.Add(new TextBlock { Text = GarmentMaterialPresentation.Label(SourceDisplayType(record)), FontSize = 11, TextWrapping = TextWrapping.Wrap });
            var colors = SourceColors(Id(record));
            if (colors.Length > 0)
                item.Children.Add(new TextBlock { Text = String.Join(" / ", colors), FontSize = 11, TextWrapping = TextWrapping.Wrap });
            var button = new Button
            {
                Content = item,
                Padding = new Thickness(4),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Style = (Style)Resources[Id(record) == _selectedSource ? "StyleSourceButtonSelected" : "StyleSourceButton"]
            };
            ToolTipService.SetToolTip(button, SourceDescription(record));
            AutomationProperties.SetName(button, SourceDescription(record));
            button.Tag = Id(record);
            button.Click += SourceButtonClickHandler(record, grid, records);
            // Registered with handledEventsToo set to true, so the handler still runs if the
            // Button has already marked the double-tap handled. It previews this button's record,
            // not the current selection.
            button.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler(async (_, e) =>
            {
                e.Handled = true;
                await PreviewAsync(Id(record));
            }), true);
            // Index 5 lands in column 1 of row 2.
            Grid.SetColumn(button, index % 2);
            Grid.SetRow(button, index / 2);
            grid.Children.Add(button);
        }
        SourceThumbnails.Children.Add(grid);
        // The extra button appears only when matches exceed the limit. Each click raises the limit
        // by 50 and rebuilds the whole grid.
        if (records.Length > visible.Length)
        {
            var more = new Button { Content = "显示更多图片", Style = (Style)Resources["GarmentSecondaryButton"], HorizontalAlignment = HorizontalAlignment.Stretch };
            more.Click += (_, _) => { _sourceVisibleLimit += 50; RenderSourceLibraryGrid(); };
            SourceThumbnails.Children.Add(more);
        }
        // The same filtered records are passed, so the label and buttons follow the selection
        // chosen above.
        RefreshSourceSelectionPreview(records);
    }

    void RefreshSourceSelectionPreview(IEnumerable<JsonElement> records)
    {
        // The image is cleared first, so the old picture does not stay while the new one loads or
        // when nothing matches.
        SourceImage.Source = null;
        SourcePreviewButton.IsEnabled = _selectedSource is not null;
        SourceDeleteButton.IsEnabled = _selectedSource is not null && !_archived;
        var selected = records.FirstOrDefault(r => Id(r) == _selectedSource);
        // FirstOrDefault on JsonElement returns a default value whose ValueKind is Undefined, so
        // the Object checks mean that a selected record was found.
        var isCover = selected.ValueKind == JsonValueKind.Object && Text(selected, "is_product_cover") is "True" or "true";
        SourceCoverButton.Content = isCover ? "当前商品封面" : "设为商品封面";
        // Only a PRODUCT_FRONT image that is not already the cover can become the cover, and not
        // in demo or archived mode.
        SourceCoverButton.IsEnabled = !_demo && !_archived && !isCover
            && selected.ValueKind == JsonValueKind.Object && SourceDisplayType(selected) == "PRODUCT_FRONT";
        SourceSelectionLabel.Text = selected.ValueKind == JsonValueKind.Object ? SourceDescription(selected) : "没有符合筛选的图片";
        // The load is not awaited. The checks inside LoadSourceThumbnailAsync discard it if the
        // selection changes first.
        if (selected.ValueKind == JsonValueKind.Object) _ = LoadSourceThumbnailAsync(SourceImage, selected);
    }


    /// <summary>
    /// The short overload loads lazily.
    /// </summary>
    Image SourceThumbnail(JsonElement record, int width = 120, int height = 100)
        => SourceThumbnail(record, width, height, true);

    Image SourceThumbnail(JsonElement record, int width, int height, bool lazy, bool dialogContext = false)
    {
        // A width of 0 or less leaves Width as NaN (automatic), with MaxWidth capped at 120.
        var image = new Image
        {
            Width = width > 0 ? width : Double.NaN,
            MaxWidth = width > 0 ? width : 120,
            Height = height,
            Stretch = Stretch.Uniform
        };
        // Garment, scope and client are captured when the image is built, so a load that runs
        // later is compared against the page as it was at that moment.
        var garment = _garment;
        var scope = _scope;
        var client = _client;
        if (lazy)
        {
            AttachViewportImage(image, () => LoadSourceThumbnailAsync(image, record, garment, scope, client, dialogContext));
        }
        else
        {
            image.Loaded += async (_, _) =>
            {
                await LoadSourceThumbnailAsync(image, record, garment, scope, client, dialogContext);
                // Inside a dialog there is one retry after 250 ms when the first try left no
                // source and the image is still loaded.
                if (dialogContext && image.IsLoaded && image.Source is null)
                {
                    await Task.Delay(250);
                    if (image.IsLoaded)
                        await LoadSourceThumbnailAsync(image, record, garment, scope, client, dialogContext);
                }
            };
            // Page images drop their bitmap when unloaded. Dialog images keep theirs.
            if (!dialogContext)
                image.Unloaded += (_, _) => image.Source = null;
        }
        return image;
    }

    Task LoadSourceThumbnailAsync(Image image, JsonElement record)
        => LoadSourceThumbnailAsync(image, record, _garment, _scope, _client, false);

    async Task LoadSourceThumbnailAsync(Image image, JsonElement record,
        string? garment, string scope, CloudGarmentClient? client, bool dialogContext)
    {
        // The view request, read token and, for the main preview, the selection are captured
        // before any await. Current() compares later state against these values.
        var request = _productViews.Current;
        var ct = ProductReadToken;
        var selection = image == SourceImage ? _selectedSource : null;
        // An image counts as current only while it is attached (or in a dialog), the token and
        // request lifetime are not cancelled, and the request, client, garment and scope are
        // unchanged. For the main preview the selection must also be unchanged.
        bool Current() => (dialogContext || image.XamlRoot is not null) && !ct.IsCancellationRequested
            && ReferenceEquals(_productViews.Current, request) && !request.Lifetime.IsCancellationRequested
            && ReferenceEquals(_client, client) && _garment == garment && _scope == scope
            && (image != SourceImage || _selectedSource == selection)
            // A page image also needs its record still listed, and the catalog preview the record it now shows.
            && (dialogContext || _demo || _records.Any(r => Id(r) == Id(record)))
            && (image != CatalogPrimaryImage || Id(record) == _catalogPrimaryThumbnailSource);
        // The check runs before waiting on the gate and again after entering it, because state can
        // change during the wait.
        if (!Current()) return;
        try
        {
            // The gate is entered with the read token and released in finally, whether the body
            // returns early or throws.
            await _galleryImageGate.WaitAsync(ct);
            try
            {
                if (!Current()) return;
                // Demo mode serves images from the in-memory map by id and never reaches the
                // client.
                if (_demo && _images.TryGetValue(Id(record), out var cached))
                { image.Source = cached; return; }
                if (client is not null)
                {
                    var file = await CachedThumbnailFileAsync(client, scope, garment, record, ct);
                    CheckIdentity();
                    // The cached file is decoded at 400 pixels wide. It is assigned only if the
                    // image is still current after the download.
                    if (Current()) image.Source = new BitmapImage(new Uri(file)) { DecodePixelWidth = 400 };
                }
            }
            finally { _galleryImageGate.Release(); }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            // A failure is shown as a tooltip and logged only if the image is still current.
            // Cancellations are ignored silently.
            if (Current())
            {
                ToolTipService.SetToolTip(image, "图片读取失败，刷新后重试");
                Services.Logger.Write("资料缩略图读取失败：" + error.Message);
            }
        }
    }

    void StartClientBoardCard(StyleGalleryCard? card)
    {
        if (card is null || _lifetime.IsCancellationRequested) return;
        // Each start adds one to the card's run count, so two overlapping runs give 2 and the card
        // stays busy until both finish.
        _clientBoardCardRuns[card] = _clientBoardCardRuns.GetValueOrDefault(card) + 1;
        UpdateClientBoardCard(card, 0, 0);
    }

    void UpdateClientBoardCard(StyleGalleryCard? card, int done, int total)
    {
        // Progress for a card with no run entry is ignored, so a late update after the last finish
        // cannot bring the spinner back.
        if (card is null || _lifetime.IsCancellationRequested || !_clientBoardCardRuns.ContainsKey(card)) return;
        // The spinner panel is built once per card, and its text block is kept for later progress
        // updates.
        if (!_clientBoardCardStatus.TryGetValue(card, out var status))
        {
            var loading = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            loading.Children.Add(new ProgressRing { IsActive = true, Width = 24, Height = 24 });
            status = new TextBlock { FontSize = 11, TextAlignment = TextAlignment.Center };
            loading.Children.Add(status);
            card.Add.Content = loading;
            _clientBoardCardStatus[card] = status;
        }
        // With done 3 and total 8 the status reads 3/8. A total of 0 shows no counts.
        status.Text = total > 0 ? $"生成中 {done}/{total}" : "生成中";
        card.Add.IsEnabled = false;
    }

    void FinishClientBoardCard(StyleGalleryCard? card)
    {
        if (card is null || _lifetime.IsCancellationRequested) return;
        // A missing entry yields -1 here. Only at 0 or below is the entry removed and the card's
        // original add-button body restored.
        var runs = _clientBoardCardRuns.GetValueOrDefault(card) - 1;
        if (runs > 0) { _clientBoardCardRuns[card] = runs; return; }
        _clientBoardCardRuns.Remove(card);
        _clientBoardCardStatus.Remove(card);
        card.Add.Content = card.AddBody;
    }

    bool IsClientBoardCardRunning(StyleGalleryCard card)
        => _clientBoardCardRuns.ContainsKey(card);

    /// <summary>
    /// The active card is the first one whose Selected id is still among its items.
    /// </summary>
    StyleGalleryCard? ActiveStyleGalleryCard() => _styleGallery.Values.FirstOrDefault(card =>
        card.Selected is { } id && card.Items.Any(item => item.Id == id));

    void RememberNextGallerySelection(string id)
    {
        foreach (var card in _styleGallery.Values)
        {
            var index = card.Items.FindIndex(item => item.Id == id);
            if (index < 0) continue;
            // The next item is preferred, then the previous one. When the deleted item is the only
            // one, the remembered selection becomes null.
            var next = card.Items.ElementAtOrDefault(index + 1) ?? card.Items.ElementAtOrDefault(index - 1);
            _preferredGallerySelection = next?.Id;
            break;
        }
    }

    void FocusSelectedGalleryThumbnail()
    {
        var card = ActiveStyleGalleryCard();
        // Thumbnails maps an id to a tuple whose first element is the control that receives focus.
        if (card?.Selected is { } id && card.Thumbnails.TryGetValue(id, out var value))
            value.Item1.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// The button accelerator is scoped to the workflow page.  An event is
    /// handled immediately after page, dialog, and editing-field gates; a busy,
    /// cleanup, or missing-source state leaves Delete available to the control.
    /// </summary>
    async Task DeleteSelectedGalleryBoardAsync(KeyboardAcceleratorInvokedEventArgs args)
    {
        if (args.Handled || XamlRoot is null || Visibility != Visibility.Visible || _busy || _demo || _archived) return;
        if (FocusManager.GetFocusedElement(XamlRoot) is TextBox or PasswordBox or RichEditBox or AutoSuggestBox)
            return;
        if (FocusManager.GetFocusedElement(XamlRoot) is DependencyObject focused && !IsInsidePage(focused)) return;
        // The card recorded as active is used only while it is still in the gallery. Otherwise one
        // is searched for.
        var card = _activeStyleGalleryCard;
        if (card is null || !_styleGallery.Values.Contains(card)) card = ActiveStyleGalleryCard();
        if (card?.Selected is not { } id) return;
        // Only a completed board can be deleted. Handled is set before the await, so the key is
        // claimed before the trash call starts.
        if (card.Items.FirstOrDefault(item => item.Id == id) is not { Completed: true }) return;
        args.Handled = true;
        await ChangeBoardTrashAsync(id, "delete");
    }

    bool IsInsidePage(DependencyObject? node)
    {
        // Walks visual parents up to the root and returns true as soon as this page is reached.
        for (var current = node; current is not null; current = VisualTreeHelper.GetParent(current))
            if (ReferenceEquals(current, this)) return true;
        return false;
    }

    void ClearStyleGallery()
    {
        // Each card's main content is detached before both collections are emptied.
        foreach (var card in _styleGallery.Values)
            card.Main.Content = null;
        _styleGallery.Clear();
        _styleGalleryOrder.Clear();
    }
}
