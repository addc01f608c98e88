using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    // The look editor's save (ShowDirectorLookEditorAsync, .DirectorDrafts.cs): the look's changes on the revision they were made on.
    private sealed partial class DirectorLookEdit
    {
        public GarmentLibraryPage page = null!;
        public DirectorSessionDraft draft = null!;
        public int index, revision;
        public Dictionary<string, object?> changes = [];
        public bool ready;

        internal async Task SaveChangesAsync()
        {
            if (changes.Count > 0)
            {
                // The edit is sent with the current revision, and revision advances only after the
                // server echoes the same operation id; a mismatch throws before revision or ready
                // change, so a failed save can be retried with the same revision.
                var result = await page._client.EditDirectorLookAsync(draft.Garment, draft.Operation, index, revision,
                    changes, page._lifetime.Token);
                page.CheckIdentity();
                if (Text(result, "operation_id") != draft.Operation)
                    throw new InvalidOperationException("方案保存结果与原任务不一致。");
                // checked makes an int overflow throw instead of wrapping to a negative revision.
                revision = checked(revision + 1);
            }
            // With no changes the draft is still marked ready without a server call.
            ready = true;
        }
    }

    private sealed class LookFeedbackEditor
    {
        public GarmentLibraryPage page;
        public string? lookId;

        internal async Task ShowAsync()
        {
            var garment = page._garment;
            var feedback = await page._client.GetLookFeedbackAsync(garment, lookId!, page._lifetime.Token);
            page.CheckIdentity();
            // The garment is captured before the await; if the page moved to another garment
            // meanwhile, the dialog is not shown for the old one.
            if (page._garment != garment) return;

            // The found flag is compared as text in both capitalisations, so either spelling
            // counts as found.
            var found = Text(feedback, "found") == "True" || Text(feedback, "found") == "true";
            var saved = found ? feedback.GetProperty("scores") : default;
            var savedIssues = found ? feedback.GetProperty("issues").EnumerateArray()
                .Select(x => x.GetString() ?? "").ToHashSet() : [];

            var scoreItems = new(string Key, string Name)[]
            {
                ("product_fidelity", "目标商品是否准确"), ("model_fidelity", "模特是否一致"),
                ("item_fidelity", "搭配品是否一致"), ("flat_lay_completeness", "平铺是否完整"),
                ("text_cleanliness", "是否没有多余文字"), ("aesthetics", "整体美感")
            };
            var issueItems = new(string Key, string Name)[]
            {
                ("wrong_product", "商品有误"), ("wrong_model", "人物有误"), ("wrong_item", "搭配品有误"),
                ("missing_flat_lay", "平铺缺件"), ("extra_text", "多出文字"), ("poor_composition", "构图不好"),
                ("other", "其他")
            };

            var panel = new StackPanel { Width = 480, Spacing = 10 };
            panel.Children.Add(new TextBlock
            {
                Text = "请按成图评价。评分会与这张 Look 一起保存，用于对比质量；修改评价不会再次生成图片。",
                TextWrapping = TextWrapping.Wrap
            });

            var combos = new Dictionary<string, ComboBox>();
            foreach (var (key, name) in scoreItems)
            {
                var combo = new ComboBox { Header = name, HorizontalAlignment = HorizontalAlignment.Stretch };
                for (int i = 1; i <= 5; i++) combo.Items.Add($"{i} 分");
                // Saved scores are clamped to 1–5 and mapped to a zero-based index (score 4 gives
                // index 3); a missing score defaults to index 2, shown as "3 分".
                combo.SelectedIndex = found && saved.TryGetProperty(key, out var score)
                    ? Math.Clamp(score.GetInt32(), 1, 5) - 1 : 2;
                combos[key] = combo;
                panel.Children.Add(combo);
            }

            panel.Children.Add(new TextBlock { Text = "具体问题", FontWeight = FontWeights.SemiBold });
            var checks = new Dictionary<string, CheckBox>();
            foreach (var (key, name) in issueItems)
            {
                var check = new CheckBox { Content = name, IsChecked = savedIssues.Contains(key) };
                checks[key] = check;
                panel.Children.Add(check);
            }

            var comment = new TextBox
            {
                Header = "补充说明", Text = found ? Text(feedback, "comment") : "", MaxLength = 500,
                AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 80
            };
            panel.Children.Add(comment);

            var dialog = new ContentDialog
            {
                Title = "评价搭配图",
                Content = new ScrollViewer { Content = panel, MaxHeight = 520,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                CloseButtonText = "取消",
                PrimaryButtonText = "保存评价",
                DefaultButton = ContentDialogButton.None,
                XamlRoot = page.XamlRoot
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

            page.CheckIdentity();
            // Indices are turned back into 1–5 scores, so the saved values always stay in that
            // range.
            var saves = combos.ToDictionary(x => x.Key, x => x.Value.SelectedIndex + 1);
            var issues = checks.Where(x => x.Value.IsChecked == true).Select(x => x.Key).ToArray();
            // The garment captured before the dialog is used, so feedback goes to the look that
            // was rated even if it is saved after a switch.
            await page._client.SaveLookFeedbackAsync(garment, lookId!, saves, issues, comment.Text.Trim(),
                page._lifetime.Token);
            page.CheckIdentity();
            page.Message("这张搭配图的质量评价已保存。", InfoBarSeverity.Success);
        }
    }

    private sealed class ModelPhotoDownload
    {
        public string garment;
        public CloudGarmentClient client;
        public string scope;
        public int completed;
        public JsonElement[] assets;
        public GarmentLibraryPage page;

        internal void EnsureCurrent()
        {
            page._lifetime.Token.ThrowIfCancellationRequested();
            page.CheckIdentity();
            // A download belongs to one garment, client instance and scope; a change to any of
            // them cancels the remaining packaging.
            if (page._garment != garment || !ReferenceEquals(client, page._client) || scope != page._scope)
                throw new OperationCanceledException("商品已切换，下载已取消。");
        }

        internal async Task<string> CacheAssetAsync(JsonElement asset, CancellationToken ct)
        {
            EnsureCurrent();
            page.Message($"正在打包模特原图 {completed + 1}/{assets.Length}…", InfoBarSeverity.Informational);
            var path = await page.CachedAssetFileAsync(garment, asset, ct);
            // Checked again after the await so a switch during caching stops the count from
            // advancing for the old garment.
            EnsureCurrent();
            completed++;
            return path;
        }
    }

    private sealed class StyleBoardSave
    {
        public GarmentLibraryPage page;
        public string styleId;
        public string? boardId;
        public Button button;
        public Func<Task> saveAction;

        /// <summary>
        /// A record counts only if it is a look board whose parent look carries this style id and
        /// it is not flagged deleted; a missing deleted property means not deleted.
        /// </summary>
        internal bool IsStyleBoard(JsonElement r) => Text(Payload(r), "asset_type") == "LOOK_BOARD" &&
            page._records.Any(look => Id(look) == Text(r, "parent_id") &&
                Text(Payload(look), "style_id") == styleId) &&
            (!r.TryGetProperty("deleted", out var deleted) || deleted.ValueKind != JsonValueKind.True);

        internal async void OnClick(object a, RoutedEventArgs b) =>
            await page.RunAsync(saveAction ??= SaveAsync, true);

        internal async Task SaveAsync() => await page.SaveBoardToStyleLibraryAsync(styleId, boardId, button);
    }

#if false // second copy: RemoveFailedRecordsAsync and ApplyGroupActivity (.DirectorDrafts.cs) pick the removable placeholders inline
    private sealed class PlaceholderFilter
    {
        public string garment;
        public string? key;
        public HashSet<string> keys;

        internal bool MatchesKey(PendingRequest x) => x.Garment == garment && CanRemovePlaceholder(x) &&
            (key == null ? x.Kind == "BOARD" : x.Key == key);
        internal bool MatchesGarmentKeys(PendingRequest x) => x.Garment == garment && CanRemovePlaceholder(x) && keys.Contains(x.Key);
        /// <summary>
        /// Unlike the garment variant, this matches keys across all garments.
        /// </summary>
        internal bool MatchesKeys(PendingRequest x) => CanRemovePlaceholder(x) && keys.Contains(x.Key);
    }
#endif

    private sealed class ProductCardLoader
    {
        public DispatcherQueue dispatcher;
        public CancellationToken ct;
        public Image cover;
        public string scope;
        public GarmentLibraryPage page;
        public CloudGarmentClient client;
        public SemaphoreSlim gate;
        public string garment;
        public TextBlock counts;
        public JsonElement product;
        public TextBlock placeholder;
        public Action showEmpty;
        public Action showFailure;

        /// <summary>
        /// Every UI update from a background continuation is marshalled here and dropped if the
        /// load was cancelled, the cover image has left the visual tree, or the page has since
        /// switched scope or client, so a stale card never overwrites a newer one.
        /// </summary>
        internal void Post(Action action) => dispatcher.TryEnqueue(() => {
            if (ct.IsCancellationRequested || !cover.IsLoaded || scope != page._scope ||
                !ReferenceEquals(client, page._client)) return;
            try
            {
                page.CheckIdentity();
                action();
            }
            catch (InvalidOperationException) { }
        });

        internal async Task LoadAsync()
        {
            bool entered = false;
            try
            {
                var state = new ProductCardLoadState { loader = this };
                // The gate is acquired inside the try so that a cancelled wait still falls into
                // the OperationCanceledException handler; entered records whether Release is owed,
                // because releasing a semaphore that was never entered would inflate its count.
                await gate.WaitAsync(ct).ConfigureAwait(false);
                entered = true;
                var items = await client.ListAsync(
                    "garments/" + Uri.EscapeDataString(garment) + "/records?include_deleted=true", ct)
                    .ConfigureAwait(false);

                // Records are listed including deleted ones, then assets whose source is deleted
                // are filtered out here.
                state.assets = items.Where(r => Text(r, "kind") == "ASSET" && !IsSourceDeleted(r)).ToArray();
                state.summary = $"搭配 {state.CountAssets("LOOK_BOARD")}  ·  模特图 {state.CountAssets("MODEL_PHOTO")}  ·  视频 {state.CountAssets("VIDEO")}";
                Post(state.ShowSummary);

                var cover = GroupStyleSelection.SelectCover(product, state.assets);
                // Without a usable cover the card shows the empty text and skips the thumbnail
                // download.
                if (cover.ValueKind != JsonValueKind.Object)
                {
                    Post(showEmpty ??= () => placeholder.Text = "待添加商品图片");
                    return;
                }

                state.id = Id(cover);
                state.path = await CachedThumbnailFileAsync(client, scope, garment, cover, ct)
                    .ConfigureAwait(false);
                Post(state.ShowCover);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                Post(showFailure ??= () =>
                {
                    placeholder.Text = "图片暂未加载";
                    counts.Text = "资料加载失败，请重新打开后重试";
                });
                return;
            }
            finally
            {
                if (entered) gate.Release();
            }
        }
    }

    private sealed partial class ProductCardLoadState
    {
        public JsonElement[] assets;
        public string summary;
        public string id;
        public string path;
        public ProductCardLoader loader;
    }
}
