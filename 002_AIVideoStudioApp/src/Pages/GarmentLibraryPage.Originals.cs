using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // The local copy of a record's original picture, downloaded once (GarmentLibraryPage.14.xaml.cs).
    private Task<string> CacheOriginalAsync(JsonElement record) => OriginalImageFileAsync(Id(record));
}
