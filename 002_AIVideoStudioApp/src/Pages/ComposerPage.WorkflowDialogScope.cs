using System.Net.Http;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking settings dialog's actions that its parts (.38, .39.xaml.cs) call and none declares.
public sealed partial class ComposerPage
{
    private sealed partial class WorkflowDialogScope
    {
        private static TextBlock CreateText(string text, double size) =>
            new() { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };

        /// <summary>Re-checking the plan already chosen, or a check made while rendering, sends nothing.</summary>
        internal async void OnChoiceChecked(VideoWorkflowChoice choice)
        {
            if (rendering || choice.Id == WorkflowText(current, "selectedRecommendationId")) return;
            await SelectRecommendationAsync(choice.Id);
        }

        internal async void OnEditChoice(VideoWorkflowChoice choice) => await RunOperationAsync(async () =>
        {
            var edit = await page.EditOriginalPlanAsync(dialog, EditFor(choice), lifetime.Token, false);
            if (edit is null) return;
            recommendationEdits[choice.Id] = edit;
            RenderChoices();
            // An edit of the chosen plan changes what the confirmed price covers.
            if (choice.Id == WorkflowText(current, "selectedRecommendationId")) confirm.IsChecked = false;
            status.Text = recommendationEditing
                ? "方案已保存到当前窗口，引用时会同步到后台。实际口播仍以口播文案为准。"
                : "方案已保存到当前窗口；后台尚未加载方案编辑支持，暂不能引用编辑后的方案。";
        });

        internal async Task SelectRecommendationCoreAsync(string id) =>
            RenderWorkflow(await SendAsync("recommendation", new { expectedStateRevision = Revision(), recommendationId = id }));

        /// <summary>
        /// Uploads the main window's materials and creates the draft with the theme; the server
        /// answers with three recommended plans. An existing draft is analysed again without uploads.
        /// </summary>
        internal async Task AnalyzeCoreAsync()
        {
            if (!CurrentWorkflowMatches()) throw new InvalidOperationException("主窗口素材已变化，请重新打开口播设置。");
            // The price shown on the button is the one the request carries.
            var analysisCent = PriceCent("analysisCent");
            if (WorkflowId().Length > 0)
            {
                RenderWorkflow(await SendAsync("analyze", new { expectedStateRevision = Revision(), analysisCent }));
                return;
            }
            status.Text = "正在准备主窗口素材…";
            var materials = new List<object>();
            async Task AddAsync(string? path, string role)
            {
                if (!File.Exists(path)) return;
                var uploaded = await client.UploadAsync(path, role, lifetime.Token);
                materials.Add(new { role, assetId = WorkflowText(uploaded, "assetId") });
            }
            var model = page.ViewModel;
            if (model.VideoUsesSpecifiedModel) await AddAsync(model.AppearanceImage.Path, "identity");
            foreach (var path in model.AllImagePaths) await AddAsync(path, "outfit");
            foreach (var path in model.ProductImagePaths) await AddAsync(path, "product");
            await AddAsync(model.Video.Path, "reference_video");
            var creationTheme = theme.Text.Trim();
            uncertain = true;
            var created = await client.SendAsync(HttpMethod.Post, "", new
            {
                kind = "talking",
                materials,
                outputSeconds = VideoWorkflowInputs.OutputSeconds("talking", model.Video.Info?.DurationSeconds ?? 0, 5, 4),
                options = new { theme = creationTheme },
                constraints = new { clientInputSignature = inputSignature, creationTheme },
                analysisOption = analysisOption ?? "",
                providerId = Services.Settings.ActiveProviderId,
                resolution = Services.Settings.DefaultVideoResolution,
                aspectRatio = model.SelectedAspectRatio ?? "9:16",
                draftKey,
                analysisCent,
            }, lifetime.Token);
            RenderWorkflow(created);
            status.Text = "正在分析三套方案…";
            RenderWorkflow(await SendAsync("", null, HttpMethod.Get));
        }

        /// <summary>
        /// Uses the chosen plan for the main window's next video. A local plan edit is synced first;
        /// the workflow as the server then holds it must still carry the confirmed video price.
        /// </summary>
        internal Task ApplyRecommendationAsync(string id) => RunOperationAsync(async () =>
        {
            if (id.Length == 0 || !CurrentAudioReady() || confirm.IsChecked != true)
                throw new InvalidOperationException("请先选择方案并试听测时，再确认最终报价。");
            var videoCent = PriceCent("videoCent");
            var latest = SelectedEdit() is { } edit
                ? await SendAsync("", new { expectedStateRevision = Revision(), recommendationEdit = edit }, HttpMethod.Patch)
                : await SendAsync("", null, HttpMethod.Get);
            lifetime.Token.ThrowIfCancellationRequested();
            if (WorkflowText(latest, "selectedRecommendationId") != id
                || WorkflowText(WorkflowField(latest, "quote"), "videoCent") != videoCent.ToString())
            {
                RenderWorkflow(latest);
                confirm.IsChecked = false;
                throw new InvalidOperationException("任务或报价已更新，请查看并重新确认。");
            }
            current = latest;
            uncertain = false;
            if (!SameAccount() || !CurrentAudioReady())
                throw new InvalidOperationException("账号、素材或配音已变化，请重新核对。");
            page.ViewModel.ApplyVideoWorkflow(current, "native", 0, null);
            dialog.Hide();
        });
    }
}
