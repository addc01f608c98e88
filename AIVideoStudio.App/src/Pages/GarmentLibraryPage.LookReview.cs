using System.Text;
using System.Text.Json;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MessagingMessage = CommunityToolkit.Mvvm.Messaging.Messages.PropertyChangedMessage<string>;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using SkiaSharp;
using WinRT.Interop;
using Windows.Foundation;
using Windows.Graphics;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private async Task ReviewDirectorLooksAsync(DirectorSessionDraft draft)
    {
        if (string.IsNullOrWhiteSpace(draft.Operation)) return;
        // Loops so that a rejected choice reopens the dialog with fresh server state; it stops
        // once the page switches garment or the page lifetime is canceled.
        while (_garment == draft.Garment && !_lifetime.IsCancellationRequested)
        {
            var operation = await _client.GetDirectorSessionAsync(draft.Garment, draft.Operation, _lifetime.Token);
            // Each await may return after the page has moved to another garment, so identity is
            // rechecked before touching the UI.
            CheckIdentity();
            if (!operation.TryGetProperty("looks", out var looks) || looks.ValueKind != JsonValueKind.Array)
            {
                Message("方案尚未返回可编辑的 Look，请稍后查看原任务。", InfoBarSeverity.Warning);
                return;
            }
            // Elements are cloned so they stay usable after the enumerated document goes away.
            var availableLooks = looks.EnumerateArray().Select(x => x.Clone()).ToArray();
            var children = await _client.GetDirectorLooksAsync(draft.Garment, draft.Operation, _lifetime.Token);
            CheckIdentity();
            var childLooks = children.TryGetProperty("looks", out var childItems) && childItems.ValueKind == JsonValueKind.Array
                ? childItems.EnumerateArray().Select(x => x.Clone()).ToArray()
                : [];
            var list = new ComboBox { Header = "选择 Look", HorizontalAlignment = HorizontalAlignment.Stretch };
            foreach (var look in availableLooks) list.Items.Add($"Look {look.GetProperty("index").GetInt32()} · {Text(look, "concept")}");
            list.SelectedIndex = 0;
            var details = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 490 };
            void ShowSelectedLook()
            {
                if (list.SelectedIndex < 0 || list.SelectedIndex >= availableLooks.Length) return;
                var look = availableLooks[list.SelectedIndex];
                var text = new StringBuilder();
                AppendLookColumn(text, "商品", look, "flat_lay");
                AppendLookColumn(text, "模特", look, "model_wearing");
                AppendLookColumn(text, "细节", look, "detail_closeup");
                AppendLookColumn(text, "组合", look, "styled_board");
                // The plan's pieces, its locked items, its revision and the state of the picture made from it.
                var locked = look.TryGetProperty("locked_items", out var items) && items.ValueKind == JsonValueKind.Array ? string.Join("、", items.EnumerateArray().Select(x => Text(x, "name")).Where(x => x.Length > 0)) : "";
                var image = childLooks.LastOrDefault(x => Text(x, "look_index") == Text(look, "index"));
                text.AppendLine($"轮廓：{Text(look, "silhouette")}\n下装：{Text(look, "bottom")}\n鞋：{Text(look, "shoes")}\n包：{Text(look, "bag")}\n已锁定单品：{(locked.Length > 0 ? locked : "无")}\n方案版本：{Text(look, "plan_revision")}\n图片状态：{(image.ValueKind == JsonValueKind.Object ? Text(image, "state") : "尚未出图")}");
                if (look.TryGetProperty("manual_adjustment", out var manual) && manual.ValueKind == JsonValueKind.True) text.AppendLine("人工调整，未再次 AI 审查");
                details.Text = text.ToString().Trim();
            }
            list.SelectionChanged += (_, _) => ShowSelectedLook();
            ShowSelectedLook();
            var panel = new StackPanel { Width = 500, Spacing = 12 };
            panel.Children.Add(new TextBlock { Text = "先检查搭配关系与出图形式，再逐张生成。修改方案本身不收图片费。", TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(list);
            panel.Children.Add(details);
            if (operation.TryGetProperty("role_records", out var roleRecords) && roleRecords.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                panel.Children.Add(FullLookRoleDetails(roleRecords));
            var dialog = new ContentDialog
            {
                Title = "完整搭配方案",
                Content = new ScrollViewer { Content = panel, MaxHeight = Math.Max(220, XamlRoot.Size.Height - 250), VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                CloseButtonText = "稍后再看", PrimaryButtonText = "编辑或生成所选 Look", DefaultButton = ContentDialogButton.None, XamlRoot = XamlRoot
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            CheckIdentity();
            // SelectedIndex is -1 when the list is empty, which happens when the server returns an
            // empty looks array.
            if (list.SelectedIndex >= 0)
            {
                var chosen = availableLooks[list.SelectedIndex];
                // A look counts as already submitted unless its child task failed and was either
                // never billed or marked retryable; only then can it be reopened in the editor.
                if (childLooks.Any(x => Text(x, "look_index") == Text(chosen, "index") && (Text(x, "state") != "FAILED" || (Text(x, "usage_id") is not ("" or "null") && Text(x, "retryable") is not ("True" or "true")))))
                { Message("这套 Look 已提交过图片任务，请在图库或生成进度查看原任务。", InfoBarSeverity.Informational); continue; }
                await ShowDirectorLookEditorAsync(draft, chosen);
            }
        }
    }

#if false // a progress dialog for another shape of PendingRequest (TaskId, HasMedia, CompanionSources) and a plan-preview flow no file has; the page shows ShowProgressDialog (.BatchConfirm)
    private async Task ShowGenerationProgressAsync()
    {
        if (_demo) { Message("离线任务仅用于界面验收，不查询、不重新生成。", InfoBarSeverity.Informational); return; }
        // Only one progress dialog may be open; the flag is cleared in finally, even when the
        // dialog closes early or a call throws.
        if (_progressDialogOpen) return;
        _progressDialogOpen = true;
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 14, MaxWidth = 440 };
        void Refresh()
        {
            var requests = VisibleGenerationRequests();
            var active = requests.Where(r => r.State == "RUNNING").ToArray();
            // Only running tasks with a non-blank backend key go into the filter, keyed by
            // garment, so other views can tell what is still in flight.
            ActiveGenerationFilter = new ActiveGenerationFilter(
                _garment,
                active
                    .Select(r => BackendKey(r.TaskId, r.Kind))
                    .Where(key => !string.IsNullOrWhiteSpace(key))
                    .ToHashSet(StringComparer.Ordinal));
            var ready = requests.Where(r => r.HasMedia).ToArray();
            var failed = requests.Where(r => r.State == "FAILED").ToArray();
            var canceledCount = requests.Count(r => r.State == "CANCELED");
            var succeededCount = requests.Count(r => r.State == "SUCCEEDED" && !r.HasMedia);
            // Requests with reviewable media count as succeeded on top of those in the SUCCEEDED
            // state that have no reviewable media.
            var succeeded = ready.Length + succeededCount;
            text.Text = $"成功：{succeeded}  进行中：{active.Length}  已取消：{canceledCount}  失败：{failed.Length}\n图片可审核 {ready.Count(r => r.Kind != "VIDEO")} · 视频可审核 {ready.Count(r => r.Kind == "VIDEO")}" +
                        (active.Length > 0 ? "\n生图和视频会继续在后台任务中心推进。可以稍后回来审核；重试前请确认费用。" : "");
        }
        var timer = DispatcherQueue.CreateTimer(); timer.Interval = TimeSpan.FromSeconds(1); timer.Tick += (_, _) => Refresh();
        try
        {
            Refresh();
            timer.Start();
            // The failed set is captured once before the dialog opens; tasks that fail later while
            // it is open are not retried in this pass.
            var failedRequests = VisibleGenerationRequests().Where(r => r.State == "FAILED").ToArray();
            var videoPrice = 0;
            // The video price is fetched only when a failed video task exists, so image-only
            // retries make no extra request.
            if (failedRequests.Any(x => x.Kind == "VIDEO"))
            {
                var retryCatalog = await _client.SendAsync(HttpMethod.Get, $"garments/{_garment}/video-options", null, _lifetime.Token);
                CheckIdentity();
                videoPrice = retryCatalog.GetProperty("price_per_second_cent").GetInt32();
            }
            var dialog = ProductDialog("生成进度", text, failedRequests.Length > 0 ? "处理失败项 · 逐项确认费用" : "查询原任务（不重新生成）");
            dialog.PrimaryButtonText = "关闭"; Refresh();
            if (await dialog.ShowAsync() != ContentDialogResult.Secondary) return;
            foreach (var request in failedRequests)
            {
                // Stops retrying as soon as the user has switched garment or the page is shutting
                // down.
                if (_garment != request.Garment || _lifetime.IsCancellationRequested) break;
                // Boards, and director looks without a pending director draft, are re-queued as
                // direct boards instead of going through a priced retry.
                if (request.Kind == "BOARD" || (request.Kind == "DIRECTOR_LOOK" && !_directorDrafts.Any(draft => draft.Garment == request.Garment && draft.Operation == PendingOperation)))
                {
                    if (request.Companions is { Length: > 0 })
                    {
                        Message("原失败任务包含双商品组合。请先选择单个目标商品规划；不会省略原搭配商品重做，原任务和费用记录保留。", InfoBarSeverity.Warning);
                        continue;
                    }
                    if (request.Style is not null) await QueueDirectBoardAsync(request.Style, request.Sources, SelectedStylingModel ?? request.ModelReference);
                    continue;
                }
                // Amounts are in cents: a 6-second video at 30 per second comes to 180; director
                // and material-reuse retries are 50 and every other kind is 20.
                var directAmount = request.Kind == "DIRECTOR_LOOK" || request.Kind == "MATERIAL_REUSE" ? 50 : request.Kind == "VIDEO" ? request.Seconds * videoPrice : 20;
                var retryQuestion = ProductDialog("重试失败任务", $"原失败记录保留。新任务费用 {directAmount} 分，确认后才会提交。", $"确认重试 · {directAmount}分");
                // Each retry needs its own confirmation; declining one skips only that task and
                // moves on to the next.
                if (await retryQuestion.ShowAsync() != ContentDialogResult.Secondary) continue;
                await RunNavigationAsync(async () => await ShowPlanPreviewAsync(PlanKind.IndividualImages, request.Kind == "VIDEO" ? CreateMaterialVideoRequest(request.Garment) : CreateMaterialImageRequest(request.Garment, artifactBoards: 0, boardConfigs: 1, request.Style, request.Sources, request.CompanionSources, StylingAppointment(request.TaskId) ?? request.ModelReference)));
            }
            // Runs after the loop, even when every retry was declined, so the user ends on the
            // review of candidates.
            await RunNavigationAsync(ShowReviewCandidatesAsync);
        }
        finally { timer.Stop(); _progressDialogOpen = false; }
    }
#endif
}
