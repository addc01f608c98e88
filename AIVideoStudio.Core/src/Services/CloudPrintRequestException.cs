namespace AIVideoStudio.Core.Services;

/// <summary>The print center refused a request; StatusCode is the HTTP status it answered with.</summary>
public sealed class CloudPrintRequestException(int statusCode, string message, Exception? inner = null) : Exception(message, inner)
{
    public int StatusCode { get; } = statusCode;
}
