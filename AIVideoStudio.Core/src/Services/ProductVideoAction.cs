namespace AIVideoStudio.Core.Services;

/// <summary>What the product video's main button does next.</summary>
public enum ProductVideoAction
{
    ScriptDrafts,
    Storyboard,
    RegenerateStoryboard,
    UpgradeStoryboard,
    Video,
    ResubmitVideo,
    OpenTaskFolder,
}
