namespace AIVideoStudio.Core.Services;

/// <summary>A voice saved in the user's cloud voice library.</summary>
public sealed record VoiceLibraryItem(string Id, string Name)
{
    /// <summary>Shown as the item's text in lists.</summary>
    public override string ToString() => Name;
}
