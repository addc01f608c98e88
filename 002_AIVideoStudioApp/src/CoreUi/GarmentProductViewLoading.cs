using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The product view being loaded: one request at a time (a new one cancels the last), whether its
/// full load is still running, and the last complete view of each product per account scope, shown
/// at once when the product is opened again.
/// </summary>
public sealed class GarmentProductViewLoading
{
    public sealed class Request
    {
        internal Request(string scope, string garment, CancellationToken lifetime)
        {
            Scope = scope;
            Garment = garment;
            Lifetime = lifetime;
            Source = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
        }

        internal CancellationTokenSource Source { get; }
        public string Scope { get; }
        public string Garment { get; }
        /// <summary>The lifetime the request was begun with (its own token also ends when a newer request begins).</summary>
        public CancellationToken Lifetime { get; }
        public CancellationToken Token => Source.Token;
        public CancellationToken CancellationToken => Source.Token;
    }

    private readonly Dictionary<(string Scope, string Garment), GarmentProductViewSnapshot> _views = [];

    public Request? Current { get; private set; }

    /// <summary>Whether the current request's full view has not been stored yet.</summary>
    public bool Loading { get; private set; }

    /// <summary>Starts loading a product's view, cancelling the one before; the request ends with <paramref name="lifetime"/>.</summary>
    public Request Begin(string scope, string garment, CancellationToken lifetime)
    {
        Cancel();
        Current = new Request(scope, garment, lifetime);
        Loading = true;
        return Current;
    }

    public bool IsCurrent(Request request) => ReferenceEquals(request, Current) && !request.Token.IsCancellationRequested;

    public GarmentProductViewSnapshot? Cached(string scope, string garment) => _views.GetValueOrDefault((scope, garment));

    /// <summary>Keeps the request's complete view; for the current request this ends its loading.</summary>
    public void Store(Request request, GarmentProductViewSnapshot snapshot)
    {
        _views[(request.Scope, request.Garment)] = snapshot;
        if (ReferenceEquals(request, Current)) Loading = false;
    }

    public void Cancel()
    {
        Current?.Source.Cancel();
        Current = null;
        Loading = false;
    }

    /// <summary>
    /// Prepares an image from <paramref name="source"/> and applies it while <paramref name="shouldApply"/>
    /// allows, showing <paramref name="loading"/> meanwhile; a failed preparation is tried twice more
    /// (after 1 and 2 seconds) before the loading text says the image is unavailable.
    /// </summary>
    public static async Task ApplyAsync(FrameworkElement image, TextBlock loading, string source, Func<string, Task<object>> prepare,
        Action<object> apply, CancellationToken retryCancellationToken = default, Func<bool>? shouldApply = null)
    {
        bool Wanted() => image.IsLoaded && (shouldApply?.Invoke() ?? true);
        loading.Text = "加载中…";
        loading.Visibility = Visibility.Visible;
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                var value = await prepare(source);
                if (!Wanted()) return;
                apply(value);
                loading.Visibility = Visibility.Collapsed;
                return;
            }
            catch (Exception) when (attempt < 3 && !retryCancellationToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(attempt), retryCancellationToken);
                if (!Wanted()) return;
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                if (Wanted()) loading.Text = "图片暂不可用";
                return;
            }
        }
    }
}
