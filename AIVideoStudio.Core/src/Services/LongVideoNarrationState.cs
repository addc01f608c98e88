namespace AIVideoStudio.Core.Services;

/// <summary>A long video's narration and background music as last saved.</summary>
public sealed class LongVideoNarrationState
{
    public string Text { get; set; } = "";
    public string LinesJson { get; set; } = "";
    public string VoiceId { get; set; } = "";
    public string VoiceLabel { get; set; } = "";
    public string AudioPath { get; set; } = "";
    public double DurationSeconds { get; set; }
    /// <summary>The segment layout the audio was made for; a different layout makes it stale.</summary>
    public string Signature { get; set; } = "";
    public string Status { get; set; } = "";
    public string BgmPath { get; set; } = "";
    /// <summary>0 to 1; 0 means unset.</summary>
    public double BgmVolume { get; set; }
    public string BgmStatus { get; set; } = "";
}
