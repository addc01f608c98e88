using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>One generated outfit's card on a style's page: its controls and the state of its image loads.</summary>
public sealed class GeneratedOutfitCard
{
    /// <summary>A card whose image and state line the page places itself.</summary>
    public GeneratedOutfitCard(StyleGeneratedOutfit record)
        : this(record, null, new Image { Height = 170, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform }, new TextBlock { Text = "准备加载…" }, null)
    {
    }

    public GeneratedOutfitCard(StyleGeneratedOutfit record, FrameworkElement? root, Image image, TextBlock state, Button? retry)
    {
        Record = record;
        Image = image;
        Root = root ?? image;
        State = state;
        Retry = retry;
    }

    public StyleGeneratedOutfit Record { get; }
    public FrameworkElement Root { get; }
    public Image Image { get; }
    public TextBlock State { get; }
    public Button? Retry { get; set; }
    public bool Visible { get; set; }
    /// <summary>The thumbnail download under way; null when none is.</summary>
    public CancellationTokenSource? Request { get; set; }
    public string? ThumbPath { get; set; }
    /// <summary>The original, once downloaded.</summary>
    public string? Path { get; set; }
    public bool Opening { get; set; }
}
