namespace AIVideoStudio.Core.Services;

/// <summary>Where a run is: item <paramref name="Index"/> (from 1) of <paramref name="Total"/>, its stage and how far that stage is.</summary>
public sealed record DetailProductionBatchProgress(int Index, int Total, string TaskName, string Stage, double? Fraction, bool Indeterminate);
