using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.ViewModels;

// The batch page's state.
public sealed partial class MainViewModel
{
    private BatchViewModel? _batch;

    /// <summary>Made on first use: its jobs go to the runner and show in the job list as they are made.</summary>
    public BatchViewModel Batch => _batch ??= new BatchViewModel(job => Services.Runner.Enqueue(job), job => OnUi(() => Show(job)), new WinUiAssetPicker());
}
