/*
 * A tile for a material gallery. It is either the single "add" placeholder or one image slot. The
 * two static factories set its slot, label and index for good, and only IsActive changes
 * afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

public sealed partial class StudioMaterialTile : ObservableObject
{
    private StudioMaterialTile(ExtraImageSlot slot, bool isAdd, string label, int imageIndex)
    {
        Slot = slot;
        IsAdd = isAdd;
        Label = label;
        ImageIndex = imageIndex;
    }

    /// <summary>
    /// The add tile has no slot and index -1. Path falls back to an empty string through
    /// Slot?.Path, so HasImage stays false.
    /// </summary>
    public static StudioMaterialTile Add()
        => new(null!, true, "添加", -1);

    /// <summary>
    /// The label is one-based, so image index 0 shows as 图 1.
    /// </summary>
    public static StudioMaterialTile Image(ExtraImageSlot slot, int imageIndex)
        => new(slot, false, $"图 {imageIndex + 1}", imageIndex);

    public ExtraImageSlot Slot { get; }
    public string Label { get; }
    public int ImageIndex { get; }
    public bool HasImage => !IsAdd && !string.IsNullOrWhiteSpace(Path);
    public bool IsAdd { get; }
    public string Path => Slot?.Path ?? string.Empty;
    [ObservableProperty] private bool _isActive;
}
