namespace AIVideoStudio.Core.Services;

/// <summary>The price of extracting accessories from a style's photos.</summary>
public static class AccessoryExtractionQuote
{
    /// <summary>One price per image the service makes.</summary>
    public const int BoardPriceCent = 50;

    /// <summary>The chosen photos are read together into one candidate board, so any non-empty choice costs one board.</summary>
    public static int PriceCent(int photoCount) => photoCount > 0 ? BoardPriceCent : 0;
}
