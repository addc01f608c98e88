namespace AIVideoStudio.Core.Services;

/// <summary>A wearing state a product may be shown in besides its plain one (open, tucked, sleeves rolled…).</summary>
public sealed record StyleOutfitStatePermission(string ProductId, string State);
