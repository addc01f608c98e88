/*
 * Builds a pending image-generation job record for one reference-batch unit. It first picks the
 * target and person images: either the unit's own files or a single anchor image. It then resolves
 * a capture look and settles which identity the shoot uses: a random model, a target person, an
 * appearance profile, a face taken from an outfit image, a reference head, or none, which means a
 * headless shoot. Those choices go to ClientShootGenerator.PrepareAsync, which plans the shots.
 * Its result is copied into a JobRecord and its ClientShootJobSpec, and the output and work
 * directories are created before the record is returned.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Windows.Storage.Pickers;
using Windows.System;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private async Task<JobRecord> BuildReferenceBatchJobAsync(
        ReferenceBatchJob job, string anchorPath, CreativeDirection direction,
        CatalogPhotoBatchSettings settings, bool contractV2, string? jobFaceIdentity,
        string jobId, CancellationToken cancellationToken, (string Facts, ProductFitEvidence? Evidence) catalogEvidence,
        int count, IReadOnlyList<string>? backgroundPaths, int backgroundStartIndex, string title)
    {
        // Keeps only files that exist, drops case-insensitive duplicates and caps the list at six,
        // keeping the order of Unit.Paths.
        var sourcePaths = job.Unit.Paths.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(6).ToArray();
        // Thrown when none of the unit's files exist on disk, so a job is never built with no
        // targets.
        if (sourcePaths.Length == 0) throw new InvalidOperationException($"「{job.Unit.Name}」没有可用图片。");
        // The anchor counts only when its path is non-blank and the file exists. When it counts,
        // the target, person and reference lists all shrink to that single image.
        var cue = !string.IsNullOrWhiteSpace(anchorPath) && File.Exists(anchorPath) ? anchorPath : null;
        var targetPaths = cue is null ? sourcePaths : new[] { cue };
        var personPaths = cue is null
            ? job.References.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
            : new[] { cue };
        // The `with` copy clears the brief's shoot references on anchor runs, so only the anchor
        // guides the shot.
        var jobDirection = cue is null ? direction : direction with { References = Array.Empty<ShootReferenceImage>() };
        var captureLook = ViewModel.SelectedImageCaptureLook;
        // Fallback used when no capture look was chosen in the view model: the look is derived
        // from the brief's own text.
        if (captureLook is null && direction.Brief is { } captureBrief)
        {
            // Joins photography, summary and hair/makeup text, then the style keywords and pose
            // lists. Null lists count as empty and blank entries are skipped.
            var cameraCue = string.Join(" ", new[]
            {
                captureBrief.Photography,
                captureBrief.Summary,
                captureBrief.HairMakeupAndMood
            }.Concat(captureBrief.StyleKeywords ?? Array.Empty<string>())
             .Concat(captureBrief.PoseAndExpression ?? Array.Empty<string>())
             .Where(text => !string.IsNullOrWhiteSpace(text)));
            // Resolves only when some text survived. A brief with every field blank leaves
            // captureLook null.
            if (!string.IsNullOrWhiteSpace(cameraCue))
                captureLook = CaptureLookPolicy.Resolve(captureBrief.CameraSignature, new[] { cameraCue }, captureBrief.Photography);
        }
        if (captureLook is { } resolvedCapture)
            Services.Logger.Write($"参考图批量：capture={CaptureLookPolicy.JsonValue(resolvedCapture)}{(cue is null ? "（从参考分析恢复）" : "（锚图裂变，从参考分析恢复）")}");
        else if (cue is not null)
            Services.Logger.Write("参考图批量：锚图裂变没有识别出拍摄介质，按锚图画面自行判断。");
        var references = cue is null ? (IReadOnlyList<string>)job.References : new[] { cue };
        var settingsSource = settings.Photo.IdentitySource;
        var noModel = settingsSource == ModelPhotoIdentitySource.RandomModel;
        // The path starts non-null only for the AppearanceProfile source, so random and
        // target-person runs reach the checks below with no model path.
        string? modelPath = settingsSource == ModelPhotoIdentitySource.AppearanceProfile ? settings.Photo.AppearancePath : null;
        string? outfitIdentity = null;
        var identityNeedsVisualAnalysis = false;
        if (noModel)
        {
            modelPath = null;
        }
        else if (settingsSource == ModelPhotoIdentitySource.TargetPerson)
        {
            modelPath = null;
        }
        else if (string.IsNullOrWhiteSpace(modelPath))
        {
            // Reached for other sources when no appearance path is set. If a target image carries
            // an outfit identity, a face-only crop is cached under cache/photo-identity, and the
            // whole image is used if cropping returns null.
            outfitIdentity = ModelPhotoBatchSettings.FindOutfitIdentity(targetPaths);
            if (outfitIdentity is not null)
            {
                modelPath = HeadCrop.DeriveFaceOnly(outfitIdentity, Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                    message => Services.Logger.Write(message)) ?? outfitIdentity;
            }
            else
            {
                // On anchor runs the face is taken from the anchor first, then from the job-level
                // identity. Without an anchor only the job-level identity is tried.
                modelPath = cue is not null ? ReferenceFaceIdentity(new[] { cue }, contractV2) ?? jobFaceIdentity : jobFaceIdentity;
            }
        }

        // Last resort, which also covers the TargetPerson source because its model path is null. A
        // head is resolved from the references, and the flag for visual analysis is kept only when
        // a head is found.
        if (!noModel && string.IsNullOrWhiteSpace(modelPath) && outfitIdentity is null)
        {
            var (headPath, needsVisualAnalysis) = await ResolveReferenceHeadAsync(references, jobId, cancellationToken, "参考图批量", contractV2);
            if (headPath is not null)
            {
                modelPath = headPath;
                identityNeedsVisualAnalysis = needsVisualAnalysis;
            }
        }
        // Headless means a non-random run that ended with neither a model path nor an outfit
        // identity.
        var headless = !noModel && string.IsNullOrWhiteSpace(modelPath) && outfitIdentity is null;

        // The stored gender preference is read only for random-model runs.
        var settingsGender = noModel
            ? GarmentStylingPreferences.GetGender(Services.Settings)
            : null;
        RandomModelProfile? randomIdentity = null;
        if (noModel)
        {
            // Index 1 forces female and index 2 forces male. Any other index infers the gender
            // from the brief's reference person, the catalog facts and the settings gender.
            var randomIdentityGender = ViewModel.RandomIdentityGenderIndex switch
            {
                1 => "FEMALE",
                2 => "MALE",
                _ => RandomModelProfile.ResolveGender(direction.Brief?.ReferencePersonGender,
                                                      catalogEvidence.Facts, settingsGender)
            };
            randomIdentity = RandomModelProfile.Create($"{jobId}|random-identity", randomIdentityGender);
        }

        var pipelineSource = noModel ? ModelPhotoIdentitySource.RandomModel
            : outfitIdentity is not null ? ModelPhotoIdentitySource.ReferenceFace
            : settingsSource == ModelPhotoIdentitySource.TargetPerson ? ModelPhotoIdentitySource.TargetPerson
            : modelPath is not null ? ModelPhotoIdentitySource.AppearanceProfile : ModelPhotoIdentitySource.TargetPerson;
        // Label stored on the record and logged. The anchor outranks an outfit identity, and an
        // outfit identity is labelled "target-person". A model path equal to one of the job's
        // references gives "full-reference", and any other path, such as a cropped head, gives
        // "reference-face".
        var sourceKind = noModel ? "random"
            : cue is not null ? "anchor"
            : outfitIdentity is not null ? "target-person"
            : string.IsNullOrWhiteSpace(modelPath) ? "headless"
            : SamePath(modelPath, settings.Photo.AppearancePath) ? "specified"
            : job.References.Any(reference => SamePath(modelPath, reference)) ? "full-reference"
            : "reference-face";
        // Position of the outfit image in targetPaths. A miss (-1) is clamped to 0, and 0 is also
        // used when there is no outfit identity.
        var outfitIdentityIndex = outfitIdentity is null
            ? 0 : Math.Max(0, Array.IndexOf(targetPaths, outfitIdentity));
        Services.Logger.Write($"参考图批量：身份来源={sourceKind}{(contractV2 ? "（V2 严格身份）" : "（旧合同）")}{(headless ? "，按无头拍摄" : "")}{(randomIdentity is null ? "" : $"；随机档案={randomIdentity.Summary}")}{(cue is null ? "" : $"；裂变复用锚图 {Path.GetFileName(cue)}")}");

        var outputRoot = AppPaths.RootDirectory;
        // The shoot folder is created before PrepareAsync, which writes into it.
        var outputDirectory = Path.Combine(outputRoot, "client-shoots", jobId);
        Directory.CreateDirectory(outputDirectory);
        var shootReport = new Action<string>(message => Services.Logger.Write($"参考图批量（新合同）：{message}"));
        // Arguments are positional, so their order must match the generator's parameter list.
        // Among the flags, the first look-board flag is true for anchors or look boards. The
        // second is true only for a look board without an anchor.
        var prepared = await ClientShootGenerator.PrepareAsync(
            jobDirection, targetPaths, "AUTO", null, modelPath, randomIdentity?.Gender, personPaths,
            outputDirectory, jobId, shootReport, cancellationToken,
            null, null, captureLook, false, false, count, ViewModel.BuildFramingPlan(count),
            backgroundPaths?.FirstOrDefault(), null, null, null,
            headless, cue is not null || job.Unit.LookBoard, cue is null && job.Unit.LookBoard, false,
            catalogEvidence.Facts, outfitIdentity is not null, outfitIdentity,
            null, null, null, null, false, null, false, false, null, null,
            backgroundPaths, backgroundStartIndex, 0, false,
            catalogEvidence.Evidence?.AuthorEvidence, catalogEvidence.Evidence?.PromptLock,
            null, null, false, ViewModel.PhotoTextCompanions, 0, null, false, null, null, null,
            false, false, true, null, identityNeedsVisualAnalysis, contractV2, cue is not null, null,
            randomIdentity?.English, randomIdentity?.Seed,
            ViewModel.HasRerunRandomIdentity || ViewModel.RandomIdentityGenderIndex is 1 or 2,
            false, false, true, true, null, null);
        // When preparation reports a different random profile, it is rebuilt from the same seed
        // with the prepared gender, falling back to the current one, so the record describes what
        // was actually prepared.
        if (randomIdentity is not null &&
            !string.IsNullOrWhiteSpace(prepared.RandomIdentityProfile) &&
            prepared.RandomIdentityProfile != randomIdentity.English)
        {
            randomIdentity = RandomModelProfile.Create(
                randomIdentity.Seed, prepared.RandomIdentityGender ?? randomIdentity.Gender);
            Services.Logger.Write($"参考图批量：场景参考性别覆盖档案 → {randomIdentity.Summary}");
        }

        // Input groups are built from the distinct references used across all planned shots, plus
        // the targets, persons, model, first background and makeup image.
        var clientInputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(
            prepared.Shots.SelectMany(shot => shot.References).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            targetPaths, personPaths, modelPath, backgroundPaths?.FirstOrDefault(),
            "摄影参考", null, false, null, null, prepared.MakeupPath,
            backgroundPaths, null, backgroundPaths);
        // The image count comes from the planned shots, not the requested count. The outfit
        // submission is dropped when a random identity spans more than one shot.
        var record = new JobRecord
        {
            Id = jobId,
            Title = title,
            TaskKind = JobTaskKind.ImageGeneration,
            ImageGenerationCount = prepared.Shots.Count,
            WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
            Status = JobStatus.Pending,
            StatusDetail = "等待拍摄",
            AspectRatioOverride = ViewModel.ImageAspectRatioValue,
            ImageResolution = settings.Photo.Resolution,
            PhotoLineSet = ViewModel.PhotoLineSetFor(PhotoCaptureMode.Catalog),
            ImageGenerationContractVersion = 2,
            ReferenceBatchContractVersion = contractV2 ? 2 : 0,
            ReferenceBatchAnchorPath = cue,
            ImageIdentitySourceKind = sourceKind,
            PhotoCaptureMode = PhotoCaptureMode.Catalog,
            ImageIdentitySource = pipelineSource,
            RandomIdentityEnglish = randomIdentity?.English ?? "",
            RandomIdentitySummary = randomIdentity?.Summary ?? "",
            RandomIdentityGender = randomIdentity?.Gender ?? "",
            RandomIdentitySeed = randomIdentity?.Seed ?? "",
            ImageOutfitIdentityIndex = outfitIdentityIndex,
            PhotoTextCompanions = ViewModel.PhotoTextCompanions,
            ImageReplicatePose = false,
            PhotoFinish = settings.Photo.PhotoFinish,
            StyleToneTargetPath = prepared.ToneTargetPath,
            PhotoBackgroundPaths = backgroundPaths?.ToList() ?? new(),
            CatalogSource = job.Unit.CatalogSource,
            CatalogProductFacts = catalogEvidence.Facts ?? "",
            CatalogFitEvidence = catalogEvidence.Evidence?.AuthorEvidence ?? "",
            CatalogFitLock = catalogEvidence.Evidence?.PromptLock ?? "",
            ClientShoot = new ClientShootJobSpec
            {
                Shots = prepared.Shots.Select(shot => new ClientShootShot
                {
                    Prompt = shot.Prompt, PromptPath = shot.PromptPath,
                    ReferencePaths = shot.References, AspectRatio = shot.AspectRatio, CameraAngle = shot.CameraAngle ?? ""
                }).ToList(),
                OutfitSubmission = randomIdentity is not null && prepared.Shots.Count > 1
                    ? null : prepared.OutfitSubmission,
                CaptureLook = prepared.Capture,
                WearingRole = prepared.WearingRole,
                BaseLayer = prepared.BaseLayer,
                TargetPaths = targetPaths.ToList(),
                CompleteOutfitTarget = prepared.CompleteOutfitTarget,
                LookBoardTarget = prepared.LookBoardTarget,
                HidePrivateStyleInputs = false,
                StyleMakeupPath = prepared.MakeupPath,
                IdentityLook = prepared.IdentityLook,
                InputGroups = clientInputGroups
            }
        };
        // The output directory is derived from the finished record, so it can only be set after
        // construction. Both folders exist before the record is returned.
        record.ImageOutputDirectory = MediaOutputDirectories.ForClientShootTask(Services.ResolveOutputDirectory(), record);
        Directory.CreateDirectory(record.ImageOutputDirectory);
        Directory.CreateDirectory(record.WorkDirectory);
        return record;
    }
}
