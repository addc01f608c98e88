using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.Core.Services;

/// <summary>Plays a single item in one of the app's media players.</summary>
public static class FastMediaPlayer
{
    public static MediaSource Create(string path) => MediaSource.CreateFromUri(new Uri(path));

    /// <summary>
    /// Puts <paramref name="source"/> in the player and plays it from <paramref name="position"/>
    /// once it has opened; a source that fails to open throws.
    /// </summary>
    public static async Task PlayItemAsync(this MediaPlayer player, IMediaPlaybackSource source, TimeSpan position)
    {
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnOpened(MediaPlayer sender, object args) => opened.TrySetResult();
        void OnFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args) => opened.TrySetException(new InvalidOperationException(args.ErrorMessage));
        player.MediaOpened += OnOpened;
        player.MediaFailed += OnFailed;
        try
        {
            player.Source = source;
            await opened.Task;
        }
        finally
        {
            player.MediaOpened -= OnOpened;
            player.MediaFailed -= OnFailed;
        }
        player.PlaybackSession.Position = position;
        player.Play();
    }
}
