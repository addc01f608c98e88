namespace AIVideoStudio.Core.Services;

/// <summary>An outfit could not be prepared; <see cref="Code"/> says why in a form callers can branch on.</summary>
public class StyleOutfitPreparationException(string code, string message, Exception? innerException)
    : InvalidOperationException(message, innerException)
{
    public string Code { get; } = code;
}
