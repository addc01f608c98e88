namespace AIVideoStudio.Core.Configuration;

/// <summary>A setting the cloud services need is missing or unusable.</summary>
public sealed class ConfigurationException(string message) : Exception(message);
