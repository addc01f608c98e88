using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>One of the project's script drafts; the chosen one is selected.</summary>
public sealed partial class ProductVideoScriptCard(ProductVideoScript script) : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private ProductVideoScript _script = script;

    [ObservableProperty] private bool _isSelected;

    public string Title => Script.Title;
}
