/*
 * Gathers, uploads and posts the materials for one video workflow analysis. PrepareAnalysisAsync
 * filters the session's supplements by mode and adds newly uploaded images and the current video.
 * It then removes duplicates, checks for missing roles and sends a single POST whose reply is
 * applied to the session. UploadMaterialAsync performs each upload and caches the result in
 * uploadedPaths, so a later analysis of unchanged files reuses earlier uploads.
 */
using System.IO;
using System.Net.Http;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class VideoWorkflowSession
    {
        private async Task PrepareAnalysisAsync()
        {
            // Extend mode needs a continuation video before anything else; when there is none, one
            // is prepared from the current video as a prefix_video.
            if (CurrentMode() == "extend" && !supplements.Any(x => x.Role == "continuation_video"))
            {
                if (!File.Exists(page.ViewModel.Video.Path)) throw new InvalidOperationException("请先选择当前视频。");
                await PreparePrefixVideoAsync(new WorkflowMaterial("prefix_video", null, "", null, page.ViewModel.Video.Path, null));
                // PreparePrefixVideoAsync is expected to add a continuation_video entry for the prefix video; if it
                // still has not appeared, analysis stops here instead of sending an incomplete
                // extend request.
                if (!supplements.Any(x => x.Role == "continuation_video"))
                    throw new InvalidOperationException("续写素材尚未准备好，请重新选择当前视频。");
            }
            // Snapshot of the supplements to send: extend drops reference and source videos, and
            // every other mode drops the extend-only roles. Uploads made below are appended to
            // this same list.
            var frozen = supplements.Where(x => CurrentMode() == "extend"
                ? x.Role is not "reference_video" and not "source_video"
                : x.Role is not "prefix_video" and not "end_frame" and not "continuation_video").ToList();
            var firstBackground = supplements.FirstOrDefault(x => x.Role == "background") ?? materials.FirstOrDefault(x => x.Role == "background");
            frozen = frozen.Where(x => x.Role is not "background").ToList();

            // Outside extend, images are uploaded with distinct roles; in extend, every image,
            // including product images, is sent as product.
            if (CurrentMode() != "extend")
            {
                if (page.ViewModel.VideoUsesSpecifiedModel)
                    await AddMaterialAsync(page.ViewModel.AppearanceImage.Path, "identity");
                foreach (var path in page.ViewModel.AllImagePaths) await AddMaterialAsync(path, "outfit");
                foreach (var item in page.ViewModel.ProductImages) await AddMaterialAsync(item.Path, "product");
            }
            else
            {
                foreach (var path in page.ViewModel.AllImagePaths.Concat(page.ViewModel.ProductImages.Select(x => x.Path))) await AddMaterialAsync(path, "product");
            }

            // The current video becomes the reference only if no reference_video supplement
            // survived the filtering.
            if (CurrentMode() != "extend" && !frozen.Any(x => x.Role == "reference_video"))
                await AddMaterialAsync(page.ViewModel.Video.Path, "reference_video");
            if (CurrentMode() == "background" && firstBackground is not null) frozen.Add(firstBackground);

            // Keeps the first entry for each role and URL pair, so an image already present as a
            // supplement, or uploaded twice, is sent once.
            frozen = frozen.GroupBy(x => (x.Role, x.Url)).Select(x => x.First()).ToList();
            string? missing = VideoWorkflowPresentation.MissingMaterial(CurrentMode(), frozen.Select(x => x.Role));
            if (missing is not null) throw new InvalidOperationException(missing);
            AnalysisOption? option = await Services.ResolveAnalysisOptionAsync(lifetime.Token);
            // targetSeconds is 1 only in background mode with a background image, otherwise 3;
            // promptMessageId is the prefix video's source job, or empty.
            var response = await client.SendAsync(HttpMethod.Post, "", new
            {
                mode = CurrentMode(),
                materials = frozen.Select<WorkflowMaterial, object>(MaterialReference),
                options = new { title = page.ViewModel.Title, theme = theme.Text.Trim(), candidateCount = 2, goal = "automatic", targetSeconds = CurrentMode() == "background" && firstBackground is not null ? 1 : 3, audio = true, keepDuration = CurrentMode() == "extend" },
                idea = theme.Text.Trim(),
                referenceCopy = "",
                mediaModel = OutputSeconds(),
                analysisModel = option?.OptionId ?? "",
                providerId = Services.Settings.ActiveProviderId,
                resolution = Services.Settings.DefaultVideoResolution,
                aspectRatio = page.ViewModel.SelectedAspectRatio ?? "9:16",
                promptMessageId = frozen.FirstOrDefault(x => x.Role == "prefix_video")?.SourceJobId ?? "",
                draftKey
            }, lifetime.Token);
            // The draft key is replaced after each reply, so the next analysis posts with a fresh
            // 32-character key.
            ApplyWorkflowReply(response, false); draftKey = Guid.NewGuid().ToString("N");
            status.Text = $"素材已准备好。本次分析 {QuotedPrice("analysisCent")}，正在准备模型建议。";

            async Task AddMaterialAsync(string path, string role)
            {
                // Blank, missing or excluded paths are skipped silently rather than failing the
                // analysis.
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path) && !excludedImages.Contains(path))
                    frozen.Add(await UploadMaterialAsync(path, role, null, null));
            }
        }

        private async Task<WorkflowMaterial> UploadMaterialAsync(string path, string role, string? sourceAssetId = null, string? sourceJob = null)
        {
            if (role == "reference_video")
            {
                // Only the currently selected video is validated by the view model, matched
                // ignoring case.
                if (string.Equals(path, page.ViewModel.Video.Path, StringComparison.OrdinalIgnoreCase))
                    page.ViewModel.ValidateSelectedReferenceVideo();
                // The small tolerance lets a clip measured at exactly 15 seconds, or a rounding
                // hair above it, pass.
                if (VideoDurationSeconds(path) > 15.000001) throw new InvalidOperationException("参考视频超过 15 秒，请重新选择并确认截取前 15 秒后再分析。");
            }
            // The last write time in the key means an edited file gets a new key and is uploaded
            // again.
            string cacheKey = $"{role}:{path}:{File.GetLastWriteTimeUtc(path).Ticks}:{sourceAssetId}";
            // A cache hit returns a copy carrying the caller's job id, leaving the cached record
            // unchanged.
            if (uploadedPaths.TryGetValue(cacheKey, out var cached)) return cached with { SourceJobId = sourceJob };
            var data = await client.UploadAsync(path, role, lifetime.Token, sourceAssetId);
            // The url and assetId come from the upload reply; background gets its own display
            // label, and all other roles share one.
            var material = new WorkflowMaterial(role, sourceJob, WorkflowText(data, "url"), WorkflowText(data, "assetId"), path, role == "background" ? "背景图" : "已选择视频");
            uploadedPaths[cacheKey] = material;
            return material;
        }
    }
}
