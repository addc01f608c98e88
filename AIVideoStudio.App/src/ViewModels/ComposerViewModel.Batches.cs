using System.Collections.ObjectModel;
using AIVideoStudio.App.Pages;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// The batches: a folder or catalog of outfits shot as one photo job each, a folder of reference
// photos reshot in the seller's garments, and the jobs the page queues from them.
public partial class ComposerViewModel
{
    public ObservableCollection<PhotoBatchSelection> PhotoBatchItems { get; } = [];
    public ObservableCollection<ReferenceBatchItem> ReferenceBatchItems { get; } = [];

    public bool HasPhotoBatch => PhotoBatchItems.Count > 0;
    public bool PhotoBatchInputsReady => PhotoBatchItems.Any(item => item.IsSelected && !item.Submitted);
    public bool CanRestartPhotoBatch => PhotoBatchItems.Any(item => item.Submitted || item.Error is not null);

    public string PhotoBatchSummary =>
        $"共 {PhotoBatchItems.Count} 个任务，已选 {PhotoBatchItems.Count(item => item.IsSelected && !item.Submitted)}，"
        + $"已提交 {PhotoBatchItems.Count(item => item.Submitted)}";

    /// <summary>The page is listing a batch folder or catalog; the message says how far it got.</summary>
    [ObservableProperty] private bool _isPreparingPhotoBatch;
    [ObservableProperty] private string _photoBatchPreparationText = "";

    public void BeginPhotoBatchCatalogPreparation(int total = 0)
    {
        IsPreparingPhotoBatch = true;
        PhotoBatchPreparationText = total > 0 ? $"正在准备 0/{total}…" : "正在扫描…";
    }

    public void AdvancePhotoBatchCatalogPreparation(int done, int total, string message) =>
        OnUi(() => PhotoBatchPreparationText = total > 0 ? $"{message}（{done}/{total}）" : message);

    public void EndPhotoBatchCatalogPreparation()
    {
        IsPreparingPhotoBatch = false;
        PhotoBatchPreparationText = "";
    }

    /// <summary>Lists a batch's units for picking; every unit starts picked.</summary>
    public void SetPhotoBatch(IEnumerable<PhotoBatchUnit> units)
    {
        ClearPhotoBatch();
        foreach (var unit in units) AddBatchItem(PhotoBatchItems, new PhotoBatchSelection(unit));
        OnPhotoBatchChanged();
    }

    public void ClearPhotoBatch()
    {
        if (PhotoBatchItems.Count == 0) return;
        PhotoBatchItems.Clear();
        OnPhotoBatchChanged();
    }

    public void SelectAllPhotoBatch(bool selected)
    {
        foreach (var item in PhotoBatchItems.Where(item => item.CanSelect)) item.IsSelected = selected;
    }

    /// <summary>Makes every unit shootable again, all picked, after a run queued or failed some.</summary>
    public void RestartPhotoBatch()
    {
        foreach (var item in PhotoBatchItems)
        {
            item.ResetForResubmission();
            item.IsSelected = true;
        }
    }

    public void MarkPhotoBatchSelectionSubmitted(PhotoBatchSelection selection) => OnUi(selection.MarkSubmitted);

    /// <summary>Queues a job the page prepared for a batch unit, and marks the unit done.</summary>
    public void QueuePhotoBatchRecord(JobRecord record, PhotoBatchSelection selection)
    {
        _enqueue(record);
        MarkPhotoBatchSelectionSubmitted(selection);
    }

    /// <summary>How many photos a unit's job makes: a buyer-show unit one per photo of its batch, others the shot count.</summary>
    public int PhotoTaskOutputCount(PhotoBatchUnit unit) =>
        unit.BuyerShow && BuyerShowPhotoBatches?.FirstOrDefault(batch => batch.Id == unit.BuyerShowBatchId) is { } batch
            ? batch.Photos.Count
            : Math.Clamp(ImageGenerationCount, 1, 30);

    private void AddBatchItem(ObservableCollection<PhotoBatchSelection> list, PhotoBatchSelection item)
    {
        item.PropertyChanged += (_, _) => OnPhotoBatchChanged();
        list.Add(item);
    }

    private void OnPhotoBatchChanged()
    {
        OnPropertyChanged(nameof(HasPhotoBatch));
        OnPropertyChanged(nameof(PhotoBatchInputsReady));
        OnPropertyChanged(nameof(CanRestartPhotoBatch));
        OnPropertyChanged(nameof(PhotoBatchSummary));
        OnPropertyChanged(nameof(IsVideoBatch));
        OnPropertyChanged(nameof(IsVideoSingle));
        OnPropertyChanged(nameof(VideoBatchInputsReady));
        RefreshReadiness();
    }

    // ---- Reference batch ----

    public bool HasReferenceBatch => ReferenceBatchItems.Count > 0;
    public IReadOnlyList<string> ReferenceBatchSelectedPaths => ReferenceBatchItems.Where(item => item.IsSelected).Select(item => item.Path).ToList();

    /// <summary>A folder of references can be reshot only for a model photo outside style mode.</summary>
    public bool ReferenceBatchReplicateAvailable => !HasPhotoStyleReference && !IsProductPhoto;

    public bool ReferenceBatchInputsReady =>
        ReferenceBatchSelectedPaths.Count > 0 && (PhotoBatchInputsReady || AllImagePaths.Count > 0);

    /// <summary>How many new variations each reference gets besides its reshot copy.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ReferenceBatchVariationsText))] private int _referenceBatchVariations = 1;

    public string ReferenceBatchVariationsText
    {
        get => ReferenceBatchVariations.ToString();
        set
        {
            if (int.TryParse(value, out var variations)) ReferenceBatchVariations = Math.Clamp(variations, 0, 30);
        }
    }

    public string ReferenceBatchSummary => $"{ReferenceBatchSelectedPaths.Count}/{ReferenceBatchItems.Count} 张参考图";

    public void SetReferenceBatch(IEnumerable<string> paths)
    {
        ReferenceBatchItems.Clear();
        foreach (var path in paths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            var item = new ReferenceBatchItem(path);
            item.PropertyChanged += (_, _) => OnReferenceBatchChanged();
            ReferenceBatchItems.Add(item);
        }
        OnReferenceBatchChanged();
    }

    public void ClearReferenceBatch()
    {
        if (ReferenceBatchItems.Count == 0) return;
        ReferenceBatchItems.Clear();
        OnReferenceBatchChanged();
    }

    public void SelectAllReferenceBatch(bool selected)
    {
        foreach (var item in ReferenceBatchItems) item.IsSelected = selected;
    }

    public void QueueReferenceBatchRecord(JobRecord record) => _enqueue(record);

    private void OnReferenceBatchChanged()
    {
        OnPropertyChanged(nameof(HasReferenceBatch));
        OnPropertyChanged(nameof(ReferenceBatchSelectedPaths));
        OnPropertyChanged(nameof(ReferenceBatchInputsReady));
        OnPropertyChanged(nameof(ReferenceBatchSummary));
        RefreshReadiness();
    }
}
