namespace AIVideoStudio.Core.Services;

/// <summary>The colour grade of a set of reference photos, measured as a buyer-show shoot's grade is.</summary>
public static class ReferenceGrade
{
    /// <summary>The grade of <paramref name="photos"/>; null when none can be read.</summary>
    public static BuyerShowGradeProfile? ComputeProfile(IReadOnlyList<string> photos, Action<string> log)
    {
        var profile = BuyerShowGradeWriter.Measure(photos, []);
        log(profile is null ? "没有可读取的照片，不调色。" : $"已测得 {profile.Photos} 张照片的色调。");
        return profile;
    }
}
