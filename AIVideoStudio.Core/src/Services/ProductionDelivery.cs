namespace AIVideoStudio.Core.Services;

/// <summary>
/// The outcome of one finished production job of a style that still has to reach the user: where
/// it was to be saved, how far that got (<see cref="ProductionDeliveryState"/>,
/// <see cref="SaveDeliveryOutcome"/>) and what the user is told to do.
/// </summary>
public sealed record ProductionDelivery(string StyleId, string JobId, string? OutputPath, string Title, DateTimeOffset FinishedAt,
    string? Folder, string? Error, string State, string Outcome, string Note);

public static class ProductionDeliveryState
{
    public const string SaveFailed = "SAVE_FAILED";
}

public static class SaveDeliveryOutcome
{
    /// <summary>The result is kept by the service until the user picks a folder to save it to.</summary>
    public const string FolderPickerPending = "FOLDER_PICKER_PENDING";
}
