using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// State the page's fragments use and no fragment declares.
public sealed partial class GarmentLibraryPage
{
    /// <summary>The page instance last created; a library sync started by a replaced page drops its results.</summary>
    static GarmentLibraryPage? PageInstance;
    /// <summary>Titles renamed locally, keyed by asset id, shown until the record's version changes.</summary>
    readonly Dictionary<string, string> _renamedTitles = [];
    readonly Dictionary<string, string> _renamedRecordVersions = [];
    DateTimeOffset _nextPaidSubmissionAt;
    /// <summary>The product's style analyses as last listed for the side view.</summary>
    List<System.Text.Json.JsonElement> _styles = [];
    readonly Dictionary<string, Image> _modelPhotoImages = [];
    readonly Dictionary<string, Image> _modelPhotoImageViews = [];
    readonly Dictionary<string, string> _modelPhotoImagePaths = [];
    readonly HashSet<FrameworkElement> _pendingContainers = [];
    /// <summary>The board and title of the card whose menu was opened last.</summary>
    string _menuAsset = "";
    string _menuTitle = "";

    /// <summary>The board a card menu acts on: the selected board of the style card that holds the
    /// menu's board, or that board itself outside a style card.</summary>
    string GarmentId() => _styleGallery.Values.FirstOrDefault(card => card.Boards.ContainsKey(_menuAsset))?.Selected ?? _menuAsset;
}
