using System.Linq;
using System.Text.Json;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage
{
    private sealed partial class DesignLibraryDialog
    {
        internal Task<bool> ConfirmRecycleAsync(IReadOnlyList<JsonElement> items)
        {
            // Returns false right away while a confirmation is already showing, so a second
            // request never replaces the pending result. An empty list also gets false without
            // showing any dialog.
            if (confirmOpen || items.Count == 0) return Task.FromResult(false);
            var names = items.Select(ShortDesignName).ToArray();
            var detail = items.Count == 1 ? $"将把「{names[0]}」移入回收站。" : $"将把选中的 {items.Count} 个印花移入回收站。";
            // Only multi-item requests get a preview line. It lists at most three names. For
            // example, five items show three quoted names followed by a total of 5.
            var preview = items.Count <= 1 ? "" : string.Join("、", names.Take(3).Select(n => $"「{n}」")) + (names.Length > 3 ? $" 等 {names.Length} 个" : "");
            // Collects ids referenced by the current edit: every face's design plus the main
            // design. Blank ids are dropped so a design with no id never counts as in use.
            var draftIds = owner._faces.Values.Select(x => S(x.Design, "id")).Append(S(owner._design, "id")).Where(x => x.Length > 0).ToHashSet(StringComparer.Ordinal);
            var inUse = items.Count(x => draftIds.Contains(S(x, "id")));
            var title = Label("移入回收站？", 19);
            title.FontWeight = FontWeights.SemiBold;
            var icon = new Border { Width = 28, Height = 28, CornerRadius = new CornerRadius(14), Background = Ink(70, 40, 42), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "!", FontSize = 16, Foreground = Ink(244, 138, 138), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } };
            var cancel = new Button { Content = "取消", MinHeight = 36, MinWidth = 88 };
            var confirm = new Button { Content = "确认移入回收站", MinHeight = 36, MinWidth = 150, Foreground = Ink(246, 142, 142), BorderBrush = Ink(126, 56, 58), Background = Ink(56, 32, 34) };
            AutomationProperties.SetName(cancel, "取消移入回收站");
            AutomationProperties.SetName(confirm, "确认移入回收站");
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { cancel, confirm } };
            var stack = new StackPanel { Spacing = 12 };
            stack.Children.Add(Row((icon, -1), (title, 1)));
            stack.Children.Add(Label(detail, 14));
            if (preview.Length > 0) stack.Children.Add(Quiet(preview, 13));
            if (inUse > 0)
            {
                var warning = Label($"其中 {inUse} 个正在本次编辑中使用。移入后将清除该草稿的印花引用，需要重新选择素材。", 12);
                warning.Foreground = Ink(238, 178, 90);
                stack.Children.Add(new Border { Background = Ink(58, 44, 28), BorderBrush = Ink(110, 80, 40), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(10, 8, 10, 8), Child = warning });
            }
            stack.Children.Add(Quiet("可随时从“回收站”恢复；已开发的款式、生产包和商品快照不会改变。", 12));
            stack.Children.Add(actions);
            // The width is kept between 320 and 470. A 400-wide root gives min(470, 352) = 352,
            // and a 300-wide root is raised to 320.
            var panel = new Border { Background = Ink(34, 34, 38), BorderBrush = Ink(120, 58, 58), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20), MaxWidth = Math.Max(320, Math.Min(470, root.Width - 48)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Child = stack };
            // Focus goes to Cancel rather than Confirm, so pressing Enter on open does not
            // recycle. The check skips this if the dialog has already closed before Loaded fires.
            panel.Loaded += (_, _) => { if (confirmOpen) cancel.Focus(FocusState.Programmatic); };
            cancel.Click += (_, _) => CloseConfirm(false);
            confirm.Click += (_, _) => CloseConfirm(true);
            // RunContinuationsAsynchronously keeps the awaiting caller, such as the code that goes
            // on to recycle, from running inside the button Click handler that completes this
            // task.
            confirmResult = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            confirmLayer.Children.Clear();
            confirmLayer.Children.Add(panel);
            confirmOpen = true;
            // Blocks clicks on the page underneath while the overlay is open. ClosePreview turns
            // this back on for the preview layer.
            content.IsHitTestVisible = false;
            confirmLayer.Visibility = Visibility.Visible;
            return confirmResult.Task;
        }

        internal void ClosePreview()
        {
            if (!previewOpen) return;
            previewOpen = false;
            previewLayer.Visibility = Visibility.Collapsed;
            previewLayer.Children.Clear();
            content.IsHitTestVisible = true;
        }

        internal void OpenPreview(JsonElement design)
        {
            if (loading || confirmOpen || previewOpen) return;
            var name = DesignName(design);
            var prompt = P(design);
            var artworkId = S(prompt, "file_id");
            // The image size is kept between 140 and 460. A root 500 high gives 280.
            var size = Math.Max(140, Math.Min(460, root.Height - 220));
            var image = owner.Photo(artworkId, size);
            image.Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform;
            image.HorizontalAlignment = HorizontalAlignment.Center;
            var imageWell = new Border { Background = Ink(22, 22, 26), BorderBrush = Line, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8), Padding = new Thickness(10), Child = image };
            var title = Label(name, 18);
            title.FontWeight = FontWeights.SemiBold;
            title.TextWrapping = TextWrapping.Wrap;
            title.MaxLines = 2;
            var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
            meta.Children.Add(S(prompt, "generation_job_id").Length > 0 ? Pill("AI 生成", Accent, Ink(52, 46, 72)) : Pill("上传 / 处理稿", Muted, Ink(50, 50, 55)));
            if (modeIndex == 1) meta.Children.Add(Pill("回收站", Ink(238, 178, 90), Ink(58, 44, 28)));
            var close = BorderlessButton("关闭");
            var useDesign = new Button { Content = "使用此印花", MinHeight = 36, MinWidth = 128 };
            if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var primaryObject) &&
                primaryObject is Style primaryStyle) useDesign.Style = primaryStyle;
            useDesign.IsEnabled = owner._canDevelop;
            var preview = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { close, useDesign } };
            close.Click += (_, _) => ClosePreview();
            // The button is disabled for the duration of the action so repeated clicks cannot
            // start it twice. Afterwards it goes back to the develop permission rather than to
            // true.
            useDesign.Click += async (_, _) =>
            {
                useDesign.IsEnabled = false;
                try
                {
                    // Closes the preview before applying the design, so the overlay is gone while
                    // the placement runs.
                    ClosePreview();
                    await UseDesignInProjectionAsync(design);
                }
                finally { useDesign.IsEnabled = owner._canDevelop; }
            };
            var stack = new StackPanel { Spacing = 12 };
            stack.Children.Add(title);
            stack.Children.Add(meta);
            stack.Children.Add(imageWell);
            stack.Children.Add(Quiet("点击「使用此印花」直接放到衣服上；当前颜色未标定时，画布会要求先完成标定。", 11));
            stack.Children.Add(preview);
            var panel = new Border { Background = Ink(34, 34, 38), BorderBrush = Ink(92, 92, 100), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12), Padding = new Thickness(18), MaxWidth = Math.Max(320, Math.Min(760, root.Width - 48)),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Child = stack };
            previewLayer.Children.Clear();
            previewLayer.Children.Add(panel);
            previewOpen = true;
            content.IsHitTestVisible = false;
            previewLayer.Visibility = Visibility.Visible;
        }

        // A second copy of the preview's 关闭 handler, which the preview hooks inline (close.Click above).
#if false
        internal void ClosePreview_Click(object sender, RoutedEventArgs e) => ClosePreview();
#endif

        /// <summary>
        /// Ids are processed one after another. Only the last response is kept for draft cleanup.
        /// An HTTP error stops the remaining ids and is shown in the status bar.
        /// </summary>
        internal async Task ActOnAsync(string[] ids, bool restore)
        {
            loading = true;
            JsonElement? pulled = null;
            try
            {
                foreach (var id in ids) pulled = await StudioPlatformClient.DeleteLearningDesignAsync(id, restore);
            }
            catch (StudioHttpException ex) { ShowStatus(ex.DisplayMessage, InfoBarSeverity.Error); }
            finally { loading = false; RefreshControls(); }
            // Draft cleanup, the selection reset and the reload happen even after a failed call,
            // so the list reflects whatever the server actually changed.
            if (pulled is { } cleaned) ApplyCleanupToDrafts(cleaned);
            selected.Clear();
            // Goes back to the first page, because removed items shift later pages.
            offset = 0;
            await LoadAsync();
        }

        internal void RenderRows()
        {
            rows.Children.Clear();
            rowChecks.Clear();
            rowCards.Clear();
            // The same in-use set that ConfirmRecycleAsync builds, used here to tag rows.
            var inUse = owner._faces.Values.Select(x => S(x.Design, "id")).Append(S(owner._design, "id")).Where(x => x.Length > 0).ToHashSet(StringComparer.Ordinal);
            foreach (var design in pageItems)
            {
                var id = S(design, "id");
                // Records each rendered design so batch recycling can look up full items by id.
                known[id] = design;
                var prompt = P(design);
                var name = DesignName(design);
                var check = new CheckBox { IsChecked = selected.Contains(id), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 2, 0), MinWidth = 0 };
                AutomationProperties.SetName(check, $"选择印花 {name}");
                var title = Label(name, 15);
                title.FontWeight = FontWeights.SemiBold;
                title.TextWrapping = TextWrapping.Wrap;
                title.TextTrimming = TextTrimming.CharacterEllipsis;
                title.MaxLines = 2;
                var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
                meta.Children.Add(S(prompt, "generation_job_id").Length > 0 ? Pill("AI 生成", Accent, Ink(52, 46, 72)) : Pill("上传 / 处理稿", Muted, Ink(50, 50, 55)));
                if (modeIndex == 1) meta.Children.Add(Pill("回收站", Ink(238, 178, 90), Ink(58, 44, 28)));
                if (inUse.Contains(id)) meta.Children.Add(Pill("本次编辑使用中", Ink(238, 178, 90), Ink(58, 44, 28)));
                var info = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center, Children = { title, meta } };
                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
                if (modeIndex == 1)
                {
                    var restore = BorderlessButton("恢复");
                    restore.Foreground = Accent; restore.IsEnabled = owner._canDevelop;
                    restore.Click += async (_, _) => await ActOnAsync(new[] { id }, true);
                    actions.Children.Add(restore);
                }
                else
                {
                    var use = BorderlessButton("选用");
                    use.Foreground = Accent; use.IsEnabled = owner._canDevelop;
                    use.Click += async (_, _) => await UseDesignInProjectionAsync(design);
                    var trash = BorderlessButton("移入回收站");
                    trash.Foreground = Ink(238, 126, 126); trash.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent); trash.BorderThickness = new Thickness(0);
                    trash.IsEnabled = owner._canDevelop;
                    ToolTipService.SetToolTip(trash, "移入回收站，可随时恢复");
                    // Recycling a single row asks for confirmation with just that design, so the
                    // in-use warning is still computed for it.
                    trash.Click += async (_, _) => { if (await ConfirmRecycleAsync(new[] { design })) await ActOnAsync(new[] { id }, false); };
                    actions.Children.Add(use); actions.Children.Add(trash);
                }
                var previewButton = new Button
                {
                    Content = Thumbnail(S(prompt, "file_id")), Padding = new Thickness(0),
                    Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new Thickness(0),
                    MinWidth = 0, MinHeight = 0, HorizontalAlignment = HorizontalAlignment.Left
                };
                ToolTipService.SetToolTip(previewButton, "点击放大预览");
                previewButton.Click += (_, _) => OpenPreview(design);
                var card = SurfaceCard(Row((check, -1), (previewButton, -1), (info, 1), (actions, -1)), 12);
                card.MinHeight = 92;
                var hasSelection = selected.Contains(id);
                card.BorderBrush = hasSelection ? Accent : Line; card.BorderThickness = new Thickness(hasSelection ? 1.5 : 1);
                card.Background = hasSelection ? Ink(50, 46, 60) : Surface;
                rowChecks[id] = check; rowCards[id] = card;
                // Refuses to check a box once the batch limit is reached by reverting it. Because
                // the box is reverted, Unchecked fires, which removes an id that was never added,
                // and that is harmless.
                check.Checked += (_, _) => { if (selected.Count >= MaxBatchSize) { check.IsChecked = false; return; } selected.Add(id); UpdateSelectionVisuals(); };
                check.Unchecked += (_, _) => { selected.Remove(id); UpdateSelectionVisuals(); };
                rows.Children.Add(card);
            }
            if (pageItems.Length == 0) rows.Children.Add(EmptyState());
        }

        internal async Task LoadAsync()
        {
            if (loading) return;
            loading = true;
            RefreshControls();
            try
            {
                var page = await StudioPlatformClient.ListLearningDesignsPageAsync(modeIndex == 1, offset, PageSize);
                // Uses the server's "total" when it is an int. Otherwise the count falls back to
                // the number of designs on this page.
                _total = int.TryParse(page.TryGetProperty("total", out var value) && value.TryGetInt32(out var parsed) ? parsed.ToString() : null, out var remote) ? remote : page.GetProperty("designs").GetArrayLength();
                pageItems = Enumerable.Range(0, page.GetProperty("designs").GetArrayLength()).Select(i => page.GetProperty("designs")[i]).ToArray();
                // While an overlay is open, the rows are not rebuilt under it. The preview is
                // closed and `known` is refreshed so a pending confirmation can still resolve its
                // items.
                if (confirmOpen || previewOpen)
                {
                    ClosePreview();
                    foreach (var design in pageItems) known[S(design, "id")] = design;
                    return;
                }
                // The selection is trimmed to ids present on the loaded page. `known` is cleared
                // and then refilled by RenderRows.
                selected.IntersectWith(Enumerable.Range(0, page.GetProperty("designs").GetArrayLength()).Select(i => S(page.GetProperty("designs")[i], "id")));
                known.Clear(); RenderRows(); await UpdatePageControlsAsync(); UpdateSelectionVisuals();
            }
            catch (Exception ex) { ShowStatus(ex.Message, InfoBarSeverity.Error); } finally { loading = false; }
        }

        internal void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            if (loading) return;
            selected.Clear();
            UpdateSelectionVisuals();
            RefreshControls();
        }

        internal void SelectPage_Click(object sender, RoutedEventArgs e)
        {
            if (loading) return;
            var limited = false;
            // Stops adding ids at 100 and warns the user. Ids that are already selected are not
            // counted twice, because `selected` is a set.
            foreach (var item in pageItems)
                if (selected.Count >= 100) { limited = true; break; }
                else selected.Add(S(item, "id"));
            if (limited) ShowStatus("每批最多选择 100 个印花。", InfoBarSeverity.Warning);
            UpdateSelectionVisuals();
            RefreshControls();
        }

        internal async void RecycleSelected_Click(object sender, RoutedEventArgs e)
        {
            if (loading || selected.Count == 0) return;
            // The ids are copied before awaiting, because the reload clears `selected`.
            var ids = selected.ToArray();
            // In the recycle bin, the bulk action restores without asking for confirmation.
            if (modeIndex == 1) { await ActOnAsync(ids, true); return; }
            var items = ids.Select(id => known.TryGetValue(id, out var design) ? design : default).ToArray();
            if (await ConfirmRecycleAsync(items)) await ActOnAsync(ids, false);
        }

        internal async Task SetModeAsync(int index)
        {
            // Switching modes is ignored during a load and when the mode is already active.
            // Selection, known items and the offset all reset because they belong to the other
            // list.
            if (loading || modeIndex == index) return;
            modeIndex = index; selected.Clear(); known.Clear(); offset = 0; ShowStatus("", InfoBarSeverity.Informational);
            RefreshControls(); await LoadAsync();
        }

        internal async void ModeMine_Click(object sender, RoutedEventArgs e) { await SetModeAsync(0); }
        internal async void ModeTrash_Click(object sender, RoutedEventArgs e) { await SetModeAsync(1); }
    }
}
