namespace AIVideoStudio.Core.Services;

/// <summary>Whether a chosen identity keeps its own hair and makeup instead of taking the style's.</summary>
public static class PhotoGroomingGenderPolicy
{
    /// <summary>
    /// Grooming the identity already carries (a look or an applied option) is kept; so is a male
    /// identity's, because style makeup is made for women's looks.
    /// </summary>
    public static bool PreserveSelectedIdentityGrooming(string? gender, bool groomingAlreadyApplied) =>
        groomingAlreadyApplied || string.Equals(gender, "MALE", StringComparison.OrdinalIgnoreCase);
}
