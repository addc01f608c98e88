using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>One companion item's card in the recipe picker: its controls and the state of its image load.</summary>
public sealed class CompanionCard(StyleLibraryItem item, Border root, Image image, TextBlock placeholder, CheckBox select,
    Button enlarge, Button reload)
{
    public StyleLibraryItem Item { get; } = item;
    public Border Root { get; } = root;
    public Image Image { get; } = image;
    public TextBlock Placeholder { get; } = placeholder;
    public CheckBox Select { get; } = select;
    public Button Enlarge { get; } = enlarge;
    public Button Reload { get; } = reload;
    /// <summary>The thumbnail load under way; null when none is.</summary>
    public CancellationTokenSource? Loading { get; set; }
    public bool Failed { get; set; }
    public bool InViewport { get; set; }
}
