using System.Net;

namespace AIVideoStudio.Core.Services;

/// <summary>The style-library service refused a request; <see cref="StatusCode"/> says how.</summary>
public sealed class StyleLibraryRequestException(HttpStatusCode statusCode, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
}
