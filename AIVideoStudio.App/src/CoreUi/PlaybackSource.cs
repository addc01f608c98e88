using Windows.Media.Core;

namespace AIVideoStudio.Core.Services;

/// <summary>Playable sources for the app's media players.</summary>
public static class PlaybackSource
{
    public static MediaSource CreateFromUri(Uri uri) => MediaSource.CreateFromUri(uri);
}
