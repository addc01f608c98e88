/*
 * Voice tests against the local CloudStandIn service, using one shared HttpClient and a temp
 * folder, both released in Dispose. The narration test samples the voice from an 8 second clip and
 * uploads the sample. It saves a cloned voice and speaks a script with it. The audio is
 * downloaded, converted and measured, and repeating the request with the same key returns the same
 * audio. Other tests check that silent or short media is rejected, cover the voice library's save,
 * rename, preview and delete, and show that background music separation is cached on a second
 * request.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

public sealed class VoiceNarrationTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-voice-").FullName;
    /// <summary>
    /// One client for all cloud calls and direct downloads in a test; it is disposed before the
    /// folder is deleted.
    /// </summary>
    private readonly HttpClient _http = new();

    public void Dispose()
    {
        _http.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>The long-video narration: a sample of the reference video's voice, a voice made from it, the script spoken in it.</summary>
    [Fact]
    public async Task ReferenceVoiceIsClonedAndSpeaksTheNarration()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = new CloudVideoWorkflowClient(_http, standIn.BaseUrl, await Account.AccountTests.RegisterWithBalanceAsync(standIn, "a@example.com", 200));
        var video = await TestMedia.VideoAsync(_folder, 8);

        // The sample from an 8 second clip measures 8 seconds to one decimal place, at a 24000 Hz
        // rate.
        var sample = await LocalVoiceSample.PrepareAsync(video, Path.Combine(_folder, "sample"), cancellationToken: CancellationToken.None);
        Assert.True(ReferenceAudio.TryMeasure(sample.Path, out var sampleSeconds, out var rate));
        Assert.Equal(8, sampleSeconds, 1);
        Assert.Equal(24000, rate);
        var sampleId = (await client.UploadVoiceSampleAsync(sample.Path, CancellationToken.None)).GetProperty("sampleId").GetString();
        // The voice is saved under an idempotency key and fetched again by its id; it is already
        // ready, so its voiceId can be used at once.
        var saved = await client.SendAsync(HttpMethod.Post, "my-voices",
            new { sampleId, label = "长视频参考音色", idempotencyKey = "clone-1" }, CancellationToken.None);
        var voice = await client.SendAsync(HttpMethod.Get, "my-voices/" + saved.GetProperty("id").GetString(), null, CancellationToken.None);
        Assert.Equal("ready", voice.GetProperty("state").GetString());
        var voiceId = voice.GetProperty("voiceId").GetString()!;

        const string script = "今天给大家介绍这件米白色针织开衫，柔软亲肤，通勤休闲都好搭。";
        var result = await client.SynthesizeNarrationAsync(script, voiceId, 1.1, 100, "narration-1", "qwen-tts", "自然", CancellationToken.None);
        Assert.Equal("succeeded", result.GetProperty("state").GetString());
        var mp3 = Path.Combine(_folder, "narration.mp3");
        await client.DownloadNarrationAsync(result.GetProperty("audioUrl").GetString()!, mp3, CancellationToken.None);
        var wav = Path.Combine(_folder, "narration.wav");
        // The downloaded mp3 is converted to 48 kHz stereo 16-bit WAV before measuring. Its length
        // must round to the same whole second as the durationSeconds the service reported.
        var convert = await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!, ["-y", "-i", mp3, "-ac", "2", "-ar", "48000", "-c:a", "pcm_s16le", wav], CancellationToken.None);
        Assert.Equal(0, convert.ExitCode);
        Assert.True(ReferenceAudio.TryMeasure(wav, out var spoken, out _));
        Assert.Equal(result.GetProperty("durationSeconds").GetDouble(), spoken, 0);

        // The same key asks about the same request; another account does not see the voice.
        var again = await client.SynthesizeNarrationAsync(script, voiceId, 1.1, 100, "narration-1", "qwen-tts", "自然", CancellationToken.None);
        Assert.Equal(result.GetProperty("audioUrl").GetString(), again.GetProperty("audioUrl").GetString());
        // An account with another token lists no voices, so the cloned voice belongs only to its
        // creator.
        Assert.Empty(await new CloudVideoWorkflowClient(_http, standIn.BaseUrl, "token-b").ListVoicesAsync(CancellationToken.None));
    }

    [Fact]
    public async Task SilentOrShortMediaGivesNoSample()
    {
        var ffmpeg = BundledFfmpeg.Locate()!;
        var silent = Path.Combine(_folder, "silent.wav");
        // An 8 second silent 24 kHz mono track is long enough but silent, so the error names
        // silence.
        await BundledFfmpeg.RunAsync(ffmpeg, ["-y", "-f", "lavfi", "-i", "anullsrc=r=24000:cl=mono", "-t", "8", silent], CancellationToken.None);
        var error = await Assert.ThrowsAsync<ArgumentException>(() => LocalVoiceSample.PrepareAsync(silent, _folder));
        Assert.Contains("静音", error.Message);

        // A 3 second clip with a tone is refused for being too short, whereas the 8 second clip
        // above was accepted.
        var shortVideo = await TestMedia.VideoAsync(_folder, 3, "short.mp4");
        error = await Assert.ThrowsAsync<ArgumentException>(() => LocalVoiceSample.PrepareAsync(shortVideo, _folder));
        Assert.Contains("不足", error.Message);
    }

    /// <summary>The voice library: a voice saved from a sample, listed, renamed within the limit and deleted.</summary>
    [Fact]
    public async Task VoiceLibraryCreatesRenamesAndDeletes()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = new CloudVideoWorkflowClient(_http, standIn.BaseUrl, await Account.AccountTests.RegisterWithBalanceAsync(standIn, "a@example.com", 100));
        var source = new FileInfo(await TestMedia.VideoAsync(_folder, 12));
        var sample = await VoiceSampleExtractor.PrepareSampleAsync(source, TimeSpan.FromSeconds(1), 10, _folder, CancellationToken.None);

        // The first argument is the idempotency key; repeating it below returns the same voice id
        // and the list still holds one voice.
        var saved = await client.CreateVoiceAsync("create-1", sample, VoiceSource.Clone, "品牌主播", 20, "测试", CancellationToken.None);
        Assert.Equal("品牌主播", Assert.Single(await client.ListVoicesAsync(CancellationToken.None)).Name);
        // A repeated save with the same key is the same voice, not a second one.
        Assert.Equal(saved.Id, (await client.CreateVoiceAsync("create-1", sample, VoiceSource.Clone, "品牌主播", 20, "测试", CancellationToken.None)).Id);

        // A 41 character name is refused with a FriendlyUserException before the valid rename
        // succeeds.
        await Assert.ThrowsAsync<IntelliTts.FriendlyUserException>(() => client.RenameVoiceAsync(saved.Id, new string('长', 41), CancellationToken.None));
        await client.RenameVoiceAsync(saved.Id, "新名字", CancellationToken.None);
        Assert.Equal("新名字", Assert.Single(await client.ListVoicesAsync(CancellationToken.None)).Name);
        // The preview URI is fetched with the plain shared client and must return some bytes.
        var preview = await client.VoicePreviewUriAsync(saved.Id, "preview-1", CancellationToken.None);
        Assert.NotEmpty(await _http.GetByteArrayAsync(preview));
        await client.DeleteVoiceAsync(saved.Id, CancellationToken.None);
        Assert.Empty(await client.ListVoicesAsync(CancellationToken.None));
    }

    [Fact]
    public async Task BackgroundMusicIsSeparatedOnceAndThenReused()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var client = new CloudVideoWorkflowClient(_http, standIn.BaseUrl, "token-a");
        var track = Path.Combine(_folder, "reference.wav");
        await BundledFfmpeg.RunAsync(BundledFfmpeg.Locate()!, ["-y", "-i", await TestMedia.VideoAsync(_folder, 4), "-vn", "-ac", "2", "-ar", "44100", track], CancellationToken.None);

        // The same track separated twice: the first reply is not cached and the second is. The
        // downloaded music is 4 seconds long at 48000 Hz, though the input was written at 44100
        // Hz.
        var first = await client.SeparateBgmAsync(track, CancellationToken.None);
        var second = await client.SeparateBgmAsync(track, CancellationToken.None);
        Assert.False(first.GetProperty("cached").GetBoolean());
        Assert.True(second.GetProperty("cached").GetBoolean());
        var bgm = Path.Combine(_folder, "bgm-original.wav");
        await client.DownloadBgmAsync(second.GetProperty("bgmUrl").GetString()!, bgm, CancellationToken.None);
        Assert.True(ReferenceAudio.TryMeasure(bgm, out var seconds, out var rate));
        Assert.Equal(4, seconds, 0);
        Assert.Equal(48000, rate);
    }
}
