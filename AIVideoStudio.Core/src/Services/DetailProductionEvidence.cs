namespace AIVideoStudio.Core.Services;

/// <summary>Where a fact comes from: an image or file id ("img2", "f3"), "FOLDER", or "USER" for manual input.</summary>
public sealed record DetailProductionEvidence(string Source, string Text);
