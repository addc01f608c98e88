/*
 * Checks that PhotoAngleMix.Normalize scales four shares to a total of 100, that the serialized
 * text parses back unchanged, and that an all-zero mix or unreadable text becomes Auto.
 */
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Tests.Photo;

public class PhotoAngleMixTests
{
    [Fact]
    public void TheDialogsSharesAreScaledToAHundredAndStored()
    {
        // ShotMixDialog applies 30/30/30/0 ("合计 90%"): scaled to 100, the spare percent goes to the front.
        var mix = PhotoAngleMix.Normalize(30, 30, 30, 0);
        // Each 30 is 30/90 of 100, about 33.33, so three 33s leave one percent over.
        Assert.Equal("34/33/33/0", mix.Serialize());
        Assert.True(PhotoAngleMix.TryParse(mix.Serialize(), out var stored));
        Assert.Equal("34/33/33/0", stored.Serialize());
    }

    [Fact]
    public void AllZeroAndUnreadableMixesAreAutomatic()
    {
        Assert.Equal(PhotoAngleMix.Auto, PhotoAngleMix.Normalize(0, 0, 0, 0));
        Assert.False(PhotoAngleMix.TryParse("front", out var parsed));
        Assert.Equal(PhotoAngleMix.Auto, parsed);
    }
}
