using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
#if false // second copies: pieces of the supplier import dialog's other version (.ImportStyleDetailEarlier.cs/.29.xaml.cs); ShowImportDialogAsync (.ImportDialog.cs) builds the dialog
    private sealed class StyleDetailEditor
    {
        private readonly StackPanel _fields;
        private readonly SupplierImportStyle _style;
        private readonly bool _editable;
        private readonly HashSet<string> _acceptedConflicts;
        private readonly Action _changed;
        private readonly Action _refreshStyles;
        private readonly Action _refreshImages;
        private readonly Action<SupplierImportStyle> _save;

        public StyleDetailEditor(
            StackPanel fields,
            SupplierImportStyle style,
            bool editable,
            HashSet<string> acceptedConflicts,
            Action changed,
            Action refreshStyles,
            Action refreshImages,
            Action<SupplierImportStyle> save)
        {
            _fields = fields;
            _style = style;
            _editable = editable;
            _acceptedConflicts = acceptedConflicts;
            _changed = changed;
            _refreshStyles = refreshStyles;
            _refreshImages = refreshImages;
            _save = save;
        }

        public void AcceptConflict(string key) => _acceptedConflicts.Add(key);

        public void RevokeConflict(string key) => _acceptedConflicts.Remove(key);

        public TextBox AddText(string label, string value, int max, Action<string> change)
        {
            var box = new TextBox
            {
                Header = label,
                Text = value,
                MaxLength = max,
                TextWrapping = TextWrapping.Wrap,
                IsEnabled = _editable
            };
            box.TextChanged += (_, _) =>
            {
                change(box.Text);
                _changed();
            };
            _fields.Children.Add(box);
            return box;
        }

        public ComboBox AddChoice(string label, string value, string[] choices, Action<string> change)
        {
            var box = new ComboBox
            {
                Header = label,
                ItemsSource = choices,
                SelectedItem = value,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                IsEnabled = _editable
            };
            box.SelectionChanged += (_, _) =>
            {
                // A cleared selection is stored as "待确认" rather than null.
                change(box.SelectedItem?.ToString() ?? "待确认");
                _changed();
            };
            _fields.Children.Add(box);
            return box;
        }

        public void AddScope()
        {
            var scope = new ComboBox
            {
                Header = "商品大类",
                ItemsSource = new[] { "上装", "下装", "套装" },
                SelectedIndex = _style.TargetScope switch
                {
                    "LOWER" => 1,
                    "FULL_BODY" => 2,
                    _ => 0
                },
                IsEnabled = _editable && SupplierImportStyleCanRegroup(_style),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            scope.SelectionChanged += (_, _) =>
            {
                // Any index other than 1 or 2, including -1 when nothing is selected, stores
                // "UPPER".
                _style.TargetScope = scope.SelectedIndex switch
                {
                    1 => "LOWER",
                    2 => "FULL_BODY",
                    _ => "UPPER"
                };
                _changed();
            };
            _fields.Children.Add(scope);
        }

        public void SetStyleNo(string value)
        {
            // Style number and name are trimmed and saved right away; the other setters only
            // change the style in memory.
            _style.StyleNo = value.Trim();
            _save(_style);
            _refreshStyles();
        }

        public void SetName(string value)
        {
            _style.Name = value.Trim();
            _save(_style);
        }

        public void SetCategory(string value) => _style.Category = value;

        public void SetComposition(string value) => _style.Composition = value;

        public void SetFit(string value) => _style.Fit = value;

        public void SetLength(string value) => _style.Length = value;

        public void SetFeatures(string value) => _style.Features = value;

        public void SetSummary(string value) => _style.Summary = value;

        public bool IsSizeChart(SupplierImportImage image) => image.Id == _style.SizeChartId;

        public bool IsOtherScopeStyle(SupplierImportStyle style) => style != _style && SupplierImportStyleCanRegroup(style);

        public void ClearImageSelection()
        {
            foreach (var image in _style.Images)
            {
                image.Selected = false;
            }
            _changed();
            _refreshImages();
        }
    }

    private static bool IsStyleItem(ListViewItem item, SupplierImportStyle style) => item.Tag == (object)style;

    private static void ShowImportProgress(
        SupplierImportProgress progress,
        bool closed,
        bool busy,
        bool stopRequested,
        CancellationToken lifetime,
        ProgressBar phaseProgress,
        TextBlock phaseText,
        Button stopTask)
    {
        if (closed)
        {
            return;
        }
        // Progress UI is skipped after the page closes, so late reports from the import task never
        // touch detached controls.
        phaseProgress.Visibility = Visibility.Visible;
        phaseText.Visibility = Visibility.Visible;
        stopTask.Visibility = Visibility.Visible;
        // Only analysis gets a moving bar, and only while images remain; once Current reaches
        // Total the bar shows a real fraction. Other phases always show a value.
        phaseProgress.IsIndeterminate = progress.Phase == SupplierImportProgressPhase.Analyzing
            && (progress.Total <= 0 || progress.Current < progress.Total);
        if (!phaseProgress.IsIndeterminate)
        {
            // Current 3 of Total 12 gives 0.25; the clamp keeps an overshooting Current from
            // pushing the bar past full, and Total of zero or less shows an empty bar instead of
            // dividing by zero.
            phaseProgress.Value = progress.Total <= 0
                ? 0d
                : Math.Clamp((double)progress.Current / progress.Total, 0d, 1d);
        }
        var text = progress.Total <= 0
            ? PhaseLabel(progress.Phase) + " · 正在准备"
            : $"{PhaseLabel(progress.Phase)} · {progress.StyleIndex}/{progress.StyleCount} 款 · {progress.Current}/{progress.Total} 张";
        if (progress.CurrentFile.Length > 0)
        {
            text = text + " · " + progress.CurrentFile;
        }
        phaseText.Text = text + "\n" + progress.Message;
        stopTask.Content = stopRequested ? "正在停止…" : "停止任务";
        // Stop stays disabled once a stop was requested or the page lifetime is cancelled, so a
        // second click cannot send another stop.
        stopTask.IsEnabled = busy && !stopRequested && !lifetime.IsCancellationRequested;
    }

    private static bool MatchesImageQuery(SupplierImportImage image, string query)
    {
        bool Matches(string value) =>
            !string.IsNullOrEmpty(value) && value.Contains(query, StringComparison.OrdinalIgnoreCase);

        return Matches(Path.GetFileName(image.Path)) || Matches(image.Description);
    }

    private static bool MatchesDestination(
        SupplierImportStyle style,
        string destination,
        Func<SupplierImportStyle, bool> matchesFilter,
        Func<SupplierImportImage, bool> matchesImage) =>
        matchesFilter(style)
        && (destination.Length == 0
            || (destination == "ERROR"
                ? !style.Analyzed && !style.Completed
                : destination == "IMPORT"
                    ? style.Analyzed && !style.Completed
                    : style.Images.Any(matchesImage)));

    private static void BindStyleSelection(
        ToggleButton box,
        SupplierImportStyle style,
        Func<bool> updatingChoices,
        Action changed,
        Action refreshStyles)
    {
        box.Checked += (_, _) =>
        {
            // While choices are being set from code, toggle events are ignored so refreshing the
            // list does not write Selected back or loop through refreshStyles.
            if (updatingChoices())
            {
                return;
            }
            style.Selected = true;
            changed();
            refreshStyles();
        };
        box.Unchecked += (_, _) =>
        {
            if (updatingChoices())
            {
                return;
            }
            style.Selected = false;
            changed();
            refreshStyles();
        };
    }
#endif

    private async Task RunGalleryActionAsync(string action, string id)
    {
        // The garment is captured before the dialogs await; if the user switches garments
        // meanwhile, the later identity checks stop the action from landing on the new one.
        var garment = _garment;
        if (garment == null || _demo)
        {
            return;
        }
        // A missing record leaves a default element whose ValueKind is Undefined, so the type
        // falls back to a look board.
        var record = _records.Concat(_trashedBoards).FirstOrDefault(x => Id(x) == id);
        var assetType = record.ValueKind == JsonValueKind.Object ? Text(Payload(record), "asset_type") : "LOOK_BOARD";
        var label = assetType == "VIDEO" ? "视频" : assetType == "MODEL_PHOTO" ? "模特图" : "搭配图";
        Services.Logger.Write($"搭配操作：action={action}, type={assetType}, id={id}, garment={garment}, recordFound={record.ValueKind == JsonValueKind.Object}");
        if (action == "delete")
        {
            var confirmed = await AppDialogs.ConfirmAsync(
                "删除当前" + label + "？",
                "这份" + label + "将移入回收站，可恢复。商品、原搭配和其他成片会保留。",
                "移入回收站",
                "取消",
                false,
                null,
                null);
            Services.Logger.Write($"搭配删除确认：id={id}, confirmed={confirmed}");
            if (!confirmed)
            {
                return;
            }
        }
        // Purge needs its own confirmation, passed the flag that delete's dialog does not get;
        // restore runs without asking.
        if (action == "purge"
            && !await AppDialogs.ConfirmAsync(
                "永久删除这份" + label + "？",
                "删除后无法恢复。商品、原搭配和其他成片会保留。",
                "永久删除",
                "取消",
                true,
                null,
                null))
        {
            return;
        }
        CheckIdentity();
        if (_garment != garment)
        {
            return;
        }
        // The next selection is chosen before the board disappears from the list, so focus can
        // move on after deletion.
        if (action == "delete" && assetType == "LOOK_BOARD")
        {
            RememberNextGallerySelection(id);
        }
        try
        {
            if (action == "restore")
            {
                await _client.RestoreBoardAsync(garment, id, _lifetime.Token);
            }
            else if (action == "purge")
            {
                await _client.PurgeBoardAsync(garment, id, _lifetime.Token);
            }
            else
            {
                await _client.DeleteSourceAsync(garment, id, _lifetime.Token);
            }
            Services.Logger.Write("搭配操作 API 完成：action=" + action + ", id=" + id);
        }
        catch (Exception exception)
        {
            Services.Logger.Write($"搭配操作 API 失败：action={action}, id={id}, {exception.GetType().Name}: {exception.Message}");
            // The failure is logged and rethrown, so no reload or message runs after a failed
            // call.
            throw;
        }
        CheckIdentity();
        // Clearing the signature forces the gallery to rebuild on the next load instead of
        // treating the list as unchanged.
        _gallerySignature = "";
        if (assetType == "MODEL_PHOTO")
        {
            // Model photos feed the product cover, so the cached cover images are dropped and
            // marked for refresh.
            _productCoverChanged = true;
            _productCoverImages.Clear();
        }
        // Records are reloaded only if the user is still on the same garment after the call
        // returned.
        if (_garment == garment)
        {
            await LoadRecordsAsync();
        }
        if (action == "delete")
        {
            FocusSelectedGalleryThumbnail();
        }
        Message(
            action == "restore" ? "已恢复" : action == "purge" ? "已永久删除" : "已移入回收站",
            InfoBarSeverity.Informational);
    }

#if false // second copies: AttachViewportImage and AttachViewportContent (.Constructor.cs) load images and cards when shown
    private static void LoadImageWhenVisible(Image image, Func<Task> load)
    {
        var view = default(Rect);
        var wanted = false;
        var attempted = false;
        var loading = false;

        async Task UpdateAsync()
        {
            // An image counts as wanted when its viewport is non-empty and within 120 px sideways
            // or 200 px vertically of its bounds, so loading begins a little before it scrolls
            // into view.
            wanted = image.IsLoaded
                && view.Width > 0d
                && view.Height > 0d
                && view.Right >= -120d
                && view.Bottom >= -200d
                && view.X <= image.ActualWidth + 120d
                && view.Y <= image.ActualHeight + 200d;
            if (!wanted)
            {
                // Leaving the range drops the source to free memory, and resetting attempted lets
                // the image load again when it comes back.
                image.Source = null;
                attempted = false;
                return;
            }
            // At most one load runs at a time, and a load that finished without a source is not
            // retried until the image leaves and re-enters the range.
            if (loading || attempted || image.Source != null)
            {
                return;
            }
            loading = true;
            attempted = true;
            try
            {
                await load();
                // The view may have moved during the await; a result that arrives after the image
                // left the range is discarded.
                if (!wanted)
                {
                    image.Source = null;
                }
            }
            finally
            {
                loading = false;
            }
        }

        image.EffectiveViewportChanged += async (_, args) =>
        {
            view = args.EffectiveViewport;
            await UpdateAsync();
        };
        image.Loaded += async (_, _) => await UpdateAsync();
        image.Unloaded += (_, _) =>
        {
            wanted = false;
            attempted = false;
            image.Source = null;
        };
    }

    private void RealizeCardWhenVisible(Border card, ViewportContent<StackPanel> content)
    {
        var viewport = default(Rect);

        void Release()
        {
            if (card.Child == null)
            {
                return;
            }
            // The current height is kept as the minimum before the child is removed, so the list
            // does not jump when off-screen cards are emptied; at least 1 keeps a zero-height card
            // measurable.
            card.MinHeight = Math.Max(1d, card.ActualHeight);
            card.Child = null;
            content.Update(false);
        }

        void Update()
        {
            // Cards use a wider margin than images (160 px sideways, 250 px vertically) so content
            // is built before its images come near.
            var visible = card.IsLoaded
                && viewport.Width > 0d
                && viewport.Height > 0d
                && viewport.Right >= -160d
                && viewport.X <= card.ActualWidth + 160d
                && viewport.Bottom >= -250d
                && viewport.Y <= card.ActualHeight + 250d;
            if (!visible)
            {
                Release();
                return;
            }
            if (card.Child != null)
            {
                return;
            }
            card.Child = content.Update(true);
            // Once real content is back the placeholder height is dropped so the card sizes to its
            // child.
            card.MinHeight = 0d;
            // Gallery image sizing applies only on the first tab.
            if (ContentTabs.SelectedIndex == 0)
            {
                SizeStyleGalleryImage(card);
            }
        }

        card.EffectiveViewportChanged += (_, args) =>
        {
            viewport = args.EffectiveViewport;
            Update();
        };
        card.Loaded += (_, _) => Update();
        card.Unloaded += (_, _) => Release();
    }
#endif

#if false // second copy: RefreshAsync (.LibrarySync.cs) shows the first page inline
    private bool IsCurrentLibraryLoad(CloudGarmentClient client, int revision, CancellationToken ct) =>
        !ct.IsCancellationRequested && revision == _libraryRevision && client == _client;

    private void ShowFirstProductPage(
        IReadOnlyList<JsonElement> page,
        CloudGarmentClient client,
        int revision,
        bool hadProducts,
        CancellationToken ct)
    {
        // The first page is shown early only when the list was empty before and still is, so it
        // never replaces products already on screen.
        if (!hadProducts && _products.Count == 0 && IsCurrentLibraryLoad(client, revision, ct))
        {
            CheckIdentity();
            _products = page.ToList();
            RenderProducts(false);
        }
    }
#endif

    private bool MatchesProductFilter(JsonElement product, string groupId, string query)
    {
        // Archived products show only when the state picker is on index 1, others only when it is
        // not; with no picker, archived products are hidden.
        if (IsArchived(product) != (ProductState?.SelectedIndex == 1))
        {
            return false;
        }
        if (groupId.Length != 0 && Text(product, "group_id") != groupId)
        {
            return false;
        }
        // Name and garment id are joined before searching, so a query can match across where the
        // two meet; an empty query matches all.
        return (Text(product, "name") + Text(product, "garment_id")).Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    private bool HasModelPhotos(JsonElement product)
    {
        // Outside demo mode the precomputed set answers; demo mode counts the exportable model
        // photos among the catalog records, with no records counting as none.
        if (!_demo)
        {
            return _modelPhotoProducts.Contains(Text(product, "garment_id"));
        }
        return GarmentModelPhotoExport.Select(
            _catalogRecords.GetValueOrDefault(Text(product, "garment_id")) ?? new List<JsonElement>()).Length != 0;
    }
}
