/*
 * Attached Path and MaxEdge properties give each element a state object, created on the first
 * change and kept in a private attached slot, that loads a preview through ImagePreviewFactory
 * only while the element is loaded. On an Image the result becomes its Source. On a TextBlock only
 * a failure message is shown, so the same Path bound to both gives a picture plus an error
 * caption. Every change cancels the previous request, and each completion checks it is still
 * current before touching the element, so slow older loads cannot overwrite newer ones. Unloads
 * are re-checked on the dispatcher before work is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Converters;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// BitmapImage must not start decoding before its UI element is attached.
/// WinUI can build pages off-screen, especially under tab and navigation
/// transitions; binding the source from that context produces a permanently
/// empty Image. Drive the source after XamlRoot attachment and drop it again
/// once the element leaves the visual tree so hidden pages stay cheap.
/// </summary>
public static class AsyncImage
{
    public static readonly DependencyProperty PathProperty =
        DependencyProperty.RegisterAttached(
            "Path",
            typeof(string),
            typeof(AsyncImage),
            new PropertyMetadata(null, Changed));

    /// <summary>
    /// Requested longest edge in pixels. It defaults to 320 and is clamped to 32..1600 before
    /// loading, so 2000 loads at 1600 and 0 at 32.
    /// </summary>
    public static readonly DependencyProperty MaxEdgeProperty =
        DependencyProperty.RegisterAttached(
            "MaxEdge",
            typeof(int),
            typeof(AsyncImage),
            new PropertyMetadata(320, Changed));

    /// <summary>
    /// Has no change callback: it is read only when an Image unloads, so toggling it has no
    /// immediate effect.
    /// </summary>
    public static readonly DependencyProperty ReleaseOffscreenProperty =
        DependencyProperty.RegisterAttached(
            "ReleaseOffscreen",
            typeof(bool),
            typeof(AsyncImage),
            new PropertyMetadata(false));

    /// <summary>
    /// Private slot that holds the TextState or State for an element, so its event handlers are
    /// hooked only once.
    /// </summary>
    private static readonly DependencyProperty StateProperty =
        DependencyProperty.RegisterAttached(
            "State",
            typeof(object),
            typeof(AsyncImage),
            new PropertyMetadata(null));

    public static string? GetPath(DependencyObject image) => image.GetValue(PathProperty) as string;

    public static void SetPath(DependencyObject image, string? value) =>
        image.SetValue(PathProperty, value);

    public static int GetMaxEdge(DependencyObject image) => (int)image.GetValue(MaxEdgeProperty);

    public static void SetMaxEdge(DependencyObject image, int value) =>
        image.SetValue(MaxEdgeProperty, value);

    public static bool GetReleaseOffscreen(DependencyObject image) =>
        (bool)image.GetValue(ReleaseOffscreenProperty);

    public static void SetReleaseOffscreen(DependencyObject image, bool value) =>
        image.SetValue(ReleaseOffscreenProperty, value);

    /// <summary>
    /// Changes to both Path and MaxEdge land here. The state is created lazily and subscribes to
    /// Loaded and Unloaded in its constructor, so elements that never set either property get no
    /// handlers; element types other than TextBlock and Image are ignored.
    /// </summary>
    private static void Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is TextBlock text)
        {
            var textState = text.GetValue(StateProperty) as TextState;
            if (textState is null)
            {
                textState = new TextState(text);
                text.SetValue(StateProperty, textState);
            }

            textState.Change();
            return;
        }

        if (sender is not Image image)
        {
            return;
        }

        var state = image.GetValue(StateProperty) as State;
        if (state is null)
        {
            state = new State(image);
            image.SetValue(StateProperty, state);
        }

        state.Change();
    }

    private sealed class TextState
    {
        private readonly TextBlock _text;
        private CancellationTokenSource? _request;

        public TextState(TextBlock text)
        {
            _text = text;
            // Loading reruns Change, which starts any load that was skipped while the element was
            // off the tree.
            text.Loaded += (_, _) => Change();
            text.Unloaded += (_, _) =>
            {
                // Unloaded can fire during a reparent that loads the element again at once;
                // checking IsLoaded later on the dispatcher avoids cancelling a request that
                // should continue.
                text.DispatcherQueue.TryEnqueue(() =>
                {
                    if (text.IsLoaded)
                    {
                        Change();
                        return;
                    }

                    _request?.Cancel();
                    _request = null;
                });
            };
        }

        public void Change()
        {
            _request?.Cancel();
            _request = null;
            // Clears any earlier message first, so the caption stays empty while a load runs and
            // after a success.
            _text.Text = string.Empty;

            var path = GetPath(_text);
            if (!_text.IsLoaded || string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            var request = new CancellationTokenSource();
            _request = request;
            var edge = Math.Clamp(GetMaxEdge(_text), 32, 1600);
            _ = Load(path, edge, request);
        }

        private async Task Load(string path, int edge, CancellationTokenSource request)
        {
            try
            {
                var preview = await ImagePreviewFactory.LoadAsync(path, edge, request.Token);
                // Writes only when this request is neither cancelled nor superseded and the
                // element is still loaded; success clears the text, and failure shows the factory
                // message or a fixed fallback.
                if (!request.IsCancellationRequested &&
                    ReferenceEquals(_request, request) &&
                    _text.IsLoaded)
                {
                    _text.Text = preview.Succeeded
                        ? string.Empty
                        : preview.Message ?? "图片预览加载失败";
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Services.Logger.Write("预览提示加载失败：" + exception.Message);
            }
            finally
            {
                // Only the current request clears _request; a superseded one must not null out its
                // replacement.
                if (ReferenceEquals(_request, request))
                {
                    _request = null;
                }
                // Each token source is disposed only here, by the load that owns it; Change only
                // cancels, so a pending load never uses a disposed source.
                request.Dispose();
            }
        }
    }

    private sealed class State
    {
        private readonly Image _image;
        private CancellationTokenSource? _request;
        /// <summary>
        /// _shownPath and _shownEdge record what the current Source was loaded for, letting Change
        /// skip a reload when neither has moved.
        /// </summary>
        private string? _shownPath;
        private int _shownEdge;

        public State(Image image)
        {
            _image = image;
            image.Loaded += (_, _) =>
            {
                Trace("Loaded event");
                Change();
            };
            image.Unloaded += (_, _) =>
            {
                Trace("Unloaded event");
                image.DispatcherQueue.TryEnqueue(() =>
                {
                    if (image.IsLoaded)
                    {
                        Change();
                        return;
                    }

                    // Once the element is truly off the tree, pending work is cancelled. The
                    // decoded image is kept unless ReleaseOffscreen is set; in that case clearing
                    // _shownPath forces a reload on the next Loaded.
                    _request?.Cancel();
                    _request = null;
                    if (GetReleaseOffscreen(_image))
                    {
                        _image.Source = null;
                        _shownPath = null;
                    }
                });
            };
        }

        public void Change()
        {
            Trace("Change");
            var path = GetPath(_image);
            var edge = Math.Clamp(GetMaxEdge(_image), 32, 1600);
            // Example: returning to a page with the same Path and a MaxEdge of 5000 compares the
            // clamped 1600 with the stored 1600 and returns without decoding again.
            if (_image.Source is not null && _shownPath == path && _shownEdge == edge)
            {
                return;
            }

            _request?.Cancel();
            _request = null;
            // Source is cleared before a new load, so an old picture never shows under a new path
            // while the load is pending.
            _image.Source = null;
            _shownPath = null;
            if (!_image.IsLoaded || string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            var request = new CancellationTokenSource();
            _request = request;
            _ = Load(path, edge, request);
        }

        private async Task Load(string path, int edge, CancellationTokenSource request)
        {
            try
            {
                var preview = await ImagePreviewFactory.LoadAsync(path, edge, request.Token);
                Trace($"Decoded success={preview.Succeeded} cancelled={request.IsCancellationRequested} current={ReferenceEquals(_request, request)}");
                if (request.IsCancellationRequested ||
                    !ReferenceEquals(_request, request) ||
                    !_image.IsLoaded)
                {
                    return;
                }

                if (preview.Succeeded)
                {
                    // Only a successful decode records what is shown. A failure leaves _shownPath
                    // null so the next Change tries again, and it is reported through
                    // ImagePreviewDiagnostics instead.
                    _image.Source = PathToImageConverter.ThumbnailSource(preview);
                    _shownPath = path;
                    _shownEdge = edge;
                }
                else
                {
                    ImagePreviewDiagnostics.ReportFailure(path, preview);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Services.Logger.Write("图片预览加载失败：" + exception.Message);
            }
            finally
            {
                if (ReferenceEquals(_request, request))
                {
                    _request = null;
                }
                request.Dispose();
            }
        }

        private void Trace(string stage)
        {
            // The variable is read on every call, and only the exact value "1" turns tracing on.
            if (Environment.GetEnvironmentVariable("AIVIDEO_PREVIEW_TRACE") == "1")
            {
                Services.Logger.Write($"Preview trace {stage}: name={_image.Name}, edge={GetMaxEdge(_image)}, loaded={_image.IsLoaded}, hasPath={GetPath(_image) is not null}, hasSource={_image.Source is not null}");
            }
        }
    }
}
