namespace AIVideoStudio.App.Controls;

/// <summary>One dialog for <see cref="AppDialogs.ShowAsync"/>. Button texts left null take the kind's defaults.</summary>
public sealed class AppDialogRequest
{
    public AppDialogKind Kind { get; init; } = AppDialogKind.Info;
    public string Title { get; init; } = "";
    public string? Message { get; init; }
    public string? Detail { get; init; }
    public string? Meta { get; init; }
    public string? AutomationId { get; init; }
    public string? PrimaryText { get; init; }
    public string? SecondaryText { get; init; }
    public string? CloseText { get; init; }

    /// <summary>Null leaves it to the kind: only Danger gets the red primary button.</summary>
    public bool? PrimaryIsDanger { get; init; }

    /// <summary>The same message shown again within a few seconds is skipped.</summary>
    public bool Deduplicate { get; init; } = true;
}
