namespace AIVideoStudio.Core.Services;

/// <summary>A published buyer-show template pack as the cloud lists it; IncludeChildren shares a private pack with the owner's subaccounts.</summary>
public sealed record CloudBuyerShowTemplatePack(string PackId, string Name, int Version, bool Public, bool IncludeChildren);
