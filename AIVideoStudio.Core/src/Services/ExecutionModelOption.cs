namespace AIVideoStudio.Core.Services;

/// <summary>
/// A service that can carry out a video replacement, as the execution picker offers it.
/// <see cref="DataIdentity"/> is what a request names it by; empty asks for the cloud's default.
/// </summary>
public sealed record ExecutionModelOption(ExecutionModelOption.Service Model, string DataIdentity, bool NativeVideoReplacement = false)
{
    /// <summary>The model behind an option; <see cref="IsCloudDefault"/> marks the cloud's own default service.</summary>
    public sealed record Service(string Value, bool IsCloudDefault);

    public static Service CloudDefault { get; } = new("cloud-default", true);

    /// <summary>The public services, by the place the picker lists them; any other model is a private service.</summary>
    public static IReadOnlyDictionary<string, int> StablePublicServiceIndex { get; } =
        new Dictionary<string, int>(StringComparer.Ordinal) { [CloudDefault.Value] = 0 };

    public string Value => Model.Value;
}
