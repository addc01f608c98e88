namespace AIVideoStudio.Core.Services;

/// <summary>Generated style images could not be written to their save folder.</summary>
public sealed class ImageStyleSavePathException(string message, Exception? innerException = null) : IOException(message, innerException);
