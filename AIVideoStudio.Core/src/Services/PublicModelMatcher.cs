using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Picks a shared model for a style when the user chose none.</summary>
public static class PublicModelMatcher
{
    /// <summary>
    /// Prefers models of the gender the style text names (男/女, men/women); among them the pick is
    /// stable per style id, so one style keeps its model and different styles spread across the library.
    /// Digital humans are picked only when nothing else is left. Null for an empty list.
    /// </summary>
    public static LibraryModel? Pick(IReadOnlyList<LibraryModel> models, string? styleText, string? styleId)
    {
        if (models.Count == 0) return null;
        // Library models are MALE or FEMALE; children's wear picks from all of them.
        var gender = RandomModelProfile.GenderFromText(styleText) is var named && named != "KIDS" ? named : null;
        var pool = models.Where(model => !model.IsDigitalHuman).ToList();
        if (pool.Count == 0) pool = models.ToList();
        var matching = gender is null ? pool : pool.Where(model => model.Gender == gender).ToList();
        if (matching.Count == 0) matching = pool;
        matching = matching.OrderBy(model => model.ModelId, StringComparer.Ordinal).ToList();
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(styleId ?? ""));
        return matching[(int)(BitConverter.ToUInt32(hash, 0) % (uint)matching.Count)];
    }
}
