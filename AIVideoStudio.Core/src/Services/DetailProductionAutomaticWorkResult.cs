namespace AIVideoStudio.Core.Services;

/// <summary>How one product of an automatic run ended: done, waiting for material (with what is missing), or failed with an error.</summary>
public sealed record DetailProductionAutomaticWorkResult(
    string WorkDirectory,
    bool Succeeded,
    string Error,
    bool NeedsSupplement,
    DetailProductionFacts? Facts,
    IReadOnlyList<DetailProductionAutomaticMissingRequirement> MissingRequirements);
