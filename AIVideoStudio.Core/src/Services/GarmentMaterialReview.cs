namespace AIVideoStudio.Core.Services;

/// <summary>Review states of a source photo's use as evidence.</summary>
public static class GarmentMaterialReview
{
    public const string Confirmed = "CONFIRMED";
    public const string NeedsReview = "NEEDS_REVIEW";
}
