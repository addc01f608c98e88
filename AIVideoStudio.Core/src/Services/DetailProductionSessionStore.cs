using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Keeps the detail page's product list in one JSON file so the page can be restored on the next start.</summary>
public static class DetailProductionSessionStore
{
    /// <summary>The stored list; null when there is none or it cannot be read.</summary>
    public static DetailProductionSession? Load(string path)
    {
        try { return DetailProductionJson.Read<DetailProductionSession>(path); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public static void Save(string path, DetailProductionSession session) => DetailProductionJson.Write(path, session);

    public static void Delete(string path) => File.Delete(path);
}
