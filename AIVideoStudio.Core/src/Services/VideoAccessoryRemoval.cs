namespace AIVideoStudio.Core.Services;

/// <summary>Names and free-text entries of the accessories to remove from a video.</summary>
public static class VideoAccessoryRemoval
{
    public static string DisplayName(VideoAccessory accessory) => accessory switch
    {
        VideoAccessory.Hat => "帽子",
        VideoAccessory.Glasses => "眼镜",
        VideoAccessory.Earrings => "耳饰",
        VideoAccessory.Necklace => "项链",
        VideoAccessory.Scarf => "围巾",
        VideoAccessory.Bag => "包",
        _ => accessory.ToString(),
    };

    /// <summary>Words split at commas (full- or half-width), enumeration commas, semicolons and line breaks; blanks and repeats dropped.</summary>
    public static IReadOnlyList<string> ParseCustom(string? text) =>
        (text ?? "").Split([',', '，', '、', ';', '；', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
}
