using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>Downloads the pictures of the products in the chosen group (all groups when none is chosen).</summary>
    async void DownloadGroupClick(object sender, RoutedEventArgs e)
    {
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        await RunAsync(() => DownloadSelectedProductsAsync([.. _products.Where(p => MatchesProductFilter(p, groupId, "")).Select(p => Text(p, "garment_id"))]));
        // The progress row and its stop button go once the download ends, however it ends; a click refused
        // while another action (or this download) runs leaves them.
        if (_busy) return;
        _groupDownloadRequest = null;
        GroupDownloadPanel.Visibility = Visibility.Collapsed;
    }
    async Task DownloadSelectedProductsAsync(string[] selectedIds)
    {
        // An empty selection does not open the folder picker and only shows the waiting notice.
        if (selectedIds.Length == 0)
        {
            Message("等待搭配图生成；图片通过真实验证后会自动显示下载按钮。", InfoBarSeverity.Informational);
            return;
        }
        var folder = new Windows.Storage.Pickers.FolderPicker { SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary };
        folder.FileTypeFilter.Add("*");
        WinRT.Interop.InitializeWithWindow.Initialize(folder, WinRT.Interop.WindowNative.GetWindowHandle(App.Window));
        var target = await folder.PickSingleFolderAsync();
        if (target is null) return;
        var saved = 0;
        var root = System.IO.Path.GetFullPath(target.Path);
        // The trailing separator makes the prefix check below exact. Without it, a root of
        // "C:\Out" would also accept "C:\Out2\x.png".
        if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar)) root += System.IO.Path.DirectorySeparatorChar;
        using var http = new System.Net.Http.HttpClient();
        // The download shows its progress with a stop button (中断下载); it stops between files when stopped or when
        // the client or server changed, and fails when the account did.
        var download = new System.Threading.CancellationTokenSource();
        var (client, scope, done) = (_client, _scope, 0);
        _groupDownloadRequest = download;
        GroupDownloadPanel.Visibility = Visibility.Visible;
        GroupDownloadProgress.Maximum = selectedIds.Length;
        foreach (var id in selectedIds)
        {
            CheckIdentity();
            if (download.IsCancellationRequested || !ReferenceEquals(client, _client) || scope != _scope) break;
            GroupDownloadProgress.Value = done;
            GroupDownloadStatus.Text = $"正在下载：{done++} / {selectedIds.Length}";
            var record = _products.FirstOrDefault(item => Text(item, "garment_id") == id);
            var asset = Text(record, "result_asset_name") is { Length: > 0 } result ? result : Text(record, "model_asset_name");
            // Products with no result or model asset are skipped silently, and so is every product
            // while _client is null.
            if (asset.Length == 0 || _client is null) continue;
            var destination = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, Text(record, "download_name", asset)));
            // Path.Combine returns the second argument unchanged when download_name is rooted, and
            // ".." segments survive until GetFullPath, so this prefix check against the
            // separator-terminated root is what keeps every file inside the chosen folder. Records
            // that would land outside are skipped and not counted in saved.
            if (!destination.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
            await http.DownloadFileAsync(_client.AccessUri(asset), destination);
            saved++;
        }
        Message($"已开始保存 {saved} 张图片；Android 会通过系统下载显示进度。", InfoBarSeverity.Success);
    }
    /// <summary>
    /// Only the exact strings "true", "True" and "1" mean deleted. Any other value, including a
    /// missing field, means the source photo is shown.
    /// </summary>
    static bool IsSourceDeleted(JsonElement record) => Text(record, "deleted") is "true" or "True" or "1";
    string ProductGroupName(JsonElement product)
    {
        var group = _productGroups.FirstOrDefault(item => Text(item, "group_id") == Text(product, "group_id"));
        // A product whose group_id matches no loaded group is shown under "历史商品".
        return group.ValueKind == JsonValueKind.Object ? Text(group, "name") : "历史商品";
    }
    async Task LoadProductGroupsAsync()
    {
        if (!_demo)
        {
            _productGroups = await _client!.ListAsync("garment-groups", _lifetime!.Token);
            CheckIdentity();
        }
        RenderGroupFilter();
    }
    void RenderGroupFilter()
    {
        if (ProductGroupFilter is null) return;
        var previous = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        // Rebuilding the items raises SelectionChanged several times. The flag lets
        // ProductGroupChanged skip re-rendering the product list until the rebuild is finished.
        _renderingGroups = true;
        try
        {
            ProductGroupFilter.Items.Clear();
            ProductGroupFilter.Items.Add(new ComboBoxItem { Content = "全部分组", Tag = "" });
            foreach (var group in _productGroups)
                ProductGroupFilter.Items.Add(new ComboBoxItem { Content = Text(group, "name"), Tag = Text(group, "group_id") });
            // This restores the group that was selected before the rebuild, matched by its Tag id.
            // If that group no longer exists, it falls back to "全部分组", whose empty Tag means no
            // filter.
            ProductGroupFilter.SelectedItem = ProductGroupFilter.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => (item.Tag?.ToString() ?? "") == previous) ?? ProductGroupFilter.Items[0];
        }
        finally { _renderingGroups = false; UpdateGroupRename(); }
    }
    (StackPanel panel, ComboBox picker, TextBox name) ProductGroupPicker(string groupId)
    {
        var picker = new ComboBox { Style = (Style)Resources["GarmentAttributeChoice"], Header = "所属分组", HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var group in _productGroups)
        {
            var item = new ComboBoxItem { Content = Text(group, "name"), Tag = Text(group, "group_id") };
            picker.Items.Add(item);
            if (Text(group, "group_id") == groupId) picker.SelectedItem = item;
        }
        picker.Items.Add(new ComboBoxItem { Content = "＋ 新建分组", Tag = "NEW" });
        // If groupId matched nothing, including an empty id, the first real group is preselected.
        // Only when no groups exist does the "NEW" item become the default, which shows the name
        // box straight away.
        picker.SelectedItem ??= picker.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag as string != "NEW") ?? picker.Items[0];
        var name = new TextBox { Style = (Style)Resources["GarmentAttributeInput"], Header = "新分组名称", PlaceholderText = "例如 2026AW-1", MaxLength = 100 };
        name.Visibility = (picker.SelectedItem as ComboBoxItem)?.Tag as string == "NEW" ? Visibility.Visible : Visibility.Collapsed;
        picker.SelectionChanged += (_, _) => name.Visibility = (picker.SelectedItem as ComboBoxItem)?.Tag as string == "NEW" ? Visibility.Visible : Visibility.Collapsed;
        return (new StackPanel { Spacing = 8, Children = { picker, name } }, picker, name);
    }
    ContentDialog ProductDialog(string title, object content, string confirm)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Content = content,
            PrimaryButtonText = "取消",
            SecondaryButtonText = confirm,
            DefaultButton = ContentDialogButton.None,
            PrimaryButtonStyle = (Style)Resources["GarmentSecondaryButton"],
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"]
        };
        var purple = new SolidColorBrush(Windows.UI.Color.FromArgb(0xFF, 0xB7, 0xA6, 0xF9));
        foreach (var key in new[] { "TextControlBorderBrushFocused", "ComboBoxBorderBrushFocused", "AccentFillColorDefaultBrush", "AccentFillColorSecondaryBrush" }) dialog.Resources[key] = purple;
        dialog.Resources["ContentDialogMaxWidth"] = 560.0;
        return dialog;
    }
    static bool IsProductGroupValid(ComboBox picker, TextBox name)
    {
        var intent = (picker.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        // An empty Tag never counts as a choice. "NEW" is valid only when the new name has
        // non-whitespace text. This is the same rule ResolveProductGroupAsync enforces by
        // throwing.
        return !string.IsNullOrEmpty(intent) && (intent != "NEW" || !string.IsNullOrWhiteSpace(name.Text));
    }
    async Task<string> ResolveProductGroupAsync(ComboBox picker, TextBox newName)
    {
        var intent = (picker.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        if (intent == "NEW")
        {
            // The group is created before the list is reloaded, so the returned id comes from the
            // create response and not from the refreshed list.
            var created = await _client!.CreateAsync("garment-groups", new { name = newName.Text.Trim() }, _lifetime!.Token);
            CheckIdentity();
            _productGroups = await _client.ListAsync("garment-groups", _lifetime.Token);
            CheckIdentity();
            RenderGroupFilter();
            return Text(created, "group_id");
        }
        if (string.IsNullOrEmpty(intent)) throw new GarmentConsoleException("请先选择商品分组。", 409, "PRODUCT_GROUP_REQUIRED");
        return intent;
    }
    void ProductGroupChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateGroupRename();
        // The display limit resets to 30 on every user-driven filter change, so paging restarts
        // from the top.
        if (!_renderingGroups && _loaded && ProductsList is not null) { _productDisplayLimit = 30; RenderProducts(false); }
    }
    void UpdateGroupRename()
    {
        if (RenameGroupButton is not null)
        {
            var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            RenameGroupButton.IsEnabled = !_demo && !string.IsNullOrEmpty(groupId);
        }
        if (DeleteGroupButton is not null)
        {
            var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            var group = _productGroups.FirstOrDefault(item => Text(item, "group_id") == groupId);
            // The default group can never be deleted. system_default is read as text, so "true",
            // "True" and "1" all count as set, the same way IsSourceDeleted reads deleted.
            DeleteGroupButton.IsEnabled = !_demo && !string.IsNullOrEmpty(groupId) && group.ValueKind == JsonValueKind.Object && Text(group, "system_default") is not ("true" or "True" or "1");
        }
        UpdateGroupStyleTrashEnabled();
    }
    async void DeleteGroupClick(object sender, RoutedEventArgs e)
    {
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        var group = _productGroups.FirstOrDefault(item => Text(item, "group_id") == groupId);
        if (string.IsNullOrEmpty(groupId) || group.ValueKind != JsonValueKind.Object) return;
        var inside = _products.Where(product => Text(product, "group_id") == groupId).ToArray();
        // A product counts as missing a URL only when both preview_url and model_asset_name are
        // empty.
        var missingUrl = inside.Count(product => Text(product, "preview_url").Length == 0 && Text(product, "model_asset_name").Length == 0);
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(new TextBlock { Text = $"分组内有 {inside.Length} 个商品，{missingUrl} 个没有商品网址。", Style = (Style)Resources["GarmentLearningTitle"], TextWrapping = TextWrapping.WrapWholeWords });
        panel.Children.Add(new TextBlock { Text = "删除只移出分组，商品、搭配图和素材会保留。为避免之后分不清来源，必须先给这部分商品添加网址。", Style = (Style)Resources["GarmentLearningLabel"], TextWrapping = TextWrapping.WrapWholeWords });
        var choice = new ComboBox { Style = (Style)Resources["GarmentAttributeChoice"], Header = "遇到没有网址的商品", ItemsSource = new[] { "先替我分组", "只移动有网址的商品", "取消删除" }, SelectedIndex = 0 };
        panel.Children.Add(choice);
        var dialog = ProductDialog("删除分组前确认", panel, "继续删除");
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
        var flow = new GarmentDeleteGroupFlow(_client!, CheckIdentity, item => _productGroups = item, () => _productDisplayLimit = 30, Message, MaterialConfirmAsync, WaitForGarmentDeployAsync, LoadProductGroupsAsync, _lifetime!.Token);
        // Index 0 ("先替我分组") runs the guide first. After it succeeds, the choice is switched to 1
        // so the move step then behaves like "只移动有网址的商品". Index 2 passes false to MoveUrlsAsync.
        if (choice.SelectedIndex == 0)
        {
            if (!await flow.GuideAsync(groupId)) return;
            choice.SelectedIndex = 1;
        }
        // Each step returns false to stop the flow. The filter and the product list are rebuilt
        // only after the delete itself succeeds.
        if (!await flow.MoveUrlsAsync(groupId, choice.SelectedIndex == 1)) return;
        if (!await flow.DeleteAsync(groupId)) return;
        RenderGroupFilter();
        _productDisplayLimit = 30;
        RenderProducts();
        Message("分组已删除。", InfoBarSeverity.Success);
    }
    async void RenameGroupClick(object sender, RoutedEventArgs e)
    {
        var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        var group = _productGroups.FirstOrDefault(item => Text(item, "group_id") == groupId);
        if (string.IsNullOrEmpty(groupId) || group.ValueKind != JsonValueKind.Object) return;
        var name = new TextBox { Style = (Style)Resources["GarmentAttributeInput"], Header = "分组名称", Text = Text(group, "name"), MaxLength = 100 };
        var dialog = ProductDialog("重命名商品分组", new StackPanel { Spacing = 8, Children = { name } }, "确认");
        // Cancelling, or confirming with a blank name, sends no update.
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary || string.IsNullOrWhiteSpace(name.Text)) return;
        await _client!.UpdateAsync("garment-groups", groupId, new Dictionary<string, string> { ["name"] = name.Text.Trim() }, _lifetime!.Token);
        CheckIdentity();
        await LoadProductGroupsAsync();
        RenderProducts();
        Message("分组已重命名。", InfoBarSeverity.Success);
    }
    async Task DeleteSourceImageAsync(string asset)
    {
        if (_demo) { Message("离线验收不删除云端资料。", InfoBarSeverity.Informational); return; }
        // The garment is captured before the confirmation dialog. If the user switches products
        // while it is awaiting, records are reloaded only when the same garment is still open.
        var garment = _garment!;
        if (!await MaterialConfirmAsync("删除这张商品资料？", "图片将从商品资料和后续参考中隐藏，已有搭配、素材和视频保留。", "删除资料")) return;
        await _client!.DeleteSourceAsync(garment, asset, _lifetime!.Token);
        CheckIdentity();
        if (_garment == garment) await LoadRecordsAsync();
        Message("资料已隐藏，已有生成内容保留。", InfoBarSeverity.Informational);
    }
    async void GroupStyleProgressClick(object sender, RoutedEventArgs e) => await ShowGroupStyleBatchesAsync();
    async Task GenerateGroupStyleAsync(string board)
    {
        if (_demo || string.IsNullOrEmpty(board) || _garment is null) return;
        var source = _garment;
        var client = _client!;
        // The scope and token are captured once. Later callbacks from this batch keep using the
        // identity it started under, even if _scope or _lifetime changes meanwhile.
        var originalScope = _scope;
        var originalToken = _lifetime!.Token;
        var identity = new GroupStyleActionGuard(originalScope, originalToken);
        var journal = new GroupStyleBatchJournal(System.IO.Path.Combine(AppPaths.RootDirectory, "garment-cache", originalScope, "group-confirmations"));
        // GroupStyleApplyScope (.GroupStyleSessions.cs) asks for the group, the person and the items, journals the batch and confirms it.
        var apply = new GroupStyleApplyScope { page = this, client = client, source = source, board = board, originalScope = originalScope, originalToken = originalToken, identity = identity, journal = journal };
        await RunAsync(apply.RunGroupStyleDialogAsync, true);
#if false // a second copy of GroupStyleApplyScope.RunGroupStyleDialogAsync, for a group-style-jobs service whose dialog names (GroupStyleNumbering, …) the markup has not
        await RunAsync(async () =>
        {
            var preview = await client.CreateAsync("group-style-jobs", new { name = _garment, board, action = "preview", source_verified = true }, originalToken);
            CheckIdentity();
            // A missing field, or a field that is not an int32, counts as 0.
            static int Count(JsonElement value, string field) => value.TryGetProperty(field, out var item) && item.TryGetInt32(out var count) ? count : 0;
            var generateCount = Count(preview, "generate_count");
            // The defaults when fields are absent are a start of 1, no missing numbers and an
            // overflow of 0.
            static AIVideoStudio.Core.Services.GroupStyleColorNumbering NumberingFrom(JsonElement value) => new(
                value.TryGetProperty("numbering_start_at", out var start) && start.TryGetInt32(out var startValue) ? startValue : 1,
                value.TryGetProperty("numbering_missing_numbers", out var missing) && missing.ValueKind == JsonValueKind.Array ? missing.EnumerateArray().Where(item => item.TryGetInt32(out _)).Select(item => item.GetInt32()).ToArray() : Array.Empty<int>(),
                value.TryGetProperty("numbering_overflow_count", out var overflow) && overflow.TryGetInt32(out var overflowValue) ? overflowValue : 0);
            var old = identity.Install(new GroupStyleConfirmation(Text(preview, "id"), generateCount, NumberingFrom(preview)));
            // The batch snapshot is journaled before any result is shown. If the preview has no
            // group_id, the source garment name is stored in its place.
            await journal.SaveAsync(identity.Scope, new GroupStyleBatchSnapshot(old, Text(preview, "group_id").Length > 0 ? Text(preview, "group_id") : source), _lifetime.Token);
            // Attempt 0 reuses the preview response, and later attempts fetch the job again. The
            // loop body always ends in break, so at present only one pass runs.
            for (var attempt = 0; ; attempt++)
            {
                _lifetime.Token.ThrowIfCancellationRequested();
                var job = attempt == 0 ? preview : await client.GetAsync($"group-style-jobs/{Text(preview, "id")}", _lifetime.Token);
                static string Mark(string code) => code switch
                {
                    "CURRENT" => "当前商品",
                    "EXISTING" => "已有",
                    "IN_PROGRESS" => "处理中",
                    "MISSING_DATA" => "缺少正面图",
                    "SOURCE_CHANGED" => "资料已变",
                    "ARCHIVED" => "已归档",
                    "MOVED" => "已移出",
                    _ => "未勾选"
                };
                // When nothing in the group is selected, "其他" is worked out from skipped_count
                // minus the existing and missing counts. Example: skipped 10, existing 4 and
                // missing 3 gives 3.
                var summary = GroupCount(job, "selected_group_count") == 0
                    ? $"选中 {GroupCount(job, "source_count")}，待生成 {GroupCount(job, "generate_count")}，已有 {GroupCount(job, "disk_existing_count")}，缺图 {GroupCount(job, "missing_data_count")}，其他 {GroupCount(job, "skipped_count") - GroupCount(job, "disk_existing_count") - GroupCount(job, "missing_data_count")}（不会生成）"
                    : $"本组 {GroupCount(job, "group_count")}，已勾选 {GroupCount(job, "selected_group_count")}，待生成 {GroupCount(job, "generate_count")}，总已有 {GroupCount(job, "existing_total_count")}，待完善 {GroupCount(job, "preliminary_count")}，缺图 {GroupCount(job, "missing_data_count")}，未勾选/无权限 {GroupCount(job, "unselected_count")}，当前禁用 {GroupCount(job, "current_count")}，其他 {GroupCount(job, "skipped_count")}（不会生成）";
                if (FindName("GroupStyleProcessSummary") is TextBlock processSummary) processSummary.Text = summary;
                if (FindName("GroupStyleMetrics") is TextBlock metrics) metrics.Text = string.Empty;
                if (FindName("GroupStyleMetricGrid") is Microsoft.UI.Xaml.Controls.ItemsControl metricGrid) metricGrid.ItemsSource = null;
                var remaining = job.TryGetProperty("color_next_numbers", out var remainingValue) && remainingValue.ValueKind == JsonValueKind.Array ? remainingValue.EnumerateArray().Where(item => item.TryGetInt32(out _)).Select(item => item.GetInt32()).ToArray() : Array.Empty<int>();
                // The range covers CapacityLimit numbers from StartAt. For example, with StartAt 1
                // and a limit of 20 the text shows "1–20". Remaining numbers are zero-padded to
                // two digits.
                if (remaining.Length > 0) { var numbering = NumberingFrom(job); ((TextBlock?)FindName("GroupStyleNumbering"))!.Text = $"编号 {numbering.StartAt:0}–{numbering.StartAt + GroupStyleColorNumbering.CapacityLimit - 1:0} · {(Text(job, "color_numbering_resolution") is { Length: > 0 } resolution ? resolution : GroupStyleColorNumbering.Policy)} · 待补 {string.Join(", ", remaining.Select(number => number.ToString("00")))}{(numbering.OverflowCount > 0 ? $"（自动跳过 {numbering.OverflowCount}）" : "")}"; }
                else ((TextBlock?)FindName("GroupStyleNumbering"))!.Text = "没有可继续补齐的新颜色编号。";
                var palette = ((TextBlock?)FindName("GroupStyleColorPalette"))!;
                palette.Inlines.Clear();
                var series = job.TryGetProperty("color_series", out var seriesValue) && seriesValue.ValueKind == JsonValueKind.Object ? seriesValue : default;
                if (series.ValueKind == JsonValueKind.Object)
                {
                    void AddSeries(string key, string text, AIVideoStudio.Core.Services.GroupStyleColorMark mark)
                    {
                        if (!series.TryGetProperty(key, out var values) || values.ValueKind != JsonValueKind.Array || values.GetArrayLength() == 0) return;
                        if (palette.Inlines.Count > 0) palette.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = "   " });
                        palette.Inlines.Add(new Microsoft.UI.Xaml.Documents.Run { Text = $"{text} ", Foreground = new SolidColorBrush(HexColor("#A8A3B8")), FontSize = 11 });
                        for (var index = 0; index < values.GetArrayLength(); index++)
                        {
                            var swatch = new TextBlock { Text = "●", FontSize = 18, Margin = new Microsoft.UI.Xaml.Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                            var item = values[index];
                            var color = Text(item, "color");
                            swatch.Foreground = new SolidColorBrush(GroupColor(color));
                            ToolTipService.SetToolTip(swatch, $"{Text(item, "number")} {color} · {text}");
                            if (swatch.Foreground is SolidColorBrush brush)
                            {
                                // within runs from 0 to 1 across a series. Max(1, …) keeps a
                                // one-item series from dividing by zero, so that item gets 0.
                                var within = index / (double)Math.Max(1, values.GetArrayLength() - 1);
                                // Opacity is 1 − position, so each mark fades over its own band.
                                // SelectedBacklog goes from 0.75 down to 0.05, ExistingUnselected
                                // from 0.95 to 0.70, and the others from 1.0 to 0.95.
                                var position = mark == AIVideoStudio.Core.Services.GroupStyleColorMark.SelectedBacklog ? 0.25 + within * 0.7
                                    : mark == AIVideoStudio.Core.Services.GroupStyleColorMark.ExistingUnselected ? 0.05 + within * 0.25 : within * 0.05;
                                // Only the final swatch of the VeryLastNumber series is dimmed to
                                // 0.2.
                                brush.Opacity = mark == AIVideoStudio.Core.Services.GroupStyleColorMark.VeryLastNumber && index == values.GetArrayLength() - 1 ? 0.2 : 1 - position;
                            }
                            palette.Inlines.Add(new Microsoft.UI.Xaml.Documents.InlineUIContainer { Child = swatch });
                        }
                    }
                    AddSeries("selected_backlog", "勾选未完成", AIVideoStudio.Core.Services.GroupStyleColorMark.SelectedBacklog);
                    AddSeries("existing_unselected", "已有颜色", AIVideoStudio.Core.Services.GroupStyleColorMark.ExistingUnselected);
                    AddSeries("skipped_after_selected", "未完成边界", AIVideoStudio.Core.Services.GroupStyleColorMark.SkippedAfterSelected);
                    AddSeries("very_last", "最末尾", AIVideoStudio.Core.Services.GroupStyleColorMark.VeryLastNumber);
                }
                // At most the first four progress entries are shown. A status_label from the
                // server takes precedence over the local Mark text.
                var rows = job.TryGetProperty("color_progress", out var progress) && progress.ValueKind == JsonValueKind.Array
                    ? progress.EnumerateArray().Take(4).Select(item => $"{Text(item, "number")}. {Text(item, "color_name")}：{(Text(item, "status_label") is { Length: > 0 } label ? label : Mark(Text(item, "status").ToUpperInvariant()))}").ToArray()
                    : Array.Empty<string>();
                ((TextBlock?)FindName("GroupStyleColorSummary"))!.Text = rows.Length == 0 ? "没有待生成的新颜色。" : string.Join("　·　", rows) + (Text(job, "status").Length == 9 ? "" : "　（该金额的待生成颜色已处理）");
                var action = ((Button?)FindName("GroupStyleConfirmButton"))!;
                var discard = ((Button?)FindName("GroupStyleDiscardButton"))!;
                void PrimaryClick(object? sender, RoutedEventArgs earg)
                {
                    (sender as Button)!.Click -= PrimaryClick;
                    Run(async () =>
                {
                    CheckIdentity();
                    var confirm = await client.CreateAsync($"group-style-jobs/{Text(job, "id")}/confirm", new { generate_count = generateCount, confirmation_id = Text(job, "id") }, originalToken);
                    // On conflict, the request is resent with the server's revised generate_count
                    // only if the user agrees. Otherwise the original confirm result stands.
                    if (Bool(confirm, "conflict") && await MaterialConfirmAsync("其他图片刚生成完成", $"现在可生成 {Count(confirm, "generate_count")} 件，剩余 {Count(confirm, "remaining_count")} 件。刷新后会重新预览。", "继续生成"))
                    {
                        await client.CreateAsync($"group-style-jobs/{Text(job, "id")}/confirm", new { generate_count = Count(confirm, "generate_count"), confirmation_id = Text(job, "id") }, originalToken);
                    }
                    CheckIdentity();
                    await WaitForGarmentDeployAsync(false);
                    CheckIdentity();
                    Message(Text(await client.GetAsync($"group-style-jobs/{Text(job, "id")}", originalToken), "status") switch
                    {
                        "completed" => "风格图已生成。",
                        "partial" => "风格图已完成一部分，可继续补齐。",
                        _ => GroupStyleBatchPolling.Terminal(Text(job, "status")) ? "本组风格图已处理完成。" : "风格图生成仍在处理，稍后刷新可补齐。"
                    }, Text(preview, "status") is "completed" or "partial" ? InfoBarSeverity.Success : InfoBarSeverity.Warning);
                    await client.CreateAsync("optimize", new { asset_name = _garment }, originalToken);
                    CheckIdentity();
                    await RefreshGroupStyleMenuAsync();
                    await WaitForGarmentDeployAsync(true);
                    CheckIdentity();
                    // Records are reloaded only if the user is still on the garment that started
                    // the batch.
                    if (_garment == source) await LoadRecordsAsync(false);
                });
                }
                void DiscardClick(object? sender, RoutedEventArgs earg)
                {
                    (sender as Button)!.Click -= DiscardClick;
                    Run(async () =>
                {
                    CheckIdentity();
                    await client.CreateAsync($"group-style-jobs/{Text(job, "id")}/discard", new { generation_key = Text(job, "id") }, originalToken);
                    // The journal entry is removed only after the server has accepted the discard.
                    // If that request throws, the entry stays for later recovery.
                    journal.Remove(originalScope, Text(job, "id"));
                    CheckIdentity();
                    await RefreshGroupStyleMenuAsync();
                    Message("风格批次已取消，没有保存图片。", InfoBarSeverity.Informational);
                });
                }
                // A batch counts as unresolved while a confirmation is installed and the job
                // status is not terminal. Only then can it be discarded.
                var unresolved = identity.Current is not null && !GroupStyleBatchResolution.TerminalSnapshot(Text(job, "status"));
                action.Content = GroupCount(job, "generate_count") > 0 ? $"继续补齐 {GroupCount(job, "generate_count")} 件" : GroupStyleBatchResolution.ActionLabel(Text(job, "status"));
                action.IsEnabled = GroupCount(job, "generate_count") > 0 || !GroupStyleBatchResolution.TerminalSnapshot(Text(job, "status"));
                discard.IsEnabled = unresolved;
                action.Click += PrimaryClick;
                if (unresolved) discard.Click += DiscardClick;
                _ = RunGroupStyleLifecycleAsync(async () =>
                {
                    // The vision preparation step is started only for jobs that are still in
                    // "processing", matched case-insensitively. It runs in the background, and
                    // this loop does not wait for it.
                    if (string.Equals(Text(job, "status"), "processing", StringComparison.OrdinalIgnoreCase))
                    {
                        var vision = await client.CreateAsync($"group-style-jobs/{Text(job, "id")}/prepare-vision", null!, originalToken);
                        await AwaitGroupStyleOperationAsync(client, "group-style-jobs", Text(vision, "operation_id"), attempt + 1, identity, originalToken);
                    }
                });
                break;
            }
            // This keeps RunAsync pending until the page lifetime is cancelled, so the batch's
            // handlers stay active for as long as the page does.
            await _lifetime.Token.WhenCanceled();
        }, true);
        async Task RefreshGroupStyleMenuAsync()
        {
            // The menu is skipped after the page unloads or once a different garment is open.
            if (!_loaded || _garment != source) return;
            var jobs = await _client.ListAsync("group-style-jobs", _lifetime.Token);
            CheckIdentity();
            var current = jobs.FirstOrDefault(item => Text(item, "name") == source);
            Render(current);
        }
#endif
    }
    static int GroupCount(JsonElement value, string field) => value.TryGetProperty(field, out var item) && item.TryGetInt32(out var count) ? count : 0;
    static Windows.UI.Color HexColor(string hex)
    {
        // This expects six hex digits after an optional "#". Example: "#A8A3B8" gives R 0xA8, G
        // 0xA3, B 0xB8. Invalid hex throws a FormatException.
        var value = Convert.ToUInt32(hex.TrimStart('#'), 16);
        return Windows.UI.Color.FromArgb(255, (byte)((value >> 16) & 0xff), (byte)((value >> 8) & 0xff), (byte)(value & 0xff));
    }
    /// <summary>
    /// Any colour name not listed here falls back to the purple #A087F0.
    /// </summary>
    static Windows.UI.Color GroupColor(string color) => color switch
    {
        "黑色" => HexColor("#242424"), "白色" => HexColor("#E8E8E8"), "米色" => HexColor("#D8C4A5"), "灰色" => HexColor("#8A8A8A"), "深灰色" => HexColor("#555555"), "棕色" => HexColor("#7A4A2A"),
        "蓝色" => HexColor("#3D7EDB"), "藏青" => HexColor("#263B61"), "红色" => HexColor("#C74747"), "绿色" => HexColor("#4B9B68"), "粉色" => HexColor("#D98AA8"), "紫色" => HexColor("#8B5FC7"),
        "黄色" => HexColor("#D6B84A"), "橙色" => HexColor("#D78343"), _ => HexColor("#A087F0")
    };
    static Microsoft.UI.Xaml.Controls.Border GroupStatusPill(string text, Windows.UI.Color color) => new()
    {
        Padding = new Microsoft.UI.Xaml.Thickness(6, 2, 6, 2), CornerRadius = new Microsoft.UI.Xaml.CornerRadius(9), VerticalAlignment = VerticalAlignment.Center,
        Background = new SolidColorBrush(Windows.UI.Color.FromArgb(30, color.R, color.G, color.B)),
        BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(105, color.R, color.G, color.B)),
        BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
        Child = new TextBlock { Text = text, FontSize = 11, Foreground = new SolidColorBrush(color) }
    };
    /// <summary>
    /// An unknown reason code is shown unchanged.
    /// </summary>
    static string GroupSkipReason(string reason) => reason switch
    {
        "CURRENT" => "当前商品，始终跳过",
        "EXISTING" => "此色已有相同来源风格图",
        "IN_PROGRESS" => "此色处理中或结果待确认",
        "MISSING_DATA" => "此色缺少正面图",
        "SOURCE_CHANGED" => "商品资料已变化，请重新预览生成",
        "ARCHIVED" => "已归档",
        "MOVED" => "已移出分组",
        "USER_SKIPPED" => "未勾选",
        _ => reason
    };
}
