namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspaceViewModel
{
    /// <summary>A BGM from the creator music library, kept by its address with no local conversion.</summary>
    public void SetCloudBgm(string url, string source, double volume) => SetBgm(url, volume, $"BGM 已就绪（{source}）");

    /// <summary>The reviewed plan of the project's analysis; empty before it is analysed.</summary>
    public string ReviewedAnalysisPath =>
        AnalysisDirectory is { Length: > 0 } directory ? Path.Combine(directory, "reviewed-analysis.json") : "";

    /// <summary>The folder the project keeps its own files in (its analysis folder); null before it is analysed.</summary>
    public string? BackupRoot => AnalysisDirectory;

    /// <summary>How fast the narration is spoken, 0.5–1.5.</summary>
    public double NarrationSpeechSpeed { get; set; } = 1;
}
