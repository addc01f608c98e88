namespace AIVideoStudio.Core.Services;

/// <summary>How style previews show their figures.</summary>
public static class StylePreview
{
    /// <summary>A weight from 0 to 1 as a whole percentage.</summary>
    public static string Number(double weight) => Math.Round(weight * 100).ToString("0");
}
