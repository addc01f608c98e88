using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>One reference photo of a reference batch; each selected one is reshot in the seller's garments.</summary>
public sealed partial class ReferenceBatchItem(string path) : ObservableObject
{
    public string Path { get; } = path;
    public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);
    [ObservableProperty] private bool _isSelected = true;
}
