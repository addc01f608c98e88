namespace AIVideoStudio.App.ViewModels;

// The shooting workspace the studio, composer and library pages share.
public sealed partial class MainViewModel
{
    private ComposerViewModel? _composer;

    /// <summary>
    /// Made on first use: its jobs go to the runner, the jobs a page still prepares show in the
    /// list, its status lines go to the status bar, and its feedback cards follow the runner.
    /// </summary>
    public ComposerViewModel Composer => _composer ??= CreateComposer();

    private ComposerViewModel CreateComposer()
    {
        var composer = new ComposerViewModel(job => Services.Runner.Enqueue(job), job => OnUi(() => Show(job)), text => StatusBar = text);
        Services.Runner.JobUpdated += composer.TrackJobUpdate;
        return composer;
    }
}
