/*
 * Handles events for the supplier import dialog: a paged image gallery with batch editing and
 * undo, style filtering and selection, AI analysis and import runs, and a layout that adapts to
 * window size. The handlers share state kept on the enclosing scope: the batch object (selected
 * images, last applied changes, rendering flag), the page index, the current style, and the busy,
 * stopRequested, updatingChoices and closed flags. Handlers that change the plan call SaveResults
 * and then redraw through RenderStyles, ShowPage, UpdateBatch or UpdateResults. Analysis and
 * import run inside importScope.activity.Run, and several handlers return early while busy is set.
 */
using System;
using System.Linq;
using System.Text.Json;
using AIVideoStudio.Core.Services;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class ImportDialogScope
    {
        internal void Gallery_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // IsChecked is a nullable bool, so an indeterminate toggle counts as off.
            if (batch.Rendering || batchToggle.IsChecked != true) return;
            batch.Rendering = true;
            try
            {
                foreach (StackPanel removed in args.RemovedItems.OfType<StackPanel>())
                {
                    if (removed.Tag is SupplierImportBatchEntry entry) batch.Selected.Remove(entry.Image);
                }
                foreach (StackPanel added in args.AddedItems.OfType<StackPanel>())
                {
                    // Images that cannot be batch edited are deselected again, so clicking them
                    // never puts them into the batch selection.
                    if (added.Tag is SupplierImportBatchEntry entry && SupplierImportBatchEdit.CanEdit(entry))
                    {
                        batch.Selected.Add(entry.Image);
                    }
                    else
                    {
                        gallery.SelectedItems.Remove(added);
                    }
                }
            }
            finally
            {
                // The flag is reset before UpdateBatch runs, so UpdateBatch runs as a normal refresh rather than
                // inside the guarded block.
                batch.Rendering = false;
                UpdateBatch();
            }
        }

        internal void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new filter clears the selection and returns to the first page, so no image outside
            // the new filter stays selected.
            batch.Selected.Clear(); page = 0; ShowPage();
        }

        internal void SelectEditable_Click(object sender, RoutedEventArgs e)
        {
            // Adds every editable entry from BatchEntries, not just those on the current page, and
            // then ShowPage redraws the gallery to match.
            foreach (SupplierImportBatchEntry entry in BatchEntries().Where(SupplierImportBatchEdit.CanEdit)) batch.Selected.Add(entry.Image);
            ShowPage();
        }

        internal void ClearSelected_Click(object sender, RoutedEventArgs e)
        {
            batch.Selected.Clear(); ShowPage();
        }

        /// <summary>
        /// Every batch value control only refreshes the batch panel; nothing is applied until
        /// ApplyBatch_Click runs.
        /// </summary>
        internal void Choice_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateBatch();
        internal void Choice_Checked(object sender, RoutedEventArgs e) => UpdateBatch();
        internal void Choice_Unchecked(object sender, RoutedEventArgs e) => UpdateBatch();
        internal void Choice_TextChanged(object sender, TextChangedEventArgs e) => UpdateBatch();

        internal void ApplyBatch_Click(object sender, RoutedEventArgs e)
        {
            if (busy) return;
            try
            {
                // If the boundary check throws, the catch reports the message and no edit is
                // applied.
                importScope.ThrowIfBoundaryChanged();
                // Pairs each selected image with its style, in plan order. For example, if style A
                // has a1 and a2, style B has b1, and a2 and b1 are selected, the result is
                // [(A,a2),(B,b1)].
                SupplierImportBatchEntry[] entries = plan.Styles
                    .SelectMany(style => style.Images
                        .Where(batch.Selected.Contains)
                        .Select(image => new SupplierImportBatchEntry(style, image)))
                    .ToArray();
                // Replaces any earlier change list, so only the most recent batch can be undone.
                batch.Changes = SupplierImportBatchEdit.Apply(entries, batch.Values(kinds));
                foreach (SupplierImportBatchChange change in batch.Changes)
                {
                    // A style with several changed images has its error cleared once per image,
                    // which leaves the same result.
                    change.Entry.Style.Error = "";
                }
                SaveResults();
                // The count is taken from the change list, because the selection is cleared on the
                // next line.
                int changed = batch.Changes.Count;
                batch.Selected.Clear();
                page = 0;
                RenderStyles(current);
                ShowPage();
                ReportStatus($"已批量修改 {changed} 张图片；是否导入的勾选保持原样。可撤销本次修改。");
            }
            catch (Exception ex) { ReportError(ex.Message); }
        }

        internal void UndoBatch_Click(object sender, RoutedEventArgs e)
        {
            if (busy) return;
            try
            {
                importScope.ThrowIfBoundaryChanged();
                // Restore returns how many images it reverted. Emptying Changes afterwards means a
                // second undo has nothing from this batch to reapply.
                int restored = SupplierImportBatchEdit.Restore(batch.Changes);
                batch.Changes = Array.Empty<SupplierImportBatchChange>();
                SaveResults();
                page = 0;
                RenderStyles(current);
                ShowPage();
                ReportStatus($"已撤销 {restored} 张图片的批量修改；之后手动修改的字段保持原样。");
            }
            catch (Exception ex) { ReportError(ex.Message); }
        }

        internal void Styles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection events raised while the style list is being filled in code.
            if (updatingChoices) return;
            // current becomes null when nothing is selected or the item's Tag is not a style.
            current = (styles.SelectedItem as ListViewItem)?.Tag as SupplierImportStyle;
            page = 0;
            ShowPage();
        }

        /// <summary>
        /// The page is only moved by one here; ShowPage is relied on to handle the value if it falls out
        /// of range.
        /// </summary>
        internal void PreviousPage_Click(object sender, RoutedEventArgs e) { page--; ShowPage(); }
        internal void NextPage_Click(object sender, RoutedEventArgs e) { page++; ShowPage(); }

        internal void Kind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A kind change redraws the style list from page 0 with an empty batch selection.
            batch.Selected.Clear(); page = 0; RenderStyles(current);
        }

        internal void SearchTimer_Tick(DispatcherQueueTimer sender, object e)
        {
            batch.Selected.Clear(); page = 0; RenderStyles(current);
        }

        internal void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Restarting the timer on every keystroke debounces the search, so SearchTimer_Tick
            // runs only once typing pauses for the timer's interval.
            searchTimer.Stop();
            searchTimer.Start();
        }

        internal void Supplier_TextChanged(object sender, TextChangedEventArgs e)
        {
            plan.Supplier = supplier.Text.Trim();
            // Any change to supplier, prefix or group resets every style's exact target to the new
            // batch defaults, which discards targets set for individual styles.
            foreach (SupplierImportStyle style in plan.Styles) importScope.ResetExactTargetToBatchDefaults(style);
            SaveResults();
        }

        internal void Prefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            plan.Prefix = prefix.Text.Trim();
            foreach (SupplierImportStyle style in plan.Styles) importScope.ResetExactTargetToBatchDefaults(style);
            SaveResults();
        }

        internal void GroupPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both the "NEW" tag and an empty selection give an empty GroupId, and an empty
            // GroupId shows the box for naming a new group.
            string selectedGroup = (groupPicker.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            plan.GroupId = selectedGroup == "NEW" ? "" : selectedGroup;
            foreach (SupplierImportStyle style in plan.Styles) importScope.ResetExactTargetToBatchDefaults(style);
            groupName.Visibility = plan.GroupId.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            SaveResults();
        }

        internal void SelectAllStyles_Click(object sender, RoutedEventArgs e)
        {
            // Selects only unfinished styles within the current filter and deselects completed
            // ones; styles outside the filter are left as they are.
            foreach (SupplierImportStyle style in FilteredStyles()) style.Selected = !style.Completed;
            SaveResults(); UpdateResults();
        }

        internal void ClearStyles_Click(object sender, RoutedEventArgs e)
        {
            foreach (SupplierImportStyle style in FilteredStyles()) style.Selected = false;
            SaveResults(); UpdateResults();
        }

        internal void ToggleStyles_Click(object sender, RoutedEventArgs e)
        {
            if (busy || updatingChoices) return;
            SupplierImportStyle[] available = FilteredStyles().Where(s => !s.Completed).ToArray();
            // Selects all available styles unless every one is already selected. For example, with
            // 3 available and 2 selected, All is false, so the target is true and all 3 end up
            // selected. With none available, the loop does nothing.
            bool targetSelected = available.Length == 0 || !available.All(s => s.Selected);
            foreach (SupplierImportStyle style in available) style.Selected = targetSelected;
            SaveResults(); UpdateResults();
        }

        internal void StopTask_Click(object sender, RoutedEventArgs e)
        {
            // Acts only during a run and only once per run; disabling the button blocks a second
            // request.
            if (!busy || stopRequested) return;
            stopRequested = true;
            stopTask.Content = "正在停止…"; stopTask.IsEnabled = false;
            importScope.activity.Status = "正在停止，已保存的进度会保留。"; importScope.activity.Stop();
        }

        internal async void Analyze_Click(object sender, RoutedEventArgs e)
        {
            if (importScope.offline || busy || importScope.lifetime.IsCancellationRequested) return;
            SupplierImportActivity activity = importScope.activity;
            await activity.Run(async () =>
            {
                busy = true; stopRequested = false; UpdateResults();
                try
                {
                    // Skips styles that are already analyzed or have no analyzable image, so
                    // running again continues where an earlier run stopped.
                    SupplierImportStyle[] analysisStyles = plan.Styles
                        .Where(s => s.Selected && !s.Completed && !s.Analyzed
                            && s.Images.Any(SupplierImportPolicy.IsAnalyzable)).ToArray();
                    RenderProgress(new SupplierImportProgress(SupplierImportProgressPhase.Connecting,
                        "", 0, analysisStyles.Length, 0, 0, "", "正在准备 AI 分类…", false));
                    for (int styleIndex = 0; styleIndex < analysisStyles.Length; styleIndex++)
                    {
                        SupplierImportStyle style = analysisStyles[styleIndex];
                        try
                        {
                            // The style index is passed as 1-based for progress display, for
                            // example style 2 of 5.
                            await SupplierImportRunner.AnalyzeWithProgressAsync(client, style,
                                RenderProgress, SaveResults, importScope.lifetime.Token,
                                styleIndex + 1, analysisStyles.Length, plan.IsSingleProduct);
                            importScope.ThrowIfBoundaryChanged();
                        }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex) { style.Error = ex.Message; SaveResults(); }
                        UpdateResults();
                    }
                    // Counts every selected unfinished style, including those skipped for lacking
                    // analyzable images. For example, 5 attempted with 3 analyzed reports 3
                    // succeeded and 2 incomplete, and flags the status as a problem.
                    SupplierImportStyle[] attempted = plan.Styles.Where(s => s.Selected && !s.Completed).ToArray();
                    int incomplete = attempted.Count(s => !s.Analyzed);
                    UpdateStatus(incomplete <= 0
                        ? "分类完成，请核对上传清单。尺码图仅保存原始资料，不自动转写；本机成品不上传。"
                        : $"识别未全部完成：{attempted.Count(s => s.Analyzed)} 款成功，{incomplete} 款未完成。请查看左侧失败原因，重新识别所选款；尚未导入商品资料。", incomplete > 0);
                }
                catch (OperationCanceledException) { ReportStatus("识别已停止，已保存进度；重新选择原目录可继续。"); }
                finally { busy = false; try { RenderStyles(current); } finally { UpdateResults(); } }
            });
        }

        internal async void Import_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling the button click keeps the dialog open, so the import runs and shows its
            // progress inside it.
            args.Cancel = true;
            if (importScope.offline || busy || importScope.lifetime.IsCancellationRequested) return;
            await importScope.activity.Run(ImportSelectedAsync);
        }

        /// <summary>
        /// Compares the group's "name" field with the trimmed input, with exact case.
        /// </summary>
        internal bool IsSameGroupName(JsonElement group) => Text(group, "name") == groupName.Text.Trim();

        internal void Dialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            // Reopening clears closed so resizing resumes, and replays the last progress so a run
            // still going in the background shows its current state.
            closed = false;
            ShowPage();
            UpdateResults();
            if (latestProgress is not null) RenderProgress(latestProgress);
        }

        internal void Dialog_Closed(ContentDialog sender, ContentDialogClosedEventArgs e)
        {
            closed = true;
            // Closing during a run posts the current status on the page so the user knows work
            // continues.
            if (busy) importScope.page.Message(importScope.activity.Status + " · 后台运行中，可点「批量导入」查看原窗口进度。", InfoBarSeverity.Informational);
        }

        internal void ResizeLayout()
        {
            // Width is the window width minus 120, clamped to 280–1050; for example, a 900-wide
            // window gives 780, which is at least 700 and so not narrow. Height is the window
            // height minus 270, clamped to 160–600.
            panel.Width = Math.Max(280, Math.Min(1050, importScope.page.XamlRoot.Size.Width - 120));
            panel.Height = Math.Max(160, Math.Min(600, importScope.page.XamlRoot.Size.Height - 270));
            bool narrow = panel.Width < 700;
            panel.RowSpacing = narrow ? 6 : 10;
            notice.MaxLines = 1;
            summary.MaxLines = 2;
            config.ColumnDefinitions.Clear();
            config.RowDefinitions.Clear();
            int cols = narrow ? 2 : 4;
            for (int i = 0; i < cols; i++) config.ColumnDefinitions.Add(new ColumnDefinition());
            config.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (narrow) config.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Places config children row by row. With 4 children, a narrow layout gives a 2×2 grid
            // and a wide layout one row of 4.
            for (int i = 0; i < config.Children.Count; i++)
            {
                Grid.SetColumn((FrameworkElement)config.Children[i], i % cols);
                Grid.SetRow((FrameworkElement)config.Children[i], i / cols);
            }
            config.RowSpacing = 8;
            body.ColumnDefinitions.Clear();
            body.RowDefinitions.Clear();
            // A narrow layout stacks a 48-high style strip above the right pane; a wide layout
            // puts a 210-wide column beside it.
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = narrow ? new GridLength(1, GridUnitType.Star) : new GridLength(210) });
            if (!narrow) body.ColumnDefinitions.Add(new ColumnDefinition());
            body.RowDefinitions.Add(new RowDefinition { Height = narrow ? new GridLength(48) : new GridLength(1, GridUnitType.Star) });
            if (narrow) body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(right, narrow ? 0 : 1);
            Grid.SetRow(right, narrow ? 1 : 0);
            body.RowSpacing = narrow ? 8 : 0;
            // On windows shorter than 700, both expanders are collapsed to leave room for the
            // gallery.
            if (importScope.page.XamlRoot.Size.Height < 700)
            {
                sourceSettings.IsExpanded = false; attributes.IsExpanded = false;
            }
            dialog.Resources["ContentDialogMaxWidth"] = Math.Min(1150, importScope.page.XamlRoot.Size.Width - 32);
            dialog.Resources["ContentDialogMaxHeight"] = Math.Max(300, importScope.page.XamlRoot.Size.Height - 32);
        }

        internal void Panel_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Skips layout work while the dialog is closed; Dialog_Opened refreshes the view when
            // it reopens.
            if (!closed) ResizeLayout();
        }
    }
}
