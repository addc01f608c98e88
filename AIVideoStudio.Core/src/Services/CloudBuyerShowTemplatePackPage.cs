namespace AIVideoStudio.Core.Services;

/// <summary>One page of the cloud's template packs, in the cloud's order; Total counts them all.</summary>
public sealed record CloudBuyerShowTemplatePackPage(IReadOnlyList<CloudBuyerShowTemplatePack> Items, int Total);
