namespace AIVideoStudio.Core.Services;

/// <summary>How many source photos one attribute recognition reads.</summary>
public static class GarmentRecognitionLimits
{
    public const int MaxSources = 26;

    public static bool Allows(int count) => count is >= 1 and <= MaxSources;
}
