namespace AIVideoStudio.Core.Services;

/// <summary>The cloud would not tie a provider task to the billed route, so the provider call is abandoned.</summary>
public sealed class ProviderRouteException(string message, Exception? innerException) : Exception(message, innerException);
