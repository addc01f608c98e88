namespace AIVideoStudio.Core.Services;

/// <summary>The author's raw answer and the receipt of the billed call that produced it.</summary>
public sealed record StyleOutfitAuthorResponse(string Raw, string Receipt);
