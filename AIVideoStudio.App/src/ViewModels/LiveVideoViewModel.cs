/*
 * Keeps up to five reference photos for a LIVE video and derives the add, count, price and preview
 * texts from them. Each add or remove raises change notices for all derived properties, while a
 * new Selected notifies only PreviewPath. AddPaths fills an empty selection with the first photo,
 * and Remove falls back to it when the selected one goes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>The reference photos of a LIVE video (up to five, ¥5 a clip); the page builds the job from them.</summary>
public sealed partial class LiveVideoViewModel : ObservableObject
{
    private const int MaxReferences = 5;
    /// <summary>
    /// Price per clip in cents: three photos give 1500 cents, shown as "¥15.00".
    /// </summary>
    private const int ClipCent = 500;

    public LiveVideoViewModel()
    {
        // The derived properties have no backing fields, so they are refreshed here on every
        // collection change.
        References.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(CanAdd));
            OnPropertyChanged(nameof(HasReferences));
            OnPropertyChanged(nameof(CountText));
            OnPropertyChanged(nameof(PriceText));
            OnPropertyChanged(nameof(PreviewPath));
        };
    }

    public ObservableCollection<LiveVideoReference> References { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewPath))]
    private LiveVideoReference? _selected;

    public bool CanAdd => References.Count < MaxReferences;
    public bool HasReferences => References.Count > 0;
    public string CountText => $"{References.Count}/{MaxReferences} 张";
    public string PriceText => HasReferences ? $"{References.Count} 条 · ¥{References.Count * ClipCent / 100m:0.00}" : "";
    /// <summary>The selected photo, else the first.</summary>
    public string? PreviewPath => (Selected ?? References.FirstOrDefault())?.Path;

    /// <summary>Adds the photos not already there, up to the cap; returns how many were added.</summary>
    public int AddPaths(IEnumerable<string> paths)
    {
        var added = 0;
        foreach (var path in paths)
        {
            // Adding stops at the cap, and the remaining paths are neither added nor counted.
            if (!CanAdd) break;
            // Blank paths and case-insensitive duplicates are skipped, including repeats within
            // the same call.
            if (string.IsNullOrWhiteSpace(path)
                || References.Any(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase))) continue;
            References.Add(new LiveVideoReference(path));
            added++;
        }
        Selected ??= References.FirstOrDefault();
        return added;
    }

    public void Remove(LiveVideoReference reference)
    {
        References.Remove(reference);
        // Records compare by value, so this matches any selection with the same path.
        if (Selected == reference) Selected = References.FirstOrDefault();
    }

    public void Select(LiveVideoReference reference) => Selected = reference;
}
