namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>What a replicate job of a reference batch is called when its unit has no name (see TitleFor in .7.cs).</summary>
    private const string ReplicationDisplayName = "复刻";
}
