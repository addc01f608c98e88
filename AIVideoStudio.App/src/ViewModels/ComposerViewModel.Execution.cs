using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// Which service carries out a video replacement.
public partial class ComposerViewModel
{
    private static readonly ExecutionModelOption CloudDefaultExecution = new(ExecutionModelOption.CloudDefault, "");

    public IReadOnlyList<ExecutionModelOption> ApplicableExecutionModels { get; } = [CloudDefaultExecution];

    [ObservableProperty] private ExecutionModelOption? _selectedExecutionBackend = CloudDefaultExecution;

    /// <summary>The cloud's default service is open to a signed-in account.</summary>
    public bool AllowsDefaultCloudService => CloudIdentity.IsSignedIn(Settings);

    /// <summary>A new plan can change which person, product images and driver the workflow uses: their views are read again.</summary>
    public void RefreshSelectedWorkflowMaterialsAfterPlanChange()
    {
        OnPropertyChanged(nameof(Persons));
        OnPropertyChanged(nameof(Images));
        OnPropertyChanged(nameof(Driver));
        RefreshReadiness();
    }
}
