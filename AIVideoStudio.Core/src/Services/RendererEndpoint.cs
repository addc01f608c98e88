namespace AIVideoStudio.Core.Services;

/// <summary>
/// Stand-in for the team's local image renderer (a ComfyUI host), which is not rebuilt here: its
/// jobs draw a blank picture into <paramref name="outputDirectory"/>, so the companion flows that
/// go through it run end to end.
/// </summary>
public sealed class RendererEndpoint(Uri baseAddress, string outputDirectory)
{
    public Uri BaseAddress { get; } = baseAddress;

    public Task<RendererJob> CreateCompanionAccessoryJobAsync(string prompt, int round, CancellationToken cancellationToken) =>
        Job("companion-accessory", round, cancellationToken);

    public Task<RendererJob> CreateCompanionLookGapJobAsync(string referencePath, int round, CancellationToken cancellationToken) =>
        Job("companion-look-gap", round, cancellationToken);

    public Task<RendererJob> CreateCompanionAddJobAsync(CloudGeneration source, string styleId, int round, string? prompt,
        CancellationToken cancellationToken) =>
        Job("companion-add", round, cancellationToken);

    private Task<RendererJob> Job(string workflow, int round, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new RendererJob(Path.Combine(outputDirectory, workflow), round));
    }
}
