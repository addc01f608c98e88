using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>A source photo belongs to a colour when its own colour is that name or the product's
    /// attributes list it among that colour's photos.</summary>
    bool SourceColorMatches(JsonElement record, string color) =>
        Text(record, "color") == color || SourceColors(Id(record)).Contains(color);

    /// <summary>A material is one of the chosen colour's source photos (the ids a colour choice carries).</summary>
    static bool MaterialMatchesColors(JsonElement record, string[] colorSourceIds) => colorSourceIds.Contains(Id(record));
}
