namespace AIVideoStudio.Core.Services;

/// <summary>One companion menu item of a public board batch waiting for its image: the item and its reference picture.</summary>
public sealed record CompanionBatchWork(StyleLibraryAccessory Accessory, string ReferencePath);
