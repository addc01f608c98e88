namespace AIVideoStudio.Core.Services;

/// <summary>One item placed on an outfit board.</summary>
public sealed record StyleLibraryBoardItem(string ItemId, string Name, string? Category, string Sha256);
