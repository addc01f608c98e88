/*
 * Speech is synthesized for a 6 second clip, then wrapped in a ComposedSpeech that carries the
 * fingerprint of its quote. That speech is requoted against the same clip and against a 12 second
 * clip. The fingerprint matches only for the same clip, and the service reports the model it
 * resolved.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class TalkingReplicaQuoteTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-talking-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>Confirming a talking replica prices it again with its speech: the same video keeps the measured quote, another moves it.</summary>
    [Fact]
    public async Task RequoteKeepsTheMeasuredQuoteOnlyForTheSameVideo()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        using var http = new HttpClient();
        var client = new CloudVideoWorkflowClient(http, standIn.BaseUrl, await Account.AccountTests.RegisterWithBalanceAsync(standIn, "a@example.com", 100));
        var video = await TestMedia.VideoAsync(_folder, 6);
        var made = await client.SynthesizeSpeechAsync(video, "speech-replica", "这件外套很轻，也很保暖。", "builtin-1");
        var speech = new ComposedSpeech("这件外套很轻，也很保暖。", "builtin-1", "音色", made.AudioPath, made.Seconds, "original", "",
            ComposedSpeech.Fingerprint(made.Quote));

        var same = await client.RequoteComposedSpeechAsync(video, speech, null, null, null, null, false);
        // The longer clip gets its own file name; the default name would overwrite the 6 second
        // reference.mp4.
        var longer = await client.RequoteComposedSpeechAsync(await TestMedia.VideoAsync(_folder, 12, "longer.mp4"), speech, null, null, null, null, false);

        // Equal fingerprints mean the quote measured at synthesis still holds; a different video
        // length moves it.
        Assert.Equal(speech.QuoteFingerprint, same.Fingerprint);
        Assert.NotEqual(speech.QuoteFingerprint, longer.Fingerprint);
        Assert.Equal("cloud-default", same.ResolvedModelName);
    }
}
