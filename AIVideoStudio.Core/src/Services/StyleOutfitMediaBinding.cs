namespace AIVideoStudio.Core.Services;

/// <summary>
/// One image of a request, numbered from 1 as the model sees it (@Image1, @Image2…): the session
/// image it comes from, what it is authoritative for, the file and its SHA-256.
/// </summary>
public sealed record StyleOutfitMediaBinding(int Index, string SourceId, string Authority, string Path, string Sha256);
