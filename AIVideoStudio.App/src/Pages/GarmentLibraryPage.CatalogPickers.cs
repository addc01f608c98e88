using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Web.WebView2.Core;
using Windows.Storage.Pickers;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class ProductCard
    {
        internal async void OnImageLoaded(object _, RoutedEventArgs __)
        {
            try
            {
                var records = await page.CatalogRecordsAsync(Text(product, "garment_id"));
                var originals = CatalogOriginals(records);
                available.Text = originals.Length > 0 ? $"{originals.Length}张参考资料" : "无可用图片资料";
                entry.IsEnabled = originals.Length > 0;
                // With no originals the entry stays disabled and no thumbnail is requested.
                if (originals.Length == 0) return;
                // Demo mode shows only the preloaded bitmaps. When a demo has no bitmap for the
                // first original, the next check returns, so no thumbnail download is attempted.
                if (page._demo && page._images.TryGetValue(Id(originals[0]), out var demoBitmap))
                {
                    image.Source = demoBitmap;
                    return;
                }
                if (page._demo) return;
                // This uses the page lifetime token, so leaving the page raises
                // OperationCanceledException. That exception is swallowed without changing the
                // status text.
                var path = await CachedThumbnailFileAsync(page._client, page._scope, Text(product, "garment_id"), originals[0], page._lifetime.Token);
                image.Source = new BitmapImage(new Uri(path)) { DecodePixelWidth = 128 };
            }
            catch (OperationCanceledException) { }
            catch (Exception) { available.Text = "资料暂不可用"; entry.IsEnabled = false; }
        }
    }
    private sealed class CatalogSelection
    {
        public string[] currentColor;
        public HashSet<string> ids;
        internal bool IsCurrentPrimary(JsonElement x) => currentColor.Contains(Id(x)) && IsPrimaryMaterial(x);
        /// <summary>
        /// A prepared reference counts as selected when its parent_id is selected, even if its own
        /// id is not.
        /// </summary>
        internal bool IsSelectedOrPrepared(JsonElement x) => ids.Contains(Id(x)) || IsPreparedReference(x) && ids.Contains(Text(x, "parent_id"));
    }
#if false // second copy: CreateNewCatalogFromPhotosAsync (.CatalogCreation) builds the reference pick
    private sealed class ReferencePicker
    {
        public ContentDialog dialog;
        public List<(CheckBox Check, JsonElement Item)> checks;
        public RoutedEventHandler checkedHandler;
        public RoutedEventHandler uncheckedHandler;
        internal void UpdateConfirm()
        {
            var dialog = this.dialog;
            var selected = checks.Count((x) => x.Check.IsChecked == true);
            // Confirm needs one to three checked references, and at least one of them must be
            // primary material.
            dialog.IsSecondaryButtonEnabled = selected is >= 1 and <= 3 && checks.Any((x) => x.Check.IsChecked == true && IsPrimaryMaterial(x.Item));
        }
        internal void OnChecked(object _, RoutedEventArgs __) => UpdateConfirm();
        internal void OnUnchecked(object _, RoutedEventArgs __) => UpdateConfirm();
    }
#endif
#if false // second copies: ChooseGarmentAccessoriesAsync (.AccessoryLock) builds the companion lock inline
    private sealed class CompanionPicker
    {
        public bool closed;
        public CloudStyleLibraryClient styleClient;
        public CancellationToken previewToken;
        public CancellationTokenSource previews;
        public HashSet<string> chosen;
        public TextBlock summary;
        public StyleLibraryItem[] items;
    }
    private sealed class CompanionItem
    {
        public StyleLibraryItem item;
        public CompanionPicker picker;
        internal void OnUnchecked(object _, RoutedEventArgs __)
        {
            picker.chosen.Remove(item.ItemId);
            picker.summary.Text = $"已锁定 {picker.chosen.Count} 件搭配品。";
        }
    }
    private sealed class CompanionRowView
    {
        public bool requested;
        public Image picture;
        public CheckBox row;
        public CompanionItem owner;
        internal async void OnPictureLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the row is re-realized. The requested flag limits each
            // row to a single thumbnail fetch.
            if (requested || owner.picker.closed) return;
            requested = true;
            try
            {
                var path = await owner.picker.styleClient.ThumbnailAsync(owner.item, owner.picker.previewToken);
                var bitmap = await LocalBitmap.LoadAsync(path, 100, owner.picker.previewToken);
                // The picker may have closed or been cancelled during the awaits. In that case the
                // late bitmap is dropped instead of assigned.
                if (!owner.picker.closed && !owner.picker.previews.IsCancellationRequested) picture.Source = bitmap;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Services.Logger.Write("搭配品预览暂不可用：" + ex.Message); }
        }
        internal void OnChecked(object sender, RoutedEventArgs e)
        {
            // At most 8 companions can be locked. Unchecking the box again keeps the UI in step
            // with chosen.
            if (owner.picker.chosen.Count >= 8)
            {
                row.IsChecked = false;
                owner.picker.summary.Text = "最多锁定 8 件搭配品。";
                return;
            }
            // Every non-accessory category allows only one locked item. Accessories are limited
            // only by the overall cap of 8.
            if (owner.item.Category != "ACCESSORY" && owner.picker.items.Any((other) => owner.picker.chosen.Contains(other.ItemId) && other.Category == owner.item.Category))
            {
                row.IsChecked = false;
                owner.picker.summary.Text = "同类上衣、下装、鞋或包只能锁定一件。";
                return;
            }
            owner.picker.chosen.Add(owner.item.ItemId);
            owner.picker.summary.Text = $"已锁定 {owner.picker.chosen.Count} 件，生成时会使用其实际裁剪图。";
        }
    }
#endif
    private sealed class DirectorPlanning
    {
        public GarmentLibraryPage page;
        public string styleId;
        public CloudGarmentClient.BoardModelReference frozenModel;
        public string[] frozenSources;
        public int count;
        public DirectorSessionDraft draft;
        internal async Task PlanAsync()
        {
            // Paired products are rejected before any dialog, so nothing is submitted or charged.
            if (page.CatalogPaired) throw new InvalidOperationException("当前是双商品组合。完整规划需分别选择单个目标商品；本次未提交或收费。");
            if (!page.HasDirectorOutfitReference(styleId))
            {
                // Only STYLE records that still have an outfit reference can replace an old style.
                var oldStyles = page._records.Where(HasOutfitReference).ToArray();
                if (oldStyles.Length == 0) throw new InvalidOperationException("这个旧风格没有保留可验证的穿搭参考图。请先从风格库选用一个带穿搭照片的风格，再完整规划；原方案和图片保留，本次未提交或收费。");
                var picker = new ComboBox { Header = "选择带穿搭照片的风格", HorizontalAlignment = HorizontalAlignment.Stretch };
                foreach (var style in oldStyles) picker.Items.Add(Text(Payload(style), "name"));
                picker.SelectedIndex = 0;
                var panel = new StackPanel { Width = 460, Spacing = 14, Children = { new TextBlock { Text = "这个旧风格没有保留穿搭参考图。请明确选择一个参考风格后继续完整规划；原风格和结果保留。", TextWrapping = TextWrapping.Wrap }, picker } };
                if (await page.ProductDialog("补充穿搭参考", panel, "使用所选风格继续").ShowAsync() != ContentDialogResult.Secondary) return;
                // The page identity is rechecked after every awaited dialog or load, because the
                // page state may have changed meanwhile.
                page.CheckIdentity();
                if (picker.SelectedIndex < 0) return;
                styleId = Id(oldStyles[picker.SelectedIndex]);
            }
            // A frozen model from an earlier draft takes precedence over the current selection.
            var model = frozenModel ?? page.SelectedStylingModel ?? throw new InvalidOperationException("请先选择模特参考图。");
            var garment = page._garment;
            // Frozen sources are reused when present. Otherwise up to 8 garment references are
            // prepared.
            var sources = frozenSources is { Length: > 0 } ? frozenSources : await page.PrepareGarmentReferencesAsync(null, null, 8);
            page.CheckIdentity();
            var chosen = await page.ChooseGarmentAccessoriesAsync(default);
            // A null selection means the companion picker was cancelled, so planning stops before
            // the cost confirmation.
            if (chosen is null || await page.ProductDialog("完整十角色搭配规划", $"Qwen3.8 Flash 完成 {count} 套完整十角色方案，规划费用 20 分。\n先查看和调整方案，后续每张全身海报再单独确认 50 分。\n发型、发色和妆容可随搭配调整，保持人物身份。\n锁定真实搭配品 {chosen.Length} 件。", "确认规划 · 20分").ShowAsync() != ContentDialogResult.Secondary) return;
            page.CheckIdentity();
            // If the garment changed while a dialog was open, the draft is dropped rather than
            // saved against the wrong product.
            if (page._garment != garment) return;
            // Gender index 1 maps to MALE, and every other index maps to FEMALE.
            draft = new DirectorSessionDraft(garment, styleId, Guid.NewGuid().ToString(), count, sources, page.StylingGender.SelectedIndex == 1 ? "MALE" : "FEMALE", model, chosen, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), null, null, null, 2, false);
            page.SaveDirectorDraft(draft);
        }
        internal bool HasOutfitReference(JsonElement x) => Text(x, "kind") == "STYLE" && page.HasDirectorOutfitReference(Id(x));
    }
#if false // second copies: ReviewDirectorLooksAsync (.LookReview) shows and filters the looks inline
    private sealed class LookDetails
    {
        public ComboBox list;
        public JsonElement[] looks;
        public JsonElement[] children;
        public TextBlock details;
        internal void ShowSelected()
        {
            if (list.SelectedIndex < 0) return;
            var look = looks[list.SelectedIndex];
            var chosenItems = look.TryGetProperty("locked_items", out var l) && l.ValueKind == JsonValueKind.Array ? string.Join("、", l.EnumerateArray().Select((x) => Text(x, "name")).Where((x) => x.Length > 0)) : "";
            // Several images can exist for one look. The last match is taken, and a missing match
            // yields an Undefined element, which is shown as not yet rendered.
            var image = children.LastOrDefault((x) => Text(x, "look_index") == Text(look, "index"));
            var state = image.ValueKind == JsonValueKind.Object ? Text(image, "state") : "尚未出图";
            var adjusted = look.TryGetProperty("manual_adjustment", out var manual) && manual.ValueKind == JsonValueKind.True;
            // plan_revision is read with GetProperty, so a look without it throws here.
            details.Text = $"轮廓：{Text(look, "silhouette")}\n下装：{Text(look, "bottom")}\n鞋：{Text(look, "shoes")}\n包：{Text(look, "bag")}\n已锁定单品：{(chosenItems.Length > 0 ? chosenItems : "无")}\n方案版本：{look.GetProperty("plan_revision").GetInt32()}\n图片状态：{state}{(adjusted ? "\n人工调整，未再次 AI 审查" : "")}";
        }
        internal void OnSelectionChanged(object _, SelectionChangedEventArgs __) => ShowSelected();
    }
    private sealed class LookImageFilter
    {
        public JsonElement chosen;
        /// <summary>
        /// Non-failed images always match. Failed images match only when they carry a usage_id and
        /// are not marked retryable.
        /// </summary>
        internal bool Matches(JsonElement x) => Text(x, "look_index") == Text(chosen, "index") && (Text(x, "state") != "FAILED" || Text(x, "usage_id") is not ("" or "null") && Text(x, "retryable") is not ("True" or "true"));
    }
#endif
    private sealed partial class LookPresentation
    {
        public JsonElement presentation;
        public Dictionary<string, object> changes;
        public GarmentLibraryPage page;
        public DirectorSessionDraft draft;
        public int index;
        public int revision;
        public bool ready;
        public PendingRequest submission;
        internal bool MatchesBackground((string Value, string Label) option) => option.Value == Text(presentation, "background");
        internal bool MatchesFraming((string Value, string Label) option) => option.Value == Text(presentation, "framing");
        internal Task QueueLookAsync()
        {
            var message = Guid.NewGuid().ToString();
            submission = new PendingRequest(draft.Garment, "DIRECTOR_LOOK", message, draft.Sources, 0, draft.Style, null, null, "AUTO", null, "FEMALE", 10, null, 1, 1, null, null, false, false, null, draft.Operation, index, revision);
            // The request is added before saving, and it is removed again if saving throws, so the
            // in-memory list never holds an unsaved entry.
            page._pending.Add(submission);
            try { page.SavePending(); }
            catch { page._pending.Remove(submission); throw; }
            // The board batch is added only after the pending list has been persisted.
            page.BoardOrder.AddBatch([message]);
            page.SetEnabled();
            return Task.CompletedTask;
        }
        internal Task SubmitAsync() => page.SubmitAsync(submission);
    }
}
