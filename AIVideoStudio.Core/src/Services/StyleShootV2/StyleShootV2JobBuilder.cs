/*
 * Turns a prepared V2 shoot into a queued client-shoot job record. It writes each shot's prompt to
 * a numbered file under the work folder and builds one job shot per prepared shot. It then gathers
 * the reference pictures of all shots into the job's input groups. Request settings and the
 * prepared capture look are copied onto the record. Target-mode flags are derived along the way:
 * Partial leaves CompleteOutfitTarget false, while CompleteLookBoard sets both
 * CompleteOutfitTarget and LookBoardTarget.
 */
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

public static class StyleShootV2JobBuilder
{
    /// <summary>
    /// The queued client-shoot job of a prepared V2 shoot; each shot's prompt is written to
    /// prompts/shot-NN.txt in the work folder.
    /// </summary>
    public static async Task<JobRecord> BuildAsync(string jobId, string title, StyleShootV2Request request,
        StyleShootV2Prepared prepared, IReadOnlyList<string> productPool, string outputDirectory, string workDirectory,
        PhotoStyleReference? reference, CancellationToken cancellationToken)
    {
        // CreateDirectory returns the existing folder when it is already there, so a rebuilt job
        // reuses the same prompts folder and overwrites its files.
        var promptDirectory = Directory.CreateDirectory(Path.Combine(workDirectory, "prompts")).FullName;
        Directory.CreateDirectory(outputDirectory);
        var shots = new List<ClientShootShot>();
        for (var index = 0; index < prepared.Shots.Count; index++)
        {
            var shot = prepared.Shots[index];
            // The number counts from one and has at least two digits: index 0 gives shot-01.txt,
            // index 9 gives shot-10.txt, and index 99 gives shot-100.txt.
            var promptPath = Path.Combine(promptDirectory, $"shot-{index + 1:00}.txt");
            // If cancellation stops this loop, the prompt files already written stay on disk and
            // no job record is returned.
            await File.WriteAllTextAsync(promptPath, shot.Prompt, cancellationToken);
            shots.Add(new ClientShootShot
            {
                Prompt = shot.Prompt,
                PromptPath = promptPath,
                ReferencePaths = shot.References.ToArray(),
                AspectRatio = shot.AspectRatio,
                CameraAngle = shot.CameraAngle,
            });
        }
        // A picture used by several shots goes into the input groups once, at its first place;
        // paths differing only in letter case count as the same picture.
        var references = shots.SelectMany(shot => shot.ReferencePaths).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        // ImageGenerationCount equals the number of shots, one image per prompt file.
        return new JobRecord
        {
            Id = jobId,
            Title = title,
            TaskKind = JobTaskKind.ClientShoot,
            ImageGenerationCount = shots.Count,
            ImageOutputDirectory = outputDirectory,
            WorkDirectory = workDirectory,
            Status = JobStatus.Queued,
            StatusDetail = "等待拍摄",
            AspectRatioOverride = request.AspectRatio,
            ImageResolution = request.Resolution,
            PhotoLineSet = request.Line,
            ImageGenerationContractVersion = 2,
            PhotoStyleReference = reference,
            RandomIdentityEnglish = request.RandomIdentityProfile,
            RandomIdentitySummary = request.RandomIdentitySummary,
            RandomIdentityGender = request.RandomIdentityGender,
            RandomIdentitySeed = request.RandomIdentitySeed,
            ClientShoot = new ClientShootJobSpec
            {
                Shots = shots,
                CaptureLook = CaptureLookPolicy.JsonValue(prepared.Capture),
                WearingRole = request.TargetRole,
                TargetPaths = productPool.ToList(),
                CompleteOutfitTarget = request.TargetMode != StyleShootV2TargetMode.Partial,
                LookBoardTarget = request.TargetMode == StyleShootV2TargetMode.CompleteLookBoard,
                WhiteBoardTarget = request.TargetMode == StyleShootV2TargetMode.CompleteWhiteBoard,
                InputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(references, productPool, [], null, null,
                    "风格参考", null, false, null, null, null, null, null, null),
            },
        };
    }
}
