using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private static void ShowCandidatePreview(Image large, Image thumbnail, TextBlock selectedLabel, (string Path, string Label) source)
    {
        SetPreview(large, source.Path);
        // If the full-size path yields no image, the already loaded thumbnail stands in so the
        // large preview is not left blank.
        if (large.Source == null && thumbnail.Source != null)
        {
            large.Source = thumbnail.Source;
        }
        selectedLabel.Text = source.Label;
    }

#if false // second copy: ImportPhotoBatches (.PhotoBatchImport) counts the checked batches on its button itself
    private static void RefreshBatchImportButton(ContentDialog dialog, HashSet<string> selected)
    {
        // The button always shows the count, including zero, and is enabled only when at least one
        // batch is selected.
        dialog.PrimaryButtonText = selected.Count > 0 ? $"引入 {selected.Count} 个批次" : "引入 0 个批次";
        dialog.IsPrimaryButtonEnabled = selected.Count > 0;
    }

    private static void SetBatchSelected(ContentDialog dialog, HashSet<string> selected, BuyerShowPhotoBatch batch, bool isSelected)
    {
        if (isSelected)
        {
            selected.Add(batch.Id);
        }
        else
        {
            selected.Remove(batch.Id);
        }
        // Every selection change refreshes the button so its count and enabled state stay in step
        // with the set.
        RefreshBatchImportButton(dialog, selected);
    }

    private static bool IsBatchSelected(HashSet<string> selected, BuyerShowPhotoBatch batch) => selected.Contains(batch.Id);
#endif

    private async Task AnalyzeLongVideoAsync()
    {
        var project = LongVideoWorkspaceControl.Project;
        if (!project.CanAnalyze)
        {
            return;
        }
        // The half second of slack lets a video that reports slightly over three minutes through
        // the limit.
        if (project.ReferenceDuration.TotalSeconds > 180.5)
        {
            await ShowLongVideoMessageAsync("参考视频太长",
                $"长视频目前最多支持 {LongVideoLimits.MaxReferenceLabel}，当前参考视频是 {project.ReferenceVideoDurationLabel}。\n"
                + "请选择 3 分钟以内的视频；重新选择时超长部分会自动截取，原文件不会被修改。");
            return;
        }

        var confirm = new ContentDialog
        {
            Title = "开始分析长视频",
            Content = new TextBlock
            {
                Text = "会调用云端视觉模型读取整段参考视频和当前参考素材，按接口计费；只生成结构、角色识别和分段计划，不生成视频。继续？",
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = "开始分析",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        project.BeginAnalysis();
        // The counter lets a newer analysis supersede this one; every result and failure path
        // below checks it so a stale run never touches the project.
        var version = ++_longVideoAnalysisVersion;
        try
        {
            var settings = Services.Settings;
            var http = Services.HttpClient;
            Action<string> log = Services.Logger.Write;
            var billing = new CloudBillingClient(http, () => settings, log);
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(20));
            _longVideoAnalysisCts = timeout;

            var options = await billing.GetAnalysisOptionsAsync(timeout.Token);
            // A whole-video route is preferred; the usage-based lookup with the saved option id is
            // only the fallback.
            var option = options.ResolveWholeVideo() ?? options.ResolveForUsage(false, settings.AnalysisOptionId);
            if (option == null)
            {
                throw new InvalidOperationException("云端还没有可用的整段视频分析线路，请先在后台配置分析模型。");
            }

            // Captured once so the plan is applied with the same identity path that was sent, even
            // if the project changes meanwhile.
            var identityImagePath = project.IdentityImagePath;
            var identityIncluded = !string.IsNullOrWhiteSpace(identityImagePath);
            var images = new List<string>();
            var roles = new List<string>();
            if (!string.IsNullOrWhiteSpace(project.IdentityImagePath))
            {
                images.Add(project.IdentityImagePath);
                roles.Add("explicit identity portrait; face and hair only; not a look");
            }

            var subjects = project.Subjects
                .Select(subject =>
                {
                    var model = subject.ToModel();
                    // Missing or blank paths are dropped here, and subjects left with no images
                    // are excluded from both the upload and the prompt.
                    model.ImagePaths = model.ImagePaths.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).ToList();
                    return model;
                })
                .Where(subject => subject.ImagePaths.Count > 0)
                .ToArray();
            foreach (var subject in subjects)
            {
                // Any kind other than person or object is described to the model as a pet.
                var kind = JobSubjectKinds.Normalize(subject.Kind);
                var role = kind switch
                {
                    "person" => "additional person; face/hair/body identity only; not the primary person, a look, garment, product or scene",
                    "object" => "additional object/product; shape/colour/material/markings only; not a person, clothing or scene",
                    _ => "additional pet; species/breed/coat/body identity only; not a human, look, garment, product or scene",
                };
                foreach (var path in subject.ImagePaths)
                {
                    // Rechecked since the file may have vanished after the earlier filter.
                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    {
                        images.Add(path);
                        roles.Add($"explicit additional subject \"{subject.DisplayLabel}\" ({kind}); {role}");
                    }
                }
            }
            foreach (var image in project.Images)
            {
                images.Add(image.Path);
                roles.Add("supplied reference image; role unknown; classify by content");
            }
            // The background plate is not counted here, so a background alone is not enough to
            // analyse.
            if (images.Count == 0)
            {
                throw new InvalidOperationException("至少添加一张参考图。");
            }

            // Counted before the background plate is appended, so the prompt's reference count
            // excludes the background.
            var referenceImageCount = images.Count;
            // Zero means no background; otherwise the index is one-based, taken after the add, so
            // a plate following three references gets 4.
            var backgroundImageIndex = 0;
            if (!string.IsNullOrWhiteSpace(project.BackgroundImagePath) && File.Exists(project.BackgroundImagePath))
            {
                images.Add(project.BackgroundImagePath);
                roles.Add("target background plate; replaces the scene in every segment; never a garment, look or identity");
                backgroundImageIndex = images.Count;
            }

            var removed = ViewModel.CaptureVideoAccessoryRemoval();
            var removedCustom = ViewModel.CaptureVideoAccessoryRemovalCustom();
            var prompt = LongVideoIntentPrompt.Build(referenceImageCount, project.HasIdentity, removed, removedCustom, backgroundImageIndex, subjects);
            var frameSource = new FfmpegVideoFrameSource(BundledFfmpeg.Locate(null, "ffmpeg.exe")
                ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法读取参考视频。"));
            var preparation = new JointVideoPreparation(http, billing, frameSource, log);
            // A timestamped folder per run keeps the outputs of separate analyses apart; two runs
            // within one second would share it.
            var directory = Path.Combine(AppPaths.RootDirectory, "long-video-analysis", DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            // Preparation runs off the UI thread; the token cancels both the queued task and the
            // work itself after twenty minutes.
            var result = await Task.Run(
                () => PrepareLongVideoAsync(preparation, project, option, images, roles, prompt, directory, timeout.Token),
                timeout.Token);
            // A newer analysis started while this one ran; its result is dropped without applying
            // the plan or reporting.
            if (version != _longVideoAnalysisVersion)
            {
                return;
            }

            var plan = LongVideoIntentPlan.Parse(result.Plan.RawJson);
            // A failed snapshot save is only logged so that it never discards an already paid
            // analysis.
            try
            {
                LongVideoAnalysisStore.SaveProject(directory, new LongVideoAnalysisProject
                {
                    ReferenceVideoPath = project.ReferenceVideoPath,
                    IdentityImagePath = project.IdentityImagePath,
                    IdentityIncluded = identityIncluded,
                    ImagePaths = project.Images.Select(image => image.Path).ToList(),
                    Subjects = project.Subjects.Select(subject => subject.ToModel()).ToList(),
                });
            }
            catch (Exception ex)
            {
                Services.Logger.Write("保存长视频分析项目快照失败：" + ex.Message);
            }
            // Checked again because the snapshot save may have run long enough for another
            // analysis to start.
            if (version != _longVideoAnalysisVersion)
            {
                return;
            }

            DetachLongVideoGenerationWatch();
            project.ApplyPlan(plan, identityIncluded, identityImagePath, directory);
            _longVideoAnalysisCts = null;
            Services.Logger.Write($"长视频分析完成：{plan.Summary}，扣 {result.ChargedCent} 分。");
            // The charge is appended to the status text only when something was actually charged.
            App.ViewModel.StatusBar = "长视频分析完成：" + plan.Summary + (result.ChargedCent > 0 ? $"，扣 {result.ChargedCent} 分" : "");
        }
        catch (OperationCanceledException)
        {
            _longVideoAnalysisCts = null;
            // Timeouts and cancellations report failure only for the current run, with a fixed
            // message and no dialog.
            if (version == _longVideoAnalysisVersion)
            {
                project.FailAnalysis("分析超时或已取消，请重试。");
            }
        }
        catch (Exception ex)
        {
            _longVideoAnalysisCts = null;
            if (version != _longVideoAnalysisVersion)
            {
                return;
            }
            project.FailAnalysis(ex.Message);
            Services.Logger.Write("长视频分析失败：" + ex);
            App.ViewModel.StatusBar = "长视频分析失败：" + ex.Message;
            await ShowLongVideoMessageAsync("长视频分析失败", ex.Message);
        }
    }
}
