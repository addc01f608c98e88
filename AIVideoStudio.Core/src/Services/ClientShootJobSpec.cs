using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The prepared part of a client shoot job: its shots and what they were prepared from. Stored
/// with the job record.
/// </summary>
public sealed partial class ClientShootJobSpec
{
    public List<ClientShootShot> Shots { get; set; } = new();
    /// <summary>The capture look as its JSON value (<see cref="CaptureLookPolicy.JsonValue"/>).</summary>
    public string CaptureLook { get; set; } = "";
    public string WearingRole { get; set; } = "";
    public string BaseLayer { get; set; } = "";
    public List<string> TargetPaths { get; set; } = new();
    public bool CompleteOutfitTarget { get; set; }
    public bool LookBoardTarget { get; set; }
    public bool WhiteBoardTarget { get; set; }
    public bool HidePrivateStyleInputs { get; set; }
    public string? PublicStylePreviewPath { get; set; }
    public string? StyleMakeupPath { get; set; }
    public string? BodyReferencePath { get; set; }
    public bool IdentityLook { get; set; }
    public List<ClientShootInputGroup> InputGroups { get; set; } = new();
    /// <summary>The outfit session the shots were prepared from; null when they share no outfit.</summary>
    public StyleOutfitSubmissionManifest? OutfitSubmission { get; set; }

    /// <summary>True once any shot reached the provider or holds a billing authorization.</summary>
    [JsonIgnore]
    public bool HasSubmittedOrAuthorizedShot =>
        Shots.Any(shot => !string.IsNullOrWhiteSpace(shot.TaskId) || !string.IsNullOrWhiteSpace(shot.UsageId));

    /// <summary>The groups of everything chosen for the shoot, before it is prepared.</summary>
    public static List<ClientShootInputGroup> BuildInputGroups(
        IReadOnlyList<string> targets, IReadOnlyList<string> styleFiles, string? modelPath,
        string? backgroundPath, string? outfitSheetPath, string styleLabel,
        IReadOnlyList<string>? backgroundPaths, string? bodyReferencePath)
    {
        var groups = new List<ClientShootInputGroup>();
        Add(groups, "商品图", targets, null);
        Add(groups, styleLabel, styleFiles, null);
        Add(groups, "模特", [modelPath], null);
        Add(groups, "背景", backgroundPaths is { Count: > 0 } ? backgroundPaths : [backgroundPath], null);
        Add(groups, "搭配", [outfitSheetPath], null);
        Add(groups, "身体参考", [bodyReferencePath], null);
        return groups;
    }

    /// <summary>
    /// The groups of the inputs the prepared shots actually send. References that belong to no
    /// input (prepared copies) are listed last, except when the style's private inputs are hidden:
    /// then only the public preview stands for the style.
    /// </summary>
    public static List<ClientShootInputGroup> BuildInputGroupsFromReferences(
        IReadOnlyList<string> references, IReadOnlyList<string> targets, IReadOnlyList<string> styleFiles,
        string? modelPath, string? backgroundPath, string styleLabel, string? publicStylePreviewPath,
        bool hidePrivateStyleInputs, string? outfitSheetPath, string? lookPath, string? makeupPath,
        IReadOnlyList<string>? backgroundPaths, string? bodyReferencePath, IReadOnlyList<string>? userBackgroundPaths)
    {
        var unused = references.Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var groups = new List<ClientShootInputGroup>();
        Add(groups, "商品图", targets, unused);
        if (hidePrivateStyleInputs) Add(groups, styleLabel, [publicStylePreviewPath], null);
        else Add(groups, styleLabel, styleFiles, unused);
        Add(groups, "模特", [modelPath], unused);
        Add(groups, "用户背景", userBackgroundPaths, unused);
        Add(groups, "背景", backgroundPaths is { Count: > 0 } ? backgroundPaths : [backgroundPath], unused);
        Add(groups, "搭配", [outfitSheetPath], unused);
        Add(groups, "LOOK", [lookPath], unused);
        Add(groups, "妆容", [makeupPath], unused);
        Add(groups, "身体参考", [bodyReferencePath], unused);
        if (!hidePrivateStyleInputs) Add(groups, "其他参考", unused.ToArray(), null);
        return groups;
    }

    /// <summary>
    /// Adds the non-empty paths as one group. With <paramref name="unused"/>, only paths still in it
    /// are taken and each is taken out, so a picture shows in one group only.
    /// </summary>
    private static void Add(List<ClientShootInputGroup> groups, string label, IEnumerable<string?>? paths, List<string>? unused)
    {
        var kept = (paths ?? []).Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(path => path!)
            .Where(path => unused is null || unused.RemoveAll(item => string.Equals(item, path, StringComparison.OrdinalIgnoreCase)) > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (kept.Length > 0) groups.Add(new ClientShootInputGroup(label, kept));
    }
}
