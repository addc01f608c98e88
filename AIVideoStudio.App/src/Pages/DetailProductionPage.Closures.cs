using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI;
using Facts = AIVideoStudio.Core.Services.DetailProductionFacts;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    // A second copy of the quote round (its per-product state machine and gate); PrepareQuotesAsync (DetailProductionPage.cs) quotes each product and logs a failure as this did.
#if false
    private sealed partial class QuoteRoundScope
    {
        internal partial struct QuoteProductMachine : IAsyncStateMachine
        {
            void IAsyncStateMachine.MoveNext()
            {
                int num = machineState;
                DetailProductionPage.QuoteRoundScope scope = roundScope;
                try
                {
                    var proceed = true;
                    if (num != 0)
                    {
                        scope.token.ThrowIfCancellationRequested();
                        // Before starting, skip products whose quote round is outdated or that
                        // were removed; nothing is written to them in that case.
                        if (scope.version != scope.page._quoteVersion || !scope.page._products.Contains(product))
                        {
                            proceed = false;
                        }
                        else if (product.Input == null || product.ScanError != null || !product.Input.IsComplete)
                        {
                            // Incomplete or failed scans get a reason instead of a quote. The scan
                            // error wins; otherwise the input's problems are joined with a
                            // full-width semicolon, with a generic message when Input is null.
                            product.QuoteError = product.ScanError ?? string.Join("；", product.Input?.Problems ?? ["商品资料扫描不完整。"]);
                            product.Status.Text = "报价未就绪：" + product.QuoteError;
                            proceed = false;
                        }
                        else
                        {
                            // Keep the exact Input instance quoted, so later checks can compare by
                            // reference and ignore results for an input that has since been
                            // replaced.
                            quotedInput = product.Input;
                            product.Status.Text = product.MissingRequirements.Count > 0 ? DetailProductionPage.FormatWaitingStatus(product, "正在获取分析报价…") : product.LastOutput == null ? "正在获取分析报价…" : "成品已保留；正在刷新分析报价…";
                        }
                    }
                    if (proceed)
                    {
                        try
                        {
                            DetailProductionAutomaticPreparation value;
                            TaskAwaiter<DetailProductionAutomaticPreparation> awaiter;
                            if (num != 0)
                            {
                                awaiter = DetailProductionAutomaticWorkflow.PrepareAsync(scope.page.AnalysisService(), quotedInput, product.Work, scope.token, product.TemplateId).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    // State 0 marks "suspended on PrepareAsync"; resuming with num
                                    // == 0 skips the pre-checks above and goes straight to
                                    // collecting the awaiter's result.
                                    num = (machineState = 0);
                                    preparationAwaiter = awaiter;
                                    builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = preparationAwaiter;
                                preparationAwaiter = default(TaskAwaiter<DetailProductionAutomaticPreparation>);
                                num = (machineState = -1);
                            }
                            value = awaiter.GetResult();
                            // Cancellation requested while the quote was in flight wins over a
                            // completed result.
                            scope.token.ThrowIfCancellationRequested();
                            // Re-check after the await: a newer quote round bumps _quoteVersion,
                            // the product may have been removed from the list, or its Input
                            // replaced by a rescan. Any of these makes this result stale, so it is
                            // silently dropped.
                            if (scope.version == scope.page._quoteVersion && scope.page._products.Contains(product) && ReferenceEquals(product.Input, quotedInput))
                            {
                                // Both the page's current account and the account recorded on the
                                // product must still match the scope captured when the quote
                                // began; a mismatch means the user switched accounts mid-quote, so
                                // the result is rejected rather than attached to the wrong
                                // account.
                                if (!string.Equals(scope.page.CurrentAccountScope(), scope.userScope, StringComparison.Ordinal) || !string.Equals(product.AccountScope, scope.userScope, StringComparison.Ordinal))
                                    throw new InvalidOperationException("报价期间账号发生切换，请清空后重新扫描。");
                                // The quote itself carries the account it was priced for; it must
                                // equal the analysis service's current scope, otherwise a price
                                // bound to another account would be shown as ready.
                                if (!string.Equals(value.Quote.AccountScope, scope.page.AnalysisAccountScope(), StringComparison.Ordinal))
                                    throw new InvalidOperationException("报价绑定账号已变化，请重新获取分析报价。");
                                product.Preparation = value;
                                product.QuoteError = null;
                                product.Status.Text = product.MissingRequirements.Count > 0 ? DetailProductionPage.FormatWaitingStatus(product, "待补充") : product.LastOutput == null ? "已就绪 · 详情 ¥1.00" : "已就绪 · 可重新生成";
                                product.RefreshVisuals();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation propagates to the caller unchanged instead of being
                            // shown as a quote failure on the product.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Failures are only reported on the product if it is still current for
                            // this round and input, so an old error cannot overwrite a newer
                            // status.
                            if (scope.version == scope.page._quoteVersion && scope.page._products.Contains(product) && ReferenceEquals(product.Input, quotedInput))
                            {
                                product.QuoteError = ex.Message;
                                product.Status.Text = "报价未就绪：" + ex.Message;
                                product.SetPhase("报价失败", Windows.UI.Color.FromArgb(255, 241, 112, 111));
                                product.RefreshVisuals();
                                Services.Logger.Write($"详情自动报价准备失败：{ex.GetType().Name} {ex.Message}");
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // -2 marks the state machine finished; the held Input reference is cleared so
                    // it is not kept alive.
                    machineState = -2;
                    quotedInput = null;
                    builder.SetException(exception);
                    return;
                }
                machineState = -2;
                quotedInput = null;
                builder.SetResult();
            }
            [System.Diagnostics.DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }
    }

    private sealed class QuoteGateScope
    {
        public SemaphoreSlim gate;
        public DetailProductionPage.QuoteRoundScope round;
        internal async Task QuoteWithGateAsync(DetailProductionPage.ProductState product)
        {
            // The semaphore caps how many quotes run at once; waiting honours the round's token,
            // and the slot is released even if the quote throws.
            await gate.WaitAsync(round.token);
            try { await round.QuoteProductAsync(product); } finally { gate.Release(); }
        }
    }
#endif

    private sealed class CostConfirmScope
    {
        public DetailProductionPage page;
        public bool analysisOnly;
        public bool confirmed;
        public ContentDialog dialog;
        internal bool IsDetailTemplateProduct(DetailProductionPage.ProductState product) => page.IsDetailTemplateId(product.TemplateId);

        internal global::CostDialogRow<string, int, int, bool, bool, bool, bool> BuildCostRow(DetailProductionPage.ProductState product)
        {
            // Analysis counts as current only if facts exist, the input is complete, and the facts
            // were produced from this exact input fingerprint.
            var hasCurrentAnalysis = product.Facts != null && product.Input?.IsComplete == true && string.Equals(product.FactsInputFingerprint, product.Input.Fingerprint, StringComparison.Ordinal);
            // Current facts with no preparation means a correction of a blocking analysis; such
            // products do not need selling points to be ready.
            var correctsBlockingAnalysis = hasCurrentAnalysis && product.Preparation == null;
            var requiresSellingPoints = page.TemplateFor(product.TemplateId).RequiresSellingPoints;
            // When analysisOnly is set nothing is treated as ready, so every product is charged
            // its analysis quote.
            var analysisReady = !analysisOnly && hasCurrentAnalysis && (correctsBlockingAnalysis || !requiresSellingPoints || DetailProductionPage.HasSellingPoints(product.Facts));
            // Tuple: name, analysis cost in cents (0 when already analysed, or when no quote
            // exists), a fixed 100 in cents unless analysisOnly, ready flag, missing selling
            // points flag, quote failed flag, quote still pending flag. The last two are mutually
            // exclusive by QuoteError.
            return new global::CostDialogRow<string, int, int, bool, bool, bool, bool>(product.TaskName, analysisReady ? 0 : product.Preparation?.Quote.TotalCent ?? 0, analysisOnly ? 0 : 100, analysisReady,
                !analysisOnly && hasCurrentAnalysis && !correctsBlockingAnalysis && requiresSellingPoints && !DetailProductionPage.HasSellingPoints(product.Facts),
                !analysisReady && product.Preparation == null && !string.IsNullOrWhiteSpace(product.QuoteError),
                !analysisReady && product.Preparation == null && string.IsNullOrWhiteSpace(product.QuoteError));
        }
        internal void OnConfirmClick(object sender, RoutedEventArgs e) { confirmed = true; dialog.Hide(); }
        internal void OnCancelClick(object sender, RoutedEventArgs e) => dialog.Hide();
    }

    // The facts dialog's closure: ShowMissingInformationAsync (DetailProductionPage.MissingInformation.cs) fills its fields through CreateFieldBoxFor.
    private sealed class FactsDialogScope
    {
        public Facts facts;
        public Dictionary<string, TextBox> textBoxes;
#if false // the rest once more: ShowMissingInformationAsync builds the role filter, the pickers and the Opened handler (focus and scroll to the first over-limit picker) itself
        public bool detailOver;
        public bool lookOver;
        public Dictionary<string, ComboBox> roleCombos;
        public Expander roleEditor;
        public ComboBox firstOverPicker;
#endif
        internal TextBox CreateFieldBox(string key, string header, string placeholder = null, double minHeight = 0)
        {
            var value = facts.Field(key);
            // An empty category falls back to the analysis candidate, preferring the catalog's
            // canonical name when it matches.
            if (key == "category" && value.Length == 0)
            {
                var candidate = facts.Field("category_candidate");
                value = DetailProductionCategoryCatalog.Match(candidate)?.Name ?? candidate;
            }
            var box = new TextBox
            {
                Header = header,
                AcceptsReturn = key == "selling_points" || key == "detail_features",
                TextWrapping = TextWrapping.Wrap,
                Text = value,
            };
            if (key == "category")
            {
                var candidate = facts.Field("category_candidate");
                var exact = DetailProductionCategoryCatalog.Match(candidate);
                box.PlaceholderText = string.IsNullOrWhiteSpace(candidate)
                    ? "品类表未匹配；请手动填写自动上架使用的品类名称"
                    : exact != null ? "已按品类表匹配：" + exact.Name : "分析候选：" + candidate + "；未匹配，请手动修改";
                ToolTipService.SetToolTip(box, new ToolTip { Content = "该值会写入商品事实 JSON 的 auto_listing.category，供自动上架模块使用。" });
            }
            // An explicit placeholder overrides the category guidance set above.
            if (!string.IsNullOrWhiteSpace(placeholder)) box.PlaceholderText = placeholder;
            if (minHeight > 0) box.MinHeight = minHeight;
            // Registered by key so the dialog can read every edited field back later; a repeated
            // key replaces the earlier box.
            textBoxes[key] = box;
            return box;
        }
        internal TextBox CreateFieldBoxFor((string Key, string Header) field) => CreateFieldBox(field.Key, field.Header);
#if false // (the rest of FactsDialogScope, as above)
        /// <summary>
        /// Detail-type roles are affected only when detailOver is set, and the "look" role only
        /// when lookOver is set.
        /// </summary>
        internal bool IsAffectedRole(DetailProductionImageRole role) => detailOver && DetailProductionPage.IsDetailRole(role.Role) || lookOver && role.Role == "look";
        internal bool IsOverLimitRole(DetailProductionImageRole role) => detailOver && DetailProductionPage.IsDetailRole(role.Role) || lookOver && role.Role == "look";
        internal ComboBox RoleComboFor(string id) => roleCombos.GetValueOrDefault(id);
        internal void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            roleEditor.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = true, VerticalAlignmentRatio = 0.15 });
            firstOverPicker.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = true, VerticalAlignmentRatio = 0.3 });
            firstOverPicker.Focus(FocusState.Programmatic);
        }
#endif
    }

    // The main-image order dialog once more (its closure and restore button); EditMainImageOrderAsync (DetailProductionPage.MainOrderDialog.cs) builds it, with RebuildMainOrderList.
#if false
    private sealed class MainImageOrderScope
    {
        public DetailProductionFolderInput input;
        public DetailProductionPage page;
        public Dictionary<string, StackPanel> lists;
        public Dictionary<string, List<string>> working;
        public Dictionary<string, TextBlock> summary;
        public Dictionary<string, List<string>> automatic;
        internal void ShowPreview(string sizeKey, IReadOnlyList<string> paths, int index)
        {
            // Paths are resolved against the input folder and files missing on disk are dropped,
            // so the viewer index is clamped to the shorter list. Example: 5 paths with 2 missing
            // give 3 sources, and index 4 becomes 2.
            var sources = paths.Select(path => DetailProductionMainImageSources.Absolute(input, path)).Where(File.Exists).ToArray();
            if (sources.Length == 0) return;
            ImageViewer.ShowAsync(page.XamlRoot, sources, Math.Clamp(index, 0, sources.Length - 1), sizeKey + " · 主图顺序预览");
        }
        internal string AbsolutePath(string path) => DetailProductionMainImageSources.Absolute(input, path);
        internal void RebuildList(string sizeKey)
        {
            if (!lists.TryGetValue(sizeKey, out var panel)) return;
            // The list is fully rebuilt after every move, so each row's closures capture the
            // indices of the current order.
            panel.Children.Clear();
            var items = working[sizeKey];
            for (var index = 0; index < items.Count; index++)
            {
                // Copied per iteration so each button and double-tap handler keeps its own row
                // index.
                var currentIndex = index;
                var absolute = DetailProductionMainImageSources.Absolute(input, items[currentIndex]);
                var row = new Border { Padding = new Thickness(7), CornerRadius = new CornerRadius(9), Background = DetailProductionPage.UiBrush(16, 255, 255, 255), BorderBrush = DetailProductionPage.UiBrush(26, 255, 255, 255), BorderThickness = new Thickness(1) };
                var grid = new Grid { ColumnSpacing = 10 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(84) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var ordinal = new TextBlock { Text = (index + 1).ToString(), VerticalAlignment = VerticalAlignment.Center, FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = DetailProductionPage.UiBrush(0xFF, 0xB7, 0xA6, 0xF9) };
                var thumb = new Image { Stretch = Stretch.Uniform };
                // Thumbnails decode to at most 240 px and are released when scrolled off screen,
                // keeping long lists light.
                AsyncImage.SetMaxEdge(thumb, 240); AsyncImage.SetReleaseOffscreen(thumb, true); AsyncImage.SetPath(thumb, absolute);
                var thumbHost = new Border { Width = 84, Height = 105, CornerRadius = new CornerRadius(7), Background = DetailProductionPage.UiBrush(22, 255, 255, 255), Child = thumb };
                var fileName = Path.GetFileName(items[index]);
                ToolTipService.SetToolTip(thumbHost, "双击放大查看\n" + fileName);
                AutomationProperties.SetName(thumbHost, $"第 {index + 1} 张主图，双击放大");
                thumbHost.DoubleTapped += (_, args) => { args.Handled = true; ShowPreview(sizeKey, items, currentIndex); };
                var label = new TextBlock { Text = index == 0 ? $"第 {index + 1} 张 · 首图" : $"第 {index + 1} 张", FontSize = 13, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
                var hint = new TextBlock { Text = "双击图片放大查看", FontSize = 11, Opacity = 0.55, VerticalAlignment = VerticalAlignment.Center };
                var textStack = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
                textStack.Children.Add(label); textStack.Children.Add(hint);
                var up = new Button { Content = "↑", Width = 32, Height = 32, Padding = new Thickness(0), IsEnabled = index > 0 };
                var down = new Button { Content = "↓", Width = 32, Height = 32, Padding = new Thickness(0), IsEnabled = index < items.Count - 1 };
                ToolTipService.SetToolTip(up, "上移一位"); ToolTipService.SetToolTip(down, "下移一位");
                AutomationProperties.SetName(up, $"第 {index + 1} 张上移"); AutomationProperties.SetName(down, $"第 {index + 1} 张下移");
                // The up button is disabled on row 0 and the down button on the last row, so these
                // swaps stay in range.
                up.Click += (_, __) => { (items[currentIndex - 1], items[currentIndex]) = (items[currentIndex], items[currentIndex - 1]); RebuildList(sizeKey); };
                down.Click += (_, __) => { (items[currentIndex + 1], items[currentIndex]) = (items[currentIndex], items[currentIndex + 1]); RebuildList(sizeKey); };
                grid.Children.Add(ordinal); Grid.SetColumn(thumbHost, 1); grid.Children.Add(thumbHost); Grid.SetColumn(textStack, 2); grid.Children.Add(textStack); Grid.SetColumn(up, 3); grid.Children.Add(up); Grid.SetColumn(down, 4); grid.Children.Add(down);
                row.Child = grid; panel.Children.Add(row);
            }
            if (summary.TryGetValue(sizeKey, out var note)) note.Text = items.Count == 0 ? "没有可排序的原图" : $"{items.Count} 张 · 第 1 张为列表首图";
        }
        internal DetailProductionMainImageOrder OrderFor(MainImageSize size)
        {
            var paths = working[size.Key];
            // Compared case-insensitively, so a list that differs from the automatic order only in
            // path casing is not reported as changed.
            var changed = !paths.SequenceEqual(automatic[size.Key], StringComparer.OrdinalIgnoreCase);
            return new DetailProductionMainImageOrder(size.Key, paths.ToArray(), changed);
        }
    }

    private sealed class RestoreOrderScope
    {
        public string key;
        public DetailProductionPage.MainImageOrderScope orderScope;
        internal void OnRestoreClick(object sender, RoutedEventArgs e)
        {
            // Reset copies the automatic order, so later moves never mutate the stored automatic
            // list.
            orderScope.working[key] = orderScope.automatic[key].ToList();
            orderScope.RebuildList(key);
        }
    }
#endif

    private sealed partial class MediaSettingsScope
    {
        public Image logoPreview;
        public StackPanel logoEmpty;
        public Button upload;
        public TextBlock logoNote;
        public DetailProductionPage page;
        public string temporaryLogo;
        public string logoPath;
        public double logoX;
        public double logoY;
        public int logoHeight;
        public TextBox footerBox;
        public bool saved;
        public ContentDialog dialog;
        internal void ShowLogo(string path)
        {
            // A blank or missing path shows the empty state rather than failing to load an image.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                logoPreview.Source = null;
                logoPreview.Visibility = Visibility.Collapsed;
                logoEmpty.Visibility = Visibility.Visible;
                upload.Content = "上传 Logo";
                logoNote.Text = "支持 PNG/JPG；自动扣底，免费。";
                return;
            }

            // Decoding at 512 px width keeps the preview small; the full path is needed to build a
            // file Uri.
            var bitmap = new BitmapImage { DecodePixelWidth = 512, UriSource = new Uri(Path.GetFullPath(path)) };
            logoPreview.Source = bitmap;
            logoPreview.Visibility = Visibility.Visible;
            logoEmpty.Visibility = Visibility.Collapsed;
            upload.Content = "替换 Logo";
            logoNote.Text = "已扣透明底，可在「主图设置」调整位置。";
        }
        // A second copy of OnImportLogoClick (DetailProductionPage.MainImageEditor.cs), the logo upload that is built and logs a failure as this did.
#if false
        internal async void OnUploadLogoClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The callback records the processed file as temporary so removing or resetting
                // can delete it later.
                await page.UploadListingLogoAsync((path, message) => { temporaryLogo = path; ShowLogo(path); logoNote.Text = message; });
            }
            catch (Exception exception)
            {
                logoNote.Text = "Logo 处理失败：" + exception.Message;
                DetailProductionPage.TraceDetailAutoList("page.logo.failure error_type=" + exception.GetType().Name + "; message=" + DetailProductionAutomaticDiagnostics.SafeMessage(exception));
                Services.Logger.Write("详情 Logo 处理失败：" + DetailProductionAutomaticDiagnostics.SafeMessage(exception));
            }
        }
#endif
        /// <summary>
        /// Removing clears the saved logo path and deletes only the temporary upload, never the
        /// saved logo file.
        /// </summary>
        internal void OnRemoveLogoClick(object sender, RoutedEventArgs e) { logoPath = null; if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo); temporaryLogo = null; ShowLogo(null); }
        /// <summary>品牌设置's 恢复默认, which ShowMediaSettingsAsync (DetailProductionPage.MediaSettingsDialog.cs) hooks.</summary>
        internal void OnResetClick(object sender, RoutedEventArgs e)
        {
            // Resetting restores the centred position (0.5, 0.5), height 79 and an empty footer,
            // besides dropping any logo.
            logoPath = null; logoX = 0.5d; logoY = 0.5d; logoHeight = 79;
            if (temporaryLogo != null && File.Exists(temporaryLogo)) File.Delete(temporaryLogo);
            temporaryLogo = null; footerBox.Text = string.Empty; ShowLogo(null); logoNote.Text = "已恢复品牌默认；保存后使用 YEP 默认头尾。";
        }
    }
}
