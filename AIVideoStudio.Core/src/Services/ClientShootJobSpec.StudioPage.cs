namespace AIVideoStudio.Core.Services;

public sealed partial class ClientShootJobSpec
{
    /// <summary>The shoot's target images: the recorded targets, else the 商品图 group that records without them keep.</summary>
    public IReadOnlyList<string> ResolveTargetPaths() =>
        TargetPaths.Count > 0 ? TargetPaths
            : InputGroups.FirstOrDefault(group => group.Label == "商品图")?.Paths ?? [];
}
