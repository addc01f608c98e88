namespace AIVideoStudio.Core.Services;

/// <summary>
/// What one analysis sends: the images and documents of an input for a template. The key names
/// the plan, so the same material analysed for the same template is recognised again.
/// </summary>
public sealed record DetailProductionAnalysisPlan(
    string TemplateId, string InputFingerprint, IReadOnlyList<string> ImageIds, IReadOnlyList<string> DocumentIds, string Key);
