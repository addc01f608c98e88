namespace AIVideoStudio.App.ViewModels;

/// <summary>One frame of the storyboard strip: its image once made, else a numbered placeholder.</summary>
public sealed record ProductVideoStoryboardSlot
{
    public int Index { get; init; }
    public string CaptionCn { get; init; } = "";
    public string Url { get; init; } = "";
    public bool HasImage => Url.Length > 0;
    public bool IsPlaceholder => !HasImage;
    public bool Running { get; init; }
    public string PlaceholderNumber => (Index + 1).ToString("00");
    public string PlaceholderText { get; init; } = "";
}
