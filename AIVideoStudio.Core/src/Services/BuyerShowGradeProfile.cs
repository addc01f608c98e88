using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The colour grade of a set of buyer-show photos (0–1 scales; Warmth is red minus blue), which a
/// shoot's outputs are graded towards; ProtectedColors are the product colours the grade must not shift.
/// </summary>
public sealed record BuyerShowGradeProfile(
    double Brightness,
    double Contrast,
    double Saturation,
    double Warmth,
    int Photos,
    IReadOnlyList<string> ProtectedColors)
{
    public string ToJson() => JsonSerializer.Serialize(this, CloudHttp.Json);
}
