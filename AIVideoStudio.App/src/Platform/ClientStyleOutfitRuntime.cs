/*
 * Bundles the cache location, account scope, cloud clients and authoring delegates an outfit run
 * needs, and defines an exception that carries a separate reason string.
 */
using AIVideoStudio.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// ObservationAuthor is optional and defaults to null when not supplied.
/// </summary>
public sealed record ClientStyleOutfitRuntime(
    string CacheDirectory,
    string AccountScope,
    CloudGarmentClient Catalog,
    CloudStyleLibraryClient StyleLibrary,
    Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>> Author,
    Func<StyleOutfitAuthorRequest, int, CancellationToken, Task<StyleOutfitAuthorResponse>>? ObservationAuthor = null);

/// <summary>
/// The detail argument becomes the exception's Message, while reason is kept apart in Reason.
/// </summary>
public sealed class StyleOutfitFastPathUnavailableException(
    string reason,
    string detail,
    Exception? innerException = null)
    : InvalidOperationException(detail, innerException)
{
    public string Reason { get; } = reason;
}
