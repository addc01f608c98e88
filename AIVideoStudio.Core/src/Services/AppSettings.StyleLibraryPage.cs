namespace AIVideoStudio.Core.Services;

public sealed partial class AppSettings
{
    /// <summary>The cloud task the style library last handed to the background, so it can be found after the page is left.</summary>
    public string? LastBackgroundTaskId { get; set; }

    /// <summary>The team's local image renderer; without it the companion accessory flows are unavailable.</summary>
    public string? RendererBaseUrl { get; set; }
}
