/*
 * Checks when a style's lightweight analysis counts as current. The style builder's analysis
 * covers photos p1 to p3. It stays current only while the style holds exactly those photos and no
 * refresh is flagged. The test also checks how photo numbers and hero order come from that
 * analysis.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class StyleLightweightPresentationTests
{
    /// <summary>
    /// Every style built here has the same analysis and hero photo p2, so only the photo list
    /// varies.
    /// </summary>
    private static StyleLibraryStyle Style(params string[] photoIds) => new()
    {
        StyleId = "s1",
        HeroPhotoId = "p2",
        Photos = photoIds.Select(id => new StyleLibraryPhoto { PhotoId = id }).ToArray(),
        Analysis = JsonSerializer.SerializeToElement(new
        {
            depthVersion = 5,
            photoIds = new[] { "p1", "p2", "p3" },
            summary = "松弛通勤",
            style_keywords = new[] { "通勤" },
            representative_photos = new[] { new { photo = "照片3", reason = "全身" } },
        }),
    };

    [Fact]
    public void TheLightweightAnalysisCountsOnlyWhileItCoversTheStylesPhotos()
    {
        // Same three photos as the analysis, listed in another order, so the set still matches.
        var style = Style("p3", "p1", "p2");

        var payload = StyleLightweightPresentation.Current(style)!;
        Assert.Equal(("松弛通勤", "通勤"), (payload.Analysis.Summary, payload.Analysis.StyleKeywords.Single()));
        // p2 is second in the analysis's photoIds but third in this style's photo list, and the
        // label follows the analysis.
        Assert.Equal("照片2", StyleLightweightPresentation.Number(style, "p2"));
        Assert.Equal(["p2", "p3"], StyleHeroPhoto.Ids(style));
        // The hero ids come first, then the style's remaining photo p1.
        Assert.Equal(["p2", "p3", "p1"], StyleHeroPhoto.Ordered(style).Select(photo => photo.PhotoId));

        // A photo added since, or a change the service flags, leaves the analysis applying but not current.
        Assert.Null(StyleLightweightPresentation.Current(Style("p1", "p2", "p3", "p4")));
        // A style copy differing only in the flag shows that the flag alone makes Current return
        // null.
        Assert.Null(StyleLightweightPresentation.Current(style with { AnalysisNeedsRefresh = true }));
        Assert.True(StyleLightweightPresentation.Applies(style with { AnalysisNeedsRefresh = true }));
    }
}
