namespace AIVideoStudio.Core.Services;

/// <summary>The fixed actions a photo shot can copy: the white models of the action library that still have their image.</summary>
public static class PhotoFixedActionCatalog
{
    public static bool TryResolve(string actionId, out string name, out string path)
    {
        var entry = PhotoWhiteModelStore.ListLibrary(null)
            .FirstOrDefault(item => item.Id == actionId && item.Path is { } image && File.Exists(image));
        name = entry?.Name ?? "";
        path = entry?.Path ?? "";
        return entry is not null;
    }
}
