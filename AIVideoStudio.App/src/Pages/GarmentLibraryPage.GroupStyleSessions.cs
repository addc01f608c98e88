using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private sealed partial class GroupStyleApplyScope
    {
        public async Task RunGroupStyleDialogAsync()
        {
            CheckIdentity();
            await page.LoadProductGroupsAsync();
            var gp = new StackPanel { Spacing = 12 };
            var group = new ComboBox { Header = "选择一个商品分组", HorizontalAlignment = HorizontalAlignment.Stretch }; gp.Children.Add(group);
            foreach (var x in page._productGroups) group.Items.Add(new ComboBoxItem { Content = Text(x, "name"), Tag = Text(x, "group_id") });
            // With no groups there is nothing to apply to, so the flow stops before any dialog
            // opens.
            if (group.Items.Count == 0) { page.Message("请先建立商品分组。", InfoBarSeverity.Informational); return; }
            group.SelectedIndex = 0;
            var existing = new ComboBox { Header = "已有相同来源风格的搭配图", HorizontalAlignment = HorizontalAlignment.Stretch };
            existing.Items.Add(new ComboBoxItem { Content = "跳过已生成（默认）", Tag = "SKIP" }); existing.Items.Add(new ComboBoxItem { Content = "已有的再生成一张，保留旧图", Tag = "REGENERATE" }); existing.SelectedIndex = 0;
            // Only index 1 maps to MALE; any other selection, including none, defaults to FEMALE.
            var gender = page.StylingGender.SelectedIndex == 1 ? "MALE" : "FEMALE";
            var personSelector = new BatchPersonSelector(gender, false, null, false); gp.Children.Add(personSelector.Panel);
            gp.Children.Add(existing);
            gp.Children.Add(new TextBlock { Text = "始终跳过当前商品。处理中或结果待确认的相同来源风格任务也会跳过。", TextWrapping = TextWrapping.Wrap });
            var first = page.ProductDialog("应用到商品分组", gp, "查看商品和费用");
            // Only the secondary button moves on to the item and cost review; any other result
            // cancels.
            if (await personSelector.ShowAsync(first, CheckIdentity) != ContentDialogResult.Secondary) return;
            CheckIdentity();
            var session = new GroupStyleDialogSession { context = this, groupId = ((group.SelectedItem as ComboBoxItem)!.Tag!.ToString()), selectedPolicy = ((existing.SelectedItem as ComboBoxItem)!.Tag!.ToString()), selectedGender = personSelector.Gender, selectedModel = personSelector.Model };
            session.preview = await identity.DispatchAsync(page._scope, session.PreviewAsync);
            CheckIdentity();
            var chosen = new HashSet<string>(StringComparer.Ordinal);
            var selectionDialog = page.CreateGroupSelectionDialog(session.preview, chosen, false, 0);
            if (await selectionDialog.ShowAsync().AsTask() != ContentDialogResult.Secondary) return;
            CheckIdentity();
            // Ordinal sort gives a stable id order regardless of click order, so the journaled
            // selection and the confirm request list the same ids in the same sequence.
            session.selectedIds = [.. chosen.OrderBy(id => id, StringComparer.Ordinal)];
            // An empty selection ends the flow with nothing journaled or charged.
            if (session.selectedIds.Length == 0) return;
            var previewCount = session.selectedIds.Length;
            // Cost is 50 cents per selected item, e.g. 3 items give 150; checked makes an overflow
            // throw instead of wrapping to a wrong charge.
            var previewCost = checked(previewCount * 50);
            session.batch = Guid.NewGuid().ToString();
            originalToken.ThrowIfCancellationRequested();
            // Re-checks that the login scope captured at start is still current just before
            // anything is journaled or charged; a change aborts rather than confirming under a
            // different identity.
            if (originalScope != page._scope)
                throw new InvalidOperationException("登录身份已变化，请刷新后重新预览。");
            // The journal stores the preview as returned plus the user's selection and cost, so
            // recovery sees both what was offered and what was confirmed.
            var selectedJson = JsonNode.Parse(session.preview.GetRawText())!.AsObject();
            selectedJson["selected_garment_ids"] = JsonSerializer.SerializeToNode(session.selectedIds);
            selectedJson["generate_count"] = previewCount;
            selectedJson["cost_cent"] = previewCost;
            // Items the preview would generate but the user unticked, e.g. a preview count of 10
            // with 7 chosen records 3.
            selectedJson["user_skipped"] = GroupCount(session.preview, "generate_count") - previewCount;
            // The batch is journaled before the paid confirm is sent, so a confirm that fails or
            // times out still leaves a record to recover from instead of inviting a second paid
            // submission.
            journal.Save(session.batch, JsonSerializer.SerializeToElement(selectedJson));
            try
            {
                CheckIdentity(); await identity.DispatchAsync(page._scope, session.ConfirmAsync);
                // The journal entry is acknowledged only after confirm returns; any exception
                // above leaves it unacknowledged and recoverable from the group batch history.
                CheckIdentity(); journal.Acknowledge(session.batch);
                page.Message($"分组批次已提交：{previewCount}张 · {previewCost}分。可在「分组生成记录」续查与单独重试失败项。", InfoBarSeverity.Informational);
            }
            catch (Exception ex) { page.Message(ex.Message + " 如提交结果待确认，请打开「分组生成记录」恢复原批次，不要再次确认生成。", InfoBarSeverity.Warning); }
        }
    }

    private sealed class GroupStyleDialogSession
    {
        public string? groupId;
        public string? selectedPolicy;
        public string? selectedGender;
        public CloudGarmentClient.BoardModelReference? selectedModel;
        public string? batch;
        public JsonElement preview;
        public string[]? selectedIds;
        public GroupStyleApplyScope context = null!;

        public Task<JsonElement> PreviewAsync(CancellationToken ct) =>
            context.client.PreviewGroupStyleWithPersonAsync(context.source, context.board!, groupId!, selectedPolicy!, selectedGender, selectedModel, ct);

        public Task<JsonElement> ConfirmAsync(CancellationToken ct) =>
            context.client.ConfirmSelectedGroupStyleWithPersonAsync(context.source, context.board!, groupId!, selectedPolicy!, batch!, Text(preview, "fingerprint"), selectedIds!, selectedGender, selectedModel, ct);
    }

    private sealed class GroupStyleCoverDialog
    {
        public TextBlock totals = null!;
        public bool continuation;
        public HashSet<string> chosen = null!;
        public ContentDialog dialog = null!;
        public Button all = null!;
        public List<CheckBox> eligible = null!;
        public Button clear = null!;
        public GarmentLibraryPage page = null!;
        public CancellationTokenSource? coverLifetime;
        public SemaphoreSlim? coverGate;
        public List<Task> coverTasks = null!;
        public List<Func<Task>> coverStarts = null!;
        public Microsoft.UI.Dispatching.DispatcherQueue? coverDispatcher;
        public Microsoft.UI.Dispatching.DispatcherQueueHandler coverDisposeHandler = null!;
        public Func<Task, bool> coverCompletionRelay = null!;

        public void UpdateFooter()
        {
            // The footer shows 0.5 yuan per item, matching the 50 cents charged per item at
            // confirm.
            totals.Text = continuation ? $"重试 {chosen.Count} 个失败颜色 · 本次合计 ¥{chosen.Count * .5M:0.00}" : $"已勾选 {chosen.Count} 个 · 生成 {chosen.Count} 张 · 合计 ¥{chosen.Count * .5M:0.00}";
            dialog.SecondaryButtonText = continuation ? $"确认重试 {chosen.Count} 张 · ¥{chosen.Count * .5M:0.00}" : $"确认生成 {chosen.Count} 张 · ¥{chosen.Count * .5M:0.00}";
            // Confirming needs at least one item.
            dialog.IsSecondaryButtonEnabled = chosen.Count > 0;
            // Select-all is enabled only while some eligible items remain unticked.
            all.IsEnabled = chosen.Count < eligible.Count;
            clear.IsEnabled = chosen.Count > 0;
        }

        public void AllButton_Click(object sender, RoutedEventArgs e) { foreach (var c in eligible) c.IsChecked = true; }
        public void ClearButton_Click(object sender, RoutedEventArgs e) { foreach (var c in eligible) c.IsChecked = false; }

        public void Dialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            // Opened can fire again for the same dialog; cover loads are started only once, while
            // the task list is still empty.
            if (coverTasks.Count > 0) return;
            foreach (var start in coverStarts) coverTasks.Add(start());
        }

        public void Dialog_Closed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            coverLifetime!.Cancel();
            // Disposal waits for every cover load to finish after cancellation, then runs on the
            // dispatcher, so no in-flight load touches a disposed token source or semaphore.
            Task.WhenAll(coverTasks).ContinueWith(coverCompletionRelay ??= _ =>
                coverDispatcher!.TryEnqueue(coverDisposeHandler ??= () => { coverLifetime!.Dispose(); coverGate!.Dispose(); }),
                CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
    }

    private sealed class PersonCoverCardSession
    {
        public JsonElement item;
        public Border card = null!;
        public CheckBox checkbox = null!;
        public string id = null!;
        public Image cover = null!;
        public TextBlock placeholder = null!;
        public TextBlock counts = null!;
        public GroupStyleCoverDialog owner = null!;

        public void Accent()
        {
            card.Background = (Brush)Application.Current.Resources[checkbox.IsChecked == true ? "SurfaceAccentSoftBrush" : "SurfaceGlassBrush"];
            card.BorderBrush = (Brush)Application.Current.Resources[checkbox.IsChecked == true ? "StrokeAccentBrush" : "StrokeGlassBrush"];
        }
        public void Checkbox_Checked(object sender, RoutedEventArgs e) { owner.chosen.Add(id); Accent(); owner.UpdateFooter(); }
        public void Checkbox_Unchecked(object sender, RoutedEventArgs e) { owner.chosen.Remove(id); Accent(); owner.UpdateFooter(); }
        public Task LoadCoverAsync() => owner.page.LoadGroupCoverAsync(item, cover, placeholder, counts, owner.coverLifetime!.Token, owner.coverGate!);
    }

    private sealed partial class GroupStyleBatchesScope
    {
        public GarmentLibraryPage page = null!;
        public GroupStyleActionGuard identity = null!;
        public CloudGarmentClient client = null!;
        public GroupStyleBatchJournal journal = null!;
        public CancellationToken originalToken;

        public void CheckIdentity()
        {
            // Checks both the page's own identity and that the guard still matches the current
            // scope.
            page.CheckIdentity();
            identity.Check(page._scope);
        }

#if false // second copy: ShowGroupStyleBatchesAsync (.GroupStyleBatches.cs) lists the batches inline
        public Task<List<JsonElement>> ListBatchesAsync(CancellationToken ct) => client.ListAsync("group-style-batches", ct);
#endif
    }
}
