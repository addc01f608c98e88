namespace AIVideoStudio.Core.Models;

/// <summary>
/// Asks the match service to grade the team's products against a style. <see cref="Threshold"/> is
/// the lowest similarity at which an earlier product result is read again instead of analysed anew;
/// a zero <see cref="MaxProducts"/> takes every product. A dry run only prices the products.
/// </summary>
public sealed record StyleMatchStartRequest(string StyleId, double Threshold, int AddedProductCount, int MaxProducts, bool DryRun);
