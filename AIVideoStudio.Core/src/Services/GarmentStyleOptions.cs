namespace AIVideoStudio.Core.Services;

/// <summary>How a style is named where only its id is at hand (task titles).</summary>
public static class GarmentStyleOptions
{
    /// <summary>The id's first eight characters when it is a long generated id, else the id.</summary>
    public static string NameFor(string styleId) =>
        styleId.Length > 12 && styleId.All(c => char.IsAsciiLetterOrDigit(c) || c == '-') ? styleId[..8] : styleId;
}
