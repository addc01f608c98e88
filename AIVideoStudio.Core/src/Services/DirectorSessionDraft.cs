namespace AIVideoStudio.Core.Services;

/// <summary>
/// A full-look plan asked of the cloud for a garment, kept on this machine from before it is sent
/// until its session is read back. <see cref="Key"/> is the request key the cloud knows it by
/// before it has an operation id; RequestSubmitted is set just before the create call, so a plan
/// whose answer was lost is looked up again rather than paid twice.
/// </summary>
public sealed record DirectorSessionDraft(
    string Garment,
    string Style,
    string Key,
    int Count,
    string[] Sources,
    string Gender,
    CloudGarmentClient.BoardModelReference? ModelReference,
    string[] SavedItemIds,
    long CreatedAt,
    string? Operation,
    string? State,
    string? Error,
    int WorkflowVersion,
    bool RequestSubmitted)
{
    /// <summary>The stylist's extra wishes shown with the plan.</summary>
    public string Notes { get; init; } = "";
}
