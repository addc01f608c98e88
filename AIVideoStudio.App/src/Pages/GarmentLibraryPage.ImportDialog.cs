/*
 * Builds and runs the garment import dialog. It scans the chosen files into a SupplierImportPlan,
 * or takes a ready plan, writes that plan to a journal file, and lets the user pick styles and
 * batch options before analysis or import runs against the cloud client. Each edit to the plan
 * goes through SaveResults, which rewrites the whole journal, and then UpdateResults, which
 * redraws the list, buttons and counters from the plan. All work shares one linked cancellation
 * source, cancelled when the page ends or the account token or server address changes. Background
 * runs can outlive the dialog; the closed and busy flags route messages and decide who disposes
 * the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>
    /// Opens the dialog for a new import when targetProductId is null, or for adding content to
    /// that product otherwise. token and root are the account token and server address seen when
    /// the import started; they are compared with the live settings before each journal write and
    /// before each style in a run. When preview is given, the scan is skipped and that plan is used
    /// as it is.
    /// </summary>
    private async Task ShowImportDialogAsync(
        IReadOnlyList<string> files,
        bool offline,
        string token,
        string root,
        SupplierImportActivity activity,
        string? targetProductId = null,
        SupplierImportPlan? preview = null)
    {
        // Invalidate the moment any import boundary changes. A run goes on after the dialog closes, so the source
        // is disposed once the dialog has closed and no run is left, or when no dialog opens.
        var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // Throws OperationCanceledException when the page lifetime or this source was cancelled,
        // and, for online imports, when the saved account token or the live server address differs
        // from the values captured at open. The live address is the AIVIDEO_CLOUD_BASE_URL
        // environment variable when set, else the saved base URL. On a mismatch it cancels the
        // source before throwing, so every call waiting on lifetime.Token sees the cancellation as
        // well.
        void ThrowIfBoundaryChanged()
        {
            lifetime.Token.ThrowIfCancellationRequested();
            if (offline) return;
            var liveRoot = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
            if (token != Services.Settings.CloudAccountToken || root != liveRoot)
            {
                lifetime.Cancel();
                throw new OperationCanceledException("账号或服务器已切换，请重新打开导入工具。");
            }
        }
        // Non-throwing wrapper used on the scan's cancel path: if the boundary check throws, for
        // either reason above, the activity status records that the background job stopped with
        // its progress kept, and the source is cancelled.
        void StopForBoundaryChange()
        {
            try { ThrowIfBoundaryChanged(); }
            catch (OperationCanceledException)
            {
                activity.Status = "账号或服务器已切换，后台任务已停止；原进度已保留。";
                lifetime.Cancel();
            }
        }

        SupplierImportPlan CreatePlan() => SupplierImportPlan.FromFiles(files, (Action<string>?)null, lifetime.Token);

        var status = StatusText;
        var detail = DetailText;
        SupplierImportPlan result = null!;
        // The scan runs off the UI thread. Progress updates are queued back to the dispatcher,
        // which is why the text blocks are captured in locals first. result is assigned only when
        // FromFiles returns, so it stays unset on cancellation or failure. A plan handed in is taken as it is.
        async Task ScanAsync()
        {
            // Progress callbacks arrive on the worker thread, so each one is queued to the UI
            // thread; TryEnqueue results are ignored, so a dropped update just leaves older text.
            // The same token goes to Task.Run and to FromFiles, so a cancellation before the
            // worker starts also ends the scan.
            result = preview ?? await Task.Run(() => SupplierImportPlan.FromFiles(files, (SupplierImportScanProgress p) => DispatcherQueue.TryEnqueue(() =>
            {
                status.Text = $"已发现 {p.Files} 个文件 · {p.Styles} 款";
                detail.Text = string.IsNullOrWhiteSpace(p.CurrentPath) ? "" : "当前：" + p.CurrentPath;
            }), lifetime.Token), lifetime.Token);
            // Counts images across all styles, not styles. Example: two styles with 3 and 4 images
            // report 7 files.
            activity.Status = $"扫描完成，共 {result.Styles.Sum(s => s.Images.Count)} 个文件";
        }

        try
        {
            await ScanAsync();
        }
        catch (OperationCanceledException)
        {
            // A cancelled scan never opens the dialog; the check here only decides the activity
            // status, and the source is disposed in either case.
            StopForBoundaryChange();
            lifetime.Dispose();
            return;
        }
        catch (Exception ex)
        {
            // Any other scan failure is logged and reported through DialogueRestoreGuard, and no
            // dialog opens.
            UiLog.TryWrite("Garment import folder scan failed", ex);
            DialogueRestoreGuard.ReportFailure("无法读取所选服装源目录；请重试或换一个目录。");
            lifetime.Dispose();
            return;
        }
        // The scan may finish while cancellation was already requested, or the account or server
        // may have changed during it; both cases end here without a dialog.
        if (lifetime.IsCancellationRequested) { lifetime.Dispose(); return; }
        try { ThrowIfBoundaryChanged(); } catch (OperationCanceledException) { lifetime.Dispose(); return; }
        var plan = result;

        // For styles that HasExactTarget accepts, drops the merge preview and its context. In a
        // plain import, with no target product, it also clears ProductId and sets ImportMode to
        // NEW, so the style is imported as a new product; when adding to a product, the product
        // link stays.
        void ResetExactTargetToBatchDefaults(SupplierImportStyle style)
        {
            if (!HasExactTarget(style)) return;
            style.MergePreview = default;
            style.MergeContext = "";
            if (targetProductId == null)
            {
                style.ProductId = "";
                style.ImportMode = "NEW";
            }
        }
        // True only in Garment staging mode when some style is in the STAGED_WORK cloud state or
        // has an image with an existing path. For a plain import such a plan loses its group id
        // and gets PickGroup set, the same state the group picker sets when no group is chosen.
        var modifiedGarmentWork = Stage == StagingMode.Garment &&
            plan.Styles.Any(v => v.CloudState == "STAGED_WORK" ||
                                  v.Images.Any(img => !string.IsNullOrWhiteSpace(img.ExistingPath)));
        if (modifiedGarmentWork && targetProductId == null)
        {
            plan.GroupId = "";
            plan.PickGroup = true;
        }
        // Path of the journal the plan is serialized to. The reset loop shares this try, so a
        // failure to create the directory skips the reset as well and is only logged, and a
        // failure mid-loop leaves earlier styles already reset.
        var journal = Services.DataPaths.Units;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(journal)!);
            foreach (var style in plan.Styles) ResetExactTargetToBatchDefaults(style);
        }
        catch (Exception ex) { UiLog.TryWrite("Garment import restore reset failed", ex); }

        // State shared by the handlers below: closed is set once the dialog closes, busy while a
        // run is in progress, stopRequested once a stop was asked for. updatingChoices is raised
        // while code, not the user, sets check boxes, so their Checked and Unchecked handlers
        // return early; it starts true and is lowered only after every handler is wired.
        var closed = false;
        var busy = false;
        var stopRequested = false;
        var updatingChoices = true;
        // Last progress report seen; once set, UpdateResults keeps the stop button visible even
        // after the run ends.
        SupplierImportProgress? latestProgress = null;
        // Style whose images the gallery shows; set by selecting a row in the style list.
        SupplierImportStyle? current = null;
        var notice = new TextBlock { Opacity = 0.8, TextWrapping = TextWrapping.WrapWholeWords };
        // Uses the critical fill brush when the page's Resources dictionary holds one as a
        // SolidColorBrush, else a fixed IndianRed brush.
        var errorBrush = Resources.TryGetValue("SystemFillColorCriticalBrush", out var highContrast) && highContrast is SolidColorBrush dangerBrush
            ? dangerBrush
            : new SolidColorBrush(Microsoft.UI.Colors.IndianRed);
        // Progress bar, phase text and stop button stay collapsed until the first progress report
        // makes them visible. Maximum is 1 because the value is the fraction of images done.
        var phaseProgress = new ProgressBar { Height = 3, Minimum = 0, Maximum = 1, Visibility = Visibility.Collapsed };
        var phaseText = new TextBlock { Opacity = 0.78, FontSize = 12, Visibility = Visibility.Collapsed, TextWrapping = TextWrapping.WrapWholeWords, VerticalAlignment = VerticalAlignment.Center };
        var stopTask = new Button { Content = "停止任务", MinWidth = 88, VerticalAlignment = VerticalAlignment.Top, Visibility = Visibility.Collapsed };
        var batchToggle = new AppBarToggleButton
        {
            Icon = new FontIcon { Glyph = "\uE8B0" },
            Label = "同款统一选项"
        };
        // The primary button's text and enabled state are set later by UpdateResults; until then
        // only the close button text is set.
        var dialog = new ContentDialog
        {
            Title = targetProductId == null ? "导入服装" : "补充内容",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };

        phaseText.MaxWidth = 460;
        var summary = new TextBlock { TextWrapping = TextWrapping.WrapWholeWords };
        // Four rows: supplier and group settings, the command bar with summary and notice, run
        // progress, and the style list with its gallery, which takes the remaining height.
        var panel = new Grid { RowSpacing = 0 };
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        var supplier = new TextBox { Header = "供应商", MinWidth = 180 };
        var prefix = new TextBox
        {
            Text = "FW25",
            PlaceholderText = "FW25",
            Header = "款号前缀",
            MinWidth = 140
        };
        ToolTipService.SetToolTip(prefix, "仅款号-图片方式需要；文件夹方式始终信任文件夹内的款号");
        var groupPicker = new ComboBox { Header = "分组", MinWidth = 160 };
        var groupName = new TextBox { Header = "新分组名称", MinWidth = 160 };
        // The four settings boxes sit in equal columns; UpdateResults disables all four once a run
        // starts or any style has a product id.
        var config = new Grid { ColumnDefinitions = { new(), new(), new(), new() }, Padding = new Thickness(0, 0, 0, 10) };
        config.Children.Add(supplier);
        Grid.SetColumn(prefix, 1); config.Children.Add(prefix);
        Grid.SetColumn(groupPicker, 2); config.Children.Add(groupPicker);
        Grid.SetColumn(groupName, 3); config.Children.Add(groupName);
        var analyze = new AppBarButton
        {
            Icon = new FontIcon { Glyph = "\uF8B3" },
            Label = "重新识别"
        };
        var all = new AppBarButton
        {
            Icon = new FontIcon { Glyph = "\uE73A" },
            Label = "全选"
        };
        var clear = new AppBarButton
        {
            Icon = new FontIcon { Glyph = "\uE894" },
            Label = "清空选择"
        };
        var selectAll = new CheckBox { Content = "全选" };
        AutomationProperties.SetName(selectAll, "全选可导入款号");
        // Filter entries are matched by position: ActiveDestination maps index 1 to ERROR through
        // index 6 to SKIP, so both lists must keep the same order.
        var filter = new ComboBox
        {
            ItemsSource = new[] { "全部", "失败", "将导入", "云端", "本机", "待人工核对", "跳过" },
            SelectedIndex = 0,
            Width = 112
        };
        AutomationProperties.SetName(filter, "图片筛选");
        var search = new TextBox { PlaceholderText = "款号或名称", Width = 130 };
        // Batch option boxes are read by selected index, not by text, in OnSelectionChanged,
        // OnLostFocus and UpdateBatchSummary, so reordering items changes their meaning. Example:
        // FileSkill starts at index 2, which maps to SkillFill.PreservationFirst.
        var batch = new ImportSettingsControls
        {
            Scope = new ComboBox
            {
                Header = "作用款号",
                ItemsSource = new[] { "当前款号", "同车间" },
                SelectedIndex = 0,
                Width = 112
            },
            Supplier = new ComboBox
            {
                Header = "供应商",
                ItemsSource = new[] { "使用当前供应商", "自动按文件名" },
                SelectedIndex = 0,
                Width = 142
            },
            FileSkill = new ComboBox
            {
                Header = "对识别文件",
                ItemsSource = new[] { "始终采用", "只补空白", "保留已有", "人工确认" },
                SelectedIndex = 2,
                Width = 132
            },
            Vision = new ComboBox
            {
                Header = "图片识别",
                ItemsSource = new[] { "启用（默认）", "仅本次关闭" },
                SelectedIndex = plan.EnableVisionFill ? 0 : 1,
                Width = 132
            },
            Staging = new ComboBox
            {
                Header = "图片去向",
                ItemsSource = new[] { "跟随默认", "云端", "本机" },
                SelectedIndex = Stage == StagingMode.Cloud ? 1 : Stage == StagingMode.Local ? 2 : 0,
                Width = 112
            },
            Category = new ComboBox
            {
                Header = "未识别品类",
                ItemsSource = new[] { "按文件推断", "连衣裙", "上衣", "裤子", "半裙", "外套" },
                SelectedIndex = 0,
                Width = 132
            },
            Filenames = new CheckBox
            {
                Content = "按规则生成文件名",
                IsChecked = false
            }
        };
        ToolTipService.SetToolTip(batch.Filenames, "打开后按照 “款号_正背面 季节 年份 品类.jpg”，避免商户内容和重名；关闭时直接采用识别后的名称。");
        // Collapsed panel holding the batch options plus the filter, the select-all box and the
        // search box; batchToggle shows and hides it through ToggleBatch.
        var attributes = new Expander
        {
            Header = "同款批量选项",
            Content = new Grid
            {
                RowDefinitions =
                {
                    new() { Height = GridLength.Auto },
                    new() { Height = GridLength.Auto },
                    new() { Height = GridLength.Auto },
                    new() { Height = GridLength.Auto },
                    new() { Height = GridLength.Auto }
                },
                RowSpacing = 10
            },
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Width = 288,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 0),
            Visibility = Visibility.Collapsed
        };
        var scopeRow = new Grid { ColumnDefinitions = { new(), new() } };
        scopeRow.Children.Add(batch.Scope);
        Grid.SetColumn(batch.Supplier, 1); scopeRow.Children.Add(batch.Supplier);
        Grid.SetRow(scopeRow, 0);
        var fileRow = new Grid { ColumnDefinitions = { new(), new() } };
        fileRow.Children.Add(batch.FileSkill);
        Grid.SetColumn(batch.Vision, 1); fileRow.Children.Add(batch.Vision);
        Grid.SetRow(fileRow, 1);
        var destinationRow = new Grid { ColumnDefinitions = { new(), new() } };
        destinationRow.Children.Add(batch.Staging);
        Grid.SetColumn(batch.Category, 1); destinationRow.Children.Add(batch.Category);
        Grid.SetRow(destinationRow, 2);
        var outputRow = new Grid { ColumnDefinitions = { new(), new() } };
        outputRow.Children.Add(batch.Filenames);
        Grid.SetColumn(filter, 1); outputRow.Children.Add(filter);
        Grid.SetRow(outputRow, 3);
        var findRow = new Grid { ColumnDefinitions = { new(), new() }, Padding = new Thickness(0, 8, 0, 0) };
        findRow.Children.Add(selectAll);
        Grid.SetColumn(search, 1); findRow.Children.Add(search);
        Grid.SetRow(findRow, 4);
        ((Grid)attributes.Content).Children.Add(scopeRow);
        ((Grid)attributes.Content).Children.Add(fileRow);
        ((Grid)attributes.Content).Children.Add(destinationRow);
        ((Grid)attributes.Content).Children.Add(outputRow);
        ((Grid)attributes.Content).Children.Add(findRow);
        ((Panel)attributes.Content).Children.Cast<FrameworkElement>()
            .ToList().ForEach(v => { v.HorizontalAlignment = HorizontalAlignment.Stretch; if (v is Control c) c.MinWidth = 0; });

        // Single selection; selecting a row changes current through the row's Tag.
        var styles = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            FontSize = 12,
            Width = 150
        };
        var gallery = new GridView { IsItemClickEnabled = true, MinHeight = 280 };
        // Per-style controls keyed by this plan's style objects; UpdateResults rewrites their
        // texts and RefreshFilter shows or hides the rows.
        var styleItems = new Dictionary<SupplierImportStyle, (CheckBox Check, TextBlock Name, TextBlock StatusText)>();
        var rows = new Dictionary<SupplierImportStyle, StackPanel>();

        // Writes the whole plan as JSON to a .tmp file beside the journal, then moves it over the
        // journal with overwrite, so a failed write leaves the previous journal untouched. The
        // boundary check runs first, so nothing is written after the account or server changed; it
        // throws instead.
        void PersistResults()
        {
            ThrowIfBoundaryChanged();
            Directory.CreateDirectory(Path.GetDirectoryName(journal)!);
            var staged = journal + ".tmp";
            File.WriteAllText(staged, JsonSerializer.Serialize(plan));
            File.Move(staged, journal, true);
        }

        // Routes a message by dialog state: always into activity.Status; while the dialog is open,
        // into the notice block, red for errors; after it closes, as an InfoBar through Message,
        // unless the source was cancelled.
        void UpdateStatus(string text, bool error = false)
        {
            activity.Status = text;
            if (!closed) { notice.Text = text; if (error) notice.Foreground = errorBrush; else notice.ClearValue(TextBlock.ForegroundProperty); }
            else if (!lifetime.IsCancellationRequested) Message(text, error ? InfoBarSeverity.Error : InfoBarSeverity.Informational);
        }
        void ReportStatus(string text) => UpdateStatus(text, false);
        void ReportError(string text) => UpdateStatus(text, true);
        // Any failure, including the boundary-change cancellation, is shown as a save error
        // instead of thrown, so a failed save does not throw into the handler or run step that
        // called it.
        void SaveResults() { try { PersistResults(); } catch (Exception ex) { UpdateStatus("进度保存失败：" + ex.Message, error: true); } }

        // Called with each run progress report, possibly off the UI thread: it stores the report
        // and the status at once and queues the visual update, which is skipped once the dialog is
        // closed.
        void RenderProgress(SupplierImportProgress progress)
        {
            latestProgress = progress;
            activity.Status = progress.Message;
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                if (closed) return;
                phaseProgress.Visibility = Visibility.Visible;
                phaseText.Visibility = Visibility.Visible;
                stopTask.Visibility = Visibility.Visible;
                // The bar spins only while a file downloads and the total is unknown or not yet
                // reached; otherwise it shows Current/Total clamped to 0..1. Example: Current 3 of
                // Total 12 gives 0.25; a Total of 0 gives 0.
                phaseProgress.IsIndeterminate = progress.Phase == SupplierImportProgressPhase.DownloadingFile &&
                    (progress.Total <= 0 || progress.Current < progress.Total);
                if (!phaseProgress.IsIndeterminate)
                    phaseProgress.Value = progress.Total <= 0 ? 0 : Math.Clamp((double)progress.Current / progress.Total, 0, 1);
                var phase = PhaseLabel(progress.Phase);
                // Example: style 2 of 5 at image 3 of 12 reads "2/5 款 · 3/12 张"; with a Total of 0
                // or less it reads 正在准备.
                var count = progress.Total <= 0 ? "正在准备" : $"{progress.StyleIndex}/{progress.StyleCount} 款 · {progress.Current}/{progress.Total} 张";
                if (progress.CurrentFile.Length > 0) count += " · " + progress.CurrentFile;
                phaseText.Text = $"{phase} · {count}\n{progress.Message}";
                stopTask.Content = stopRequested ? "正在停止…" : "停止任务";
                stopTask.IsEnabled = busy && !stopRequested && !lifetime.IsCancellationRequested;
            });
        }

        // Shows the batch settings preview for the chosen scope, current style and staging target,
        // or a default supplier line when that preview is blank. The typed supplier wins over
        // plan.Supplier; with the filename option it shows 按文件名. When called from UpdateResults,
        // the next line there replaces this text with the selection summary.
        void UpdateBatchSummary()
        {
            if (batch == null || plan == null) return;
            var effectiveSupplier = batch.Supplier.SelectedIndex == 0
                ? (supplier.Text.Trim().Length > 0 ? supplier.Text.Trim() : plan.Supplier.Trim())
                : "按文件名";
            var scope = batch.Scope.SelectedIndex == 1 ? AIVideoStudio.Core.Services.SupplierImportBatchScope.SameGroup : AIVideoStudio.Core.Services.SupplierImportBatchScope.SingleStyle;
            var staging = batch.Staging.SelectedIndex switch
            {
                1 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Cloud,
                2 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Local,
                _ => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Global
            };
            var preview = AIVideoStudio.Core.Services.SupplierImportBatchSettings.Preview(plan, scope, current?.StyleNo, staging);
            summary.Text = string.IsNullOrWhiteSpace(preview)
                ? $"供应商默认：{(string.IsNullOrWhiteSpace(effectiveSupplier) ? "正常文件名" : "「" + effectiveSupplier + "」款")}"
                : preview;
        }

        // Redraws everything from the plan and the flags; each handler that changes the plan calls
        // it after SaveResults. It returns at once after close, so runs that outlive the dialog
        // leave its controls alone.
        void UpdateResults()
        {
            if (closed) return;
            batchToggle.IsEnabled = !busy;
            UpdateBatchSummary();
            dialog.CloseButtonText = busy ? "关闭窗口 · 后台继续" : "关闭";
            var selectedStyles = plan.Styles.Where(s => s.Selected && !s.Completed).ToArray();
            var selectedSummary = SupplierImportPolicy.Summarize(selectedStyles);
            summary.Text = SupplierImportPolicy.FormatSummary(selectedSummary);
            // Import needs an online, idle dialog and at least one selected, uncompleted style
            // with a selected cloud image. The button's style count only includes such styles,
            // while its image count comes from SupplierImportPolicy.Summarize.
            dialog.IsPrimaryButtonEnabled = !offline && !busy &&
                selectedStyles.Any(s => s.Images.Any(i => i.Selected && SupplierImportPolicy.IsCloud(i)));
            dialog.PrimaryButtonText =
                $"{(targetProductId == null ? "确认导入" : "确认补充")}（{selectedStyles.Count(s => s.Images.Any(i => i.Selected && SupplierImportPolicy.IsCloud(i)))} 款 / {selectedSummary.CloudCount} 张）";
            // Supplier, prefix and group fields lock while a run is going or once any style has a
            // product id, so these plan-wide values stay fixed for styles already tied to a
            // product.
            var hasTargetPackages = busy || plan.Styles.Any(s => s.ProductId.Length > 0);
            supplier.IsEnabled = prefix.IsEnabled = groupPicker.IsEnabled = groupName.IsEnabled = !hasTargetPackages;
            analyze.IsEnabled = !offline && !busy;
            all.IsEnabled = clear.IsEnabled = !busy;
            styles.IsEnabled = gallery.IsEnabled = attributes.IsEnabled = !busy;
            stopTask.Visibility = busy || latestProgress != null ? Visibility.Visible : Visibility.Collapsed;
            stopTask.Content = stopRequested ? "正在停止…" : "停止任务";
            stopTask.IsEnabled = busy && !stopRequested && !lifetime.IsCancellationRequested;
            // Setting IsChecked below raises Checked and Unchecked; the flag makes those handlers
            // return, so a redraw does not write selections back or call UpdateResults again.
            // finally lowers it even if a redraw throws.
            updatingChoices = true;
            try
            {
                foreach (var (style, (check, name, issue)) in styleItems)
                {
                    check.IsChecked = style.Selected;
                    name.Text = style.StyleNo;
                    // Row status: 已导入 when completed, else the style's error, else the counts of
                    // selected cloud images and of images whose destination is REVIEW.
                    issue.Text = style.Completed ? "已导入"
                        : style.Error.Length > 0 ? "未完成 · " + style.Error
                        : $"云端 {style.Images.Count(i => i.Selected && SupplierImportPolicy.IsCloud(i))} 张 · 待人工核对 {style.Images.Count(i => SupplierImportPolicy.Destination(i) == "REVIEW")} 张";
                    if (style.Error.Length > 0) issue.Foreground = errorBrush;
                    else issue.ClearValue(TextBlock.ForegroundProperty);
                }
                UpdateSelectAllState();
            }
            finally { updatingChoices = false; }
        }

        // Three-state select-all over filtered, uncompleted styles: false when none are selectable
        // or none are selected, true when all are, null otherwise. Example: 5 selectable with 2
        // selected gives null.
        void UpdateSelectAllState()
        {
            var selectable = FilteredStyles().Where(s => !s.Completed).ToArray();
            var selected = selectable.Count(s => s.Selected);
            selectAll.IsEnabled = !busy && selectable.Length > 0;
            selectAll.IsChecked = selectable.Length == 0 || selected == 0 ? false
                : selected == selectable.Length ? true : (bool?)null;
        }

        string ActiveDestination() => filter.SelectedIndex switch
        {
            1 => "ERROR",
            2 => "IMPORT",
            3 => "CLOUD",
            4 => "LOCAL",
            5 => "REVIEW",
            6 => "SKIP",
            _ => ""
        };
        // ERROR and IMPORT filter whole styles, so within a shown style every image passes; the
        // other codes keep only images whose SupplierImportPolicy.Destination equals the code.
        // Example: 本机 keeps only LOCAL images of the current style.
        bool MatchesFilter(SupplierImportImage image)
        {
            var destination = ActiveDestination();
            return destination.Length == 0 || destination == "ERROR" || destination == "IMPORT"
                || SupplierImportPolicy.Destination(image) == destination;
        }
        // Case-insensitive substring search over style number, name, category, product id and each
        // image's output name; an empty or blank query matches all.
        bool SearchMatches(SupplierImportStyle style)
        {
            var query = search.Text.Trim();
            if (query.Length == 0) return true;
            bool contains(string? value) => value?.Contains(query, StringComparison.OrdinalIgnoreCase) == true;
            if (contains(style.StyleNo) || contains(style.Name) || contains(style.Category) || contains(style.ProductId)) return true;
            return style.Images.Any(v => contains(v.OutputName));
        }
        // ERROR keeps styles with a style or image error; IMPORT keeps uncompleted styles with any
        // selected image; with any code set, a style with an image of that destination is kept
        // too. Search must match in every case.
        IEnumerable<SupplierImportStyle> FilteredStyles()
        {
            var destination = ActiveDestination();
            return plan.Styles.Where(style => SearchMatches(style) && (destination.Length == 0
                || destination == "ERROR" && (style.Error.Length > 0 || style.Images.Any(v => v.Error.Length > 0))
                || destination == "IMPORT" && !style.Completed && style.Images.Any(v => v.Selected)
                || style.Images.Any(v => SupplierImportPolicy.Destination(v) == destination)));
        }
        IEnumerable<SupplierImportBatchEntry> BatchEntries()
        {
            var targets = batch.Scope.SelectedIndex == 1 ? FilteredStyles()
                : current == null ? Enumerable.Empty<SupplierImportStyle>()
                : new[] { current };
            return targets.SelectMany(style => style.Images.Where(MatchesFilter).Select(image => new SupplierImportBatchEntry(style, image)));
        }
        // Hides rows of styles outside the filter without removing them, and refills the gallery
        // with the current style's matching image names; a hidden current style still fills the
        // gallery.
        void RefreshFilter()
        {
            var visible = FilteredStyles().ToHashSet();
            foreach (var (style, row) in rows)
                row.Visibility = visible.Contains(style) ? Visibility.Visible : Visibility.Collapsed;
            gallery.ItemsSource = current == null
                ? Array.Empty<string>()
                : current.Images.Where(MatchesFilter).Select(i => i.OutputName).ToArray();
        }

        // The plan is journaled once before any control is wired; if that fails, the source is
        // disposed and the exception reaches the caller, so no dialog opens without a journal.
        try { PersistResults(); } catch { lifetime.Dispose(); throw; }

        // One row per style: check box, style number and status. Tag links the row back to its
        // style for list selection, and both dictionaries key on the same style object.
        foreach (var style in plan.Styles)
        {
            var check = new CheckBox { MinWidth = 0 };
            var name = new TextBlock();
            var state = new TextBlock { FontSize = 11, Opacity = 0.78, TextWrapping = TextWrapping.WrapWholeWords };
            // User changes write the selection, save and redraw; programmatic changes during
            // UpdateResults are ignored through updatingChoices.
            check.Checked += (_, _) => { if (updatingChoices) return; style.Selected = true; SaveResults(); UpdateResults(); };
            check.Unchecked += (_, _) => { if (updatingChoices) return; style.Selected = false; SaveResults(); UpdateResults(); };
            var row = new StackPanel { Tag = style };
            row.Children.Add(check);
            row.Children.Add(name);
            row.Children.Add(state);
            styleItems[style] = (check, name, state);
            rows[style] = row;
            styles.Items.Add(row);
        }

        // Group items carry the group id in Tag; the picker starts on the plan's group, or on no
        // item when that id is not listed, for example after GroupId was cleared above.
        foreach (var group in _productGroups) groupPicker.Items.Add(new ComboBoxItem { Content = Text(group, "name"), Tag = Text(group, "group_id") });
        groupPicker.SelectedItem = groupPicker.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == plan.GroupId);
        // Choosing no item, or an item without an id, leaves an empty GroupId and sets PickGroup.
        groupPicker.SelectionChanged += (_, _) =>
        {
            var id = (groupPicker.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            plan.GroupId = id;
            plan.PickGroup = id.Length == 0;
            SaveResults();
        };
        // Prefix and supplier are committed on focus loss, not per keystroke. supplier also gets
        // OnLostFocus attached below, so both handlers run on it.
        prefix.LostFocus += (_, _) => { plan.Prefix = prefix.Text.Trim(); SaveResults(); UpdateResults(); };
        supplier.LostFocus += (_, _) => { plan.Supplier = supplier.Text.Trim(); SaveResults(); UpdateResults(); };
        // Checking select-all selects every uncompleted style in the plan, including styles hidden
        // by the filter, while its own state is computed from the filtered styles only.
        selectAll.Checked += (_, _) =>
        {
            if (updatingChoices) return;
            foreach (var v in plan.Styles.Where(v => !v.Completed)) v.Selected = true;
            SaveResults(); UpdateResults();
        };
        selectAll.Unchecked += (_, _) =>
        {
            // IsChecked=false is consumed by both an explicit user choice and
            // WinUI's null-to-false normalization. The latter must not erase
            // the restored default product selections.
            if (updatingChoices) return;
            foreach (var v in plan.Styles.Where(v => !v.Completed)) v.Selected = false;
            SaveResults(); UpdateResults();
        };
        // The toolbar buttons do the same as the select-all box, without the updatingChoices
        // check.
        all.Click += (_, _) =>
        {
            foreach (var v in plan.Styles.Where(v => !v.Completed)) v.Selected = true;
            SaveResults(); UpdateResults();
        };
        clear.Click += (_, _) =>
        {
            foreach (var v in plan.Styles.Where(v => !v.Completed)) v.Selected = false;
            SaveResults(); UpdateResults();
        };
        // Analysis and import run as the activity's one background job, under the account and server the dialog was
        // opened with. A stop ends the wait at once, and the job once the style it is on is done.
        var client = new CloudGarmentClient(Services.HttpClient, root, token);
        // Runs step for each selected, uncompleted style that chosen accepts, passing its 1-based
        // index and the count; the target list is fixed when the job starts. A step failure other
        // than cancellation is stored on that style and saved, and the loop goes on; cancellation,
        // including a boundary change before a style, ends the loop with the stopped message.
        // Nothing runs when offline, already busy or cancelled.
        async Task RunStylesAsync(Func<SupplierImportStyle, bool> chosen, Func<SupplierImportStyle, int, int, Task> step, string done)
        {
            if (offline || busy || lifetime.IsCancellationRequested) return;
            await activity.Run(async () =>
            {
                // busy is raised inside the job so the controls lock at once; the finally below
                // lowers it and, if the dialog already closed, disposes the source, because the
                // dispose at the end of this method is skipped while busy.
                busy = true; stopRequested = false; UpdateResults();
                try
                {
                    var targets = plan.Styles.Where(s => s.Selected && !s.Completed && chosen(s)).ToArray();
                    for (var index = 0; index < targets.Length && !stopRequested; index++)
                    {
                        ThrowIfBoundaryChanged();
                        try { await step(targets[index], index + 1, targets.Length); }
                        catch (Exception ex) when (ex is not OperationCanceledException) { targets[index].Error = ex.Message; SaveResults(); }
                        UpdateResults();
                    }
                    var failed = targets.Count(s => s.Error.Length > 0);
                    // Example: 5 targets with 2 failures reports "3 款完成，2 款未完成"; with no failures
                    // the message depends on whether a stop was asked for.
                    if (failed > 0) ReportError($"{targets.Length - failed} 款完成，{failed} 款未完成，请查看左侧失败原因。"); else ReportStatus(stopRequested ? "任务已停止，已保存进度。" : done);
                }
                catch (OperationCanceledException) { ReportStatus("任务已停止，已保存进度。"); }
                finally { busy = false; UpdateResults(); if (closed) lifetime.Dispose(); }
            });
            // The background dialog's 停止任务 ends the activity's wait; the job then stops once the style it is on is done.
            if (busy) { stopRequested = true; UpdateResults(); }
        }
        // Analysis targets styles not yet analyzed that have at least one image the policy can
        // analyze; progress feeds RenderProgress, and each save goes through SaveResults.
        analyze.Click += async (_, _) => await RunStylesAsync(s => !s.Analyzed && s.Images.Any(SupplierImportPolicy.IsAnalyzable), (style, index, count) =>
            SupplierImportRunner.AnalyzeWithProgressAsync(client, style, RenderProgress, SaveResults, lifetime.Token, index, count, plan.IsSingleProduct),
            "分类完成，请核对上传清单。尺码图仅保存原始资料，不自动转写；本机成品不上传。");
        // Ignored when idle or already stopping. activity.Stop ends the activity's wait, and
        // stopRequested ends the loop after the current style.
        stopTask.Click += (_, _) =>
        {
            if (!busy || stopRequested) return;
            stopRequested = true; activity.Status = "正在停止，已保存的进度会保留。"; activity.Stop(); UpdateResults();
        };
        // The import runs inside the dialog, which stays open to show it.
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            // Must be set before the first await: ContentDialog reads it when the handler first
            // returns control, and without it the dialog would close as the import starts.
            args.Cancel = true;
            // group is shared across steps: when no group id is set but a new group name is, the
            // first style creates the group and later styles reuse its id. Example: empty GroupId
            // and GroupName 秋季 make one CreateGroupAsync call for the whole run.
            var group = plan.GroupId is { Length: > 0 } id ? id : "";
            await RunStylesAsync(s => s.Images.Any(i => i.Selected && SupplierImportPolicy.IsCloud(i)), async (style, _, _) =>
            {
                if (group.Length == 0 && plan.GroupName is { Length: > 0 } name) group = Text(await client.CreateGroupAsync(name, lifetime.Token), "group_id");
                await SupplierImportRunner.ImportAsync(client, style, targetProductId, group, SaveResults, lifetime.Token);
            }, "导入完成，商品资料已保存到商品库。");
            // The product list is refreshed through RunAsync only when at least one style in the
            // plan is completed.
            if (plan.Styles.Any(s => s.Completed)) await RunAsync(RefreshAsync, false);
        };
        // Selectors save on SelectionChanged; the supplier and new-group text boxes save on
        // LostFocus. Both handlers rebuild BatchSettings from scratch.
        foreach (var controlToUpdate in new Control[] { batch.Scope, batch.Supplier, batch.FileSkill, batch.Vision, batch.Category, batch.Staging, supplier, groupName })
        {
            if (controlToUpdate is Selector selector) selector.SelectionChanged += OnSelectionChanged;
            else controlToUpdate.LostFocus += OnLostFocus;
        }
        // Rebuilds plan.BatchSettings from the current box indexes and saves. Category is stored
        // apart as its item text. The filename flag is copied only when the box has a definite
        // state. Supplier is blank when the filename option is chosen, else the typed text or,
        // when that is blank, plan.Supplier.
        void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (closed || sender is not Selector control) return;
            if (control == batch.Category && batch.Category.SelectedItem is string category)
            {
                plan.BatchCategory = category;
                SaveResults();
            }
            var scope = batch.Scope.SelectedIndex == 1
                ? AIVideoStudio.Core.Services.SupplierImportBatchScope.SameGroup
                : AIVideoStudio.Core.Services.SupplierImportBatchScope.SingleStyle;
            // FileSkill indexes map in list order: 0 始终采用 to AlwaysFromFile, 1 to RespectSpecific,
            // 2 to PreservationFirst, 3 to HighRisk.
            var skill = batch.FileSkill.SelectedIndex switch
            {
                1 => SkillFill.RespectSpecific,
                2 => SkillFill.PreservationFirst,
                3 => SkillFill.HighRisk,
                _ => SkillFill.AlwaysFromFile
            };
            var staging = batch.Staging.SelectedIndex switch
            {
                1 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Cloud,
                2 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Local,
                _ => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Global
            };
            plan.BatchSettings = new AIVideoStudio.Core.Services.SupplierImportBatchSettings
            {
                Scope = scope,
                Supplier = batch.Supplier.SelectedIndex == 0
                    ? (supplier.Text.Trim().Length > 0 ? supplier.Text.Trim() : plan.Supplier)
                    : "",
                FileSkill = skill,
                EnableVisionFill = batch.Vision.SelectedIndex == 0,
                Staging = staging
            };
            if (batch.Filenames.IsChecked.HasValue) plan.BatchSettings.ApplyFilenames = batch.Filenames.IsChecked.Value;
            SaveResults();
            UpdateBatchSummary();
        }
        // Same settings rebuild as OnSelectionChanged, plus committing the supplier text and, only
        // while the plan has neither a group id nor a group name, taking both from the picker and
        // the text box.
        void OnLostFocus(object? sender, RoutedEventArgs e)
        {
            if (closed) return;
            if (sender == supplier)
            {
                plan.Supplier = supplier.Text.Trim();
                SaveResults();
            }
            var scope = batch.Scope.SelectedIndex == 1 ? AIVideoStudio.Core.Services.SupplierImportBatchScope.SameGroup : AIVideoStudio.Core.Services.SupplierImportBatchScope.SingleStyle;
            var skill = batch.FileSkill.SelectedIndex switch
            {
                1 => SkillFill.RespectSpecific,
                2 => SkillFill.PreservationFirst,
                3 => SkillFill.HighRisk,
                _ => SkillFill.AlwaysFromFile
            };
            var staging = batch.Staging.SelectedIndex switch
            {
                1 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Cloud,
                2 => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Local,
                _ => AIVideoStudio.Core.Services.SupplierImportBatchStaging.Global
            };
            plan.BatchSettings = new AIVideoStudio.Core.Services.SupplierImportBatchSettings
            {
                Scope = scope,
                Supplier = batch.Supplier.SelectedIndex == 0
                    ? (supplier.Text.Trim().Length > 0 ? supplier.Text.Trim() : plan.Supplier)
                    : "",
                FileSkill = skill,
                EnableVisionFill = batch.Vision.SelectedIndex == 0,
                Staging = staging
            };
            if (batch.Filenames.IsChecked.HasValue) plan.BatchSettings.ApplyFilenames = batch.Filenames.IsChecked.Value;
            // The bitwise OR of the two lengths is zero only when both are empty or null. Example:
            // GroupId "" and GroupName 秋季 give 0|2 = 2, so the existing name is kept.
            if (((plan.GroupId?.Length ?? 0) | (plan.GroupName?.Length ?? 0)) == 0)
            {
                plan.GroupId = groupPicker.SelectedItem is ComboBoxItem i ? i.Tag?.ToString() : "";
                plan.GroupName = groupName.Text.Trim();
                // PickGroup is true only for an empty-string id; a null Tag leaves GroupId null
                // and PickGroup false.
                plan.PickGroup = plan.GroupId?.Length == 0;
            }
            SaveResults();
        }

        // Debounces search: each keystroke restarts a 250 ms one-shot timer, so typing FW2 quickly
        // refilters once, 250 ms after the last key.
        var searchTimer = DispatcherQueue.CreateTimer();
        searchTimer.Interval = TimeSpan.FromMilliseconds(250);
        searchTimer.IsRepeating = false;
        searchTimer.Tick += (_, _) => { if (!closed) { RefreshFilter(); UpdateResults(); } };
        filter.SelectionChanged += (_, _) =>
        {
            if (closed) return;
            RefreshFilter(); UpdateResults();
        };
        search.TextChanged += (_, _) => { if (!closed) { searchTimer.Stop(); searchTimer.Start(); } };
        // Only rows whose Tag holds a style change current; clearing the selection keeps the
        // previous style in the gallery.
        styles.SelectionChanged += (_, _) =>
        {
            if (styles.SelectedItem is FrameworkElement { Tag: SupplierImportStyle style })
            {
                current = style;
                RefreshFilter();
                UpdateResults();
            }
        };

        var commands = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        commands.Children.Add(analyze);
        commands.Children.Add(all);
        commands.Children.Add(clear);
        commands.Children.Add(batchToggle);
        var header = new StackPanel { Spacing = 6 };
        header.Children.Add(commands);
        header.Children.Add(summary);
        header.Children.Add(notice);
        var phaseRow = new StackPanel { Spacing = 6, Padding = new Thickness(0, 6, 0, 6) };
        phaseRow.Children.Add(phaseProgress);
        phaseRow.Children.Add(phaseText);
        phaseRow.Children.Add(stopTask);
        var pages = new StackPanel { Spacing = 8 };
        pages.Children.Add(attributes);
        pages.Children.Add(gallery);
        // Style list in an auto-width column on the left, batch options and gallery on the right.
        var body = new Grid { ColumnDefinitions = { new() { Width = GridLength.Auto }, new() } };
        body.Children.Add(styles);
        Grid.SetColumn(pages, 1); body.Children.Add(pages);
        Grid.SetRow(config, 0); Grid.SetRow(header, 1); Grid.SetRow(phaseRow, 2); Grid.SetRow(body, 3);
        panel.Children.Add(config); panel.Children.Add(header); panel.Children.Add(phaseRow); panel.Children.Add(body);
        dialog.Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel };

        void ToggleBatch(object _, RoutedEventArgs __)
        {
            attributes.Visibility = batchToggle.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        // After close, UpdateResults and RenderProgress leave the controls alone and UpdateStatus
        // sends messages to an InfoBar; the timer stops so a pending search does not redraw a
        // closed dialog.
        void CloseDialog(ContentDialog _, ContentDialogClosedEventArgs __)
        {
            closed = true; batchToggle.Click -= ToggleBatch;
            searchTimer.Stop();
            dialog.Closed -= CloseDialog;
        }
        dialog.Closed += CloseDialog;
        batchToggle.Click += ToggleBatch;

        // All handlers are wired, so user changes count from here; the first redraw fills rows and
        // buttons from the plan.
        updatingChoices = false;
        UpdateResults();
        // When the activity reported an error and plan.Total is zero or less, the error goes to
        // the notice and the dialog is not shown.
        if (!string.IsNullOrWhiteSpace(activity.Error) && plan.Total <= 0)
            UpdateStatus("识别未完成：" + activity.Error, error: true);
        else
        {
            // Selecting the first style with images raises the list's SelectionChanged, which sets
            // current and fills the gallery before the dialog shows.
            var first = plan.Styles.FirstOrDefault(v => v.Images.Count > 0);
            if (first != null) styles.SelectedItem = rows[first];
            // One ContentDialog at a time: the import opens once a progress dialog shown during the scan is gone.
            while (_supplierImportDialog is not null) await Task.Delay(100);
            // Returns when the dialog closes; a run may still be going at that point.
            await dialog.ShowAsync();
        }
        // If idle, the source ends with the dialog; otherwise the running job's finally disposes
        // it once it ends.
        if (!busy) lifetime.Dispose();
    }
}
