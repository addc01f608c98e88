namespace AIVideoStudio.Core.Services;

/// <summary>The "what's new" introduction is shown once per version; the seen version is kept in the settings.</summary>
public static class ReleaseHighlights
{
    public static bool ShouldShow(AppSettings settings, string version) =>
        !string.Equals(settings.SeenReleaseIntroVersion, version, StringComparison.Ordinal);

    public static void MarkSeen(AppSettings settings, string version) => settings.SeenReleaseIntroVersion = version;
}
