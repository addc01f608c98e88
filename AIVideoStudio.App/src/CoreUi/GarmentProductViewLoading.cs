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
}
