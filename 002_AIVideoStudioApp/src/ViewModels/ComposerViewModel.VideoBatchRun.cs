using AIVideoStudio.App.Pages;
using System.Runtime.CompilerServices;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// Running a video batch from the page: the picked units, the files they hold while they run and the
// model credential a batch run may confirm.
public partial class ComposerViewModel
{
    public IEnumerable<PhotoBatchSelection> VideoBatchSelectedItems => VideoBatchItems.Where(item => item.IsSelected);

    /// <summary>A batch is running: its texts and its picks are locked.</summary>
    [ObservableProperty] private bool _photoBatchSubmitting;

    /// <summary>The model whose credential (signature and score summary) the photo batch checked, and whether it passed before.</summary>
    [ObservableProperty] private string? _photoBatchCredentialName;
    [ObservableProperty] private string? _photoBatchCredentialSignature;
    [ObservableProperty] private string? _photoBatchCredentialScoreSummary;
    [ObservableProperty] private bool _photoBatchCredentialPassedOnce;
    /// <summary>The credential the video batch confirmed for the model.</summary>
    [ObservableProperty] private string? _batchCredentialVideoSignature;
    [ObservableProperty] private string? _batchCredentialScoreSummary;

    /// <summary>The images and videos the picked units use, so they are held until the batch ends.</summary>
    public IEnumerable<string> VideoBatchCurrentItemPaths() =>
        VideoBatchSelectedItems.SelectMany(item => item.ReferenceVideoPath is { } video ? [.. item.Unit.Paths, video] : item.Unit.Paths)
            .Concat(VideoBatchVideos).Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>Gives the batch the title its records carry when none was typed.</summary>
    public void FillVideoMetadataForBatch()
    {
        if (string.IsNullOrWhiteSpace(Title)) Title = $"视频批量 · {VideoBatchSelectedItems.Count()} 套";
        PhotoBatchSubmitting = true;
    }

    /// <summary>
    /// One execution for each planned video of the picked units, in list order: its job made from the
    /// batch template, submitted as a batch job is (reference video prepared, unit marked, job queued).
    /// </summary>
    public List<BatchTaskExecution> BuildSelectedVideoBatchExecutions()
    {
        var selected = VideoBatchItems.Where(item => item.IsSelected && !item.Submitted).ToList();
        var plan = CaptureVideoBatchPlan();
        if (plan.Count == 0) return [];
        var template = JsonSerializer.Serialize(CaptureVideoBatchTemplate(plan[0].Unit.Paths.Count));
        return plan.Select((item, index) =>
        {
            var record = SingleVideoBatchPlanner.CreateRecord(template, item, index, plan.Count, null);
            record.ModelDisplayName = AppearanceModelName;
            return new BatchTaskExecution(record,
                token => PrepareVideoBatchRecordAsync(record, selected[item.UnitIndex], item.VideoPath, token, () => { }));
        }).ToList();
    }

    private ModelCredentialSelection? _model;

    /// <summary>The picked model (by its library name) and its credential records.</summary>
    public ModelCredentialSelection Model => _model ??= new(() => AppearanceModelName);

    public void RefreshModelSelection()
    {
        Model.Reload();
        OnPropertyChanged(nameof(Model));
    }

    /// <summary>Lets the page raise a change; an empty name refreshes every binding on the view model.</summary>
    public new void OnPropertyChanged([CallerMemberName] string? propertyName = null) => base.OnPropertyChanged(propertyName);
}
