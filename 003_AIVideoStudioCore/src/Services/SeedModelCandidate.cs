namespace AIVideoStudio.Core.Services;

/// <summary>A model seed offered for OOTD video generation; one job runs per seed model at a time.</summary>
public sealed record SeedModelCandidate(string ModelName);
