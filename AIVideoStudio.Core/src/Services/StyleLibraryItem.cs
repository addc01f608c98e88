namespace AIVideoStudio.Core.Services;

/// <summary>An accessory (搭配品) of the user's library, or a public style's companion shown as one.</summary>
public sealed record StyleLibraryItem
{
    public StyleLibraryItem()
    {
    }

    public StyleLibraryItem(string itemId, string name, string? category, string styleId, string sourceStyleName,
        string photoId, string sha256, string mime, bool saved, string? nameEnglish)
    {
        ItemId = itemId;
        Name = name;
        Category = category;
        StyleId = styleId;
        SourceStyleName = sourceStyleName;
        PhotoId = photoId;
        Sha256 = sha256;
        Mime = mime;
        Saved = saved;
        NameEnglish = nameEnglish;
    }

    public string ItemId { get; init; } = "";
    public string Id { get => ItemId; init => ItemId = value; }
    public string AccessoryId => ItemId;
    public string Name { get; init; } = "";
    public string? NameEnglish { get; init; }
    /// <summary>SHOES, BAG, HAT, ACCESSORY…; public companions may give a path such as "配饰/包".</summary>
    public string? Category { get; init; }
    public string Description { get; init; } = "";
    public double DescriptionDepth { get; init; } = 3;
    public string ClothingPrompt { get; init; } = "";
    /// <summary>The style it was extracted from or belongs to.</summary>
    public string StyleId { get; init; } = "";
    public string SourceStyleName { get; init; } = "";
    /// <summary>The style photo it was extracted from; empty for uploaded ones.</summary>
    public string PhotoId { get; init; } = "";
    public string Sha256 { get; init; } = "";
    public string Mime { get; init; } = "image/png";
    /// <summary>Kept in "my accessories"; unsaved ones are extraction candidates.</summary>
    public bool Saved { get; init; }
    /// <summary>Uploaded by the user rather than extracted or generated.</summary>
    public bool Uploaded { get; init; }
    /// <summary>The outfit job that generated it, if one did.</summary>
    public string? OutfitJobId { get; init; }
    public string? Slug { get; init; }
    public string ImageUrl { get; init; } = "";
    public string ImagePath { get; init; } = "";
    /// <summary>The service path of its small image; empty when it has none.</summary>
    public string ThumbnailUrl { get; init; } = "";

    public StyleLibraryAccessory ToAccessory(bool suppressCleanupOnLoss = false) => new()
    {
        Slug = Slug ?? ItemId,
        Name = Name,
        Category = Category,
        Description = Description,
        ImageUrl = ImageUrl,
        KeepsPreview = suppressCleanupOnLoss,
    };

    /// <summary>The label shown for a category code; unknown codes pass through, several aliases share one.</summary>
    public static string CategoryLabel(string category) => category switch
    {
        "TOP" => "上装", "BOTTOM" or "LOWER" => "下装", "DRESS" => "连衣裙",
        "JACKET" or "OUTER" or "COAT" => "外套", "SHOES" => "鞋履",
        "BAG" => "包袋", "ACCESSORY" => "配饰", _ => category
    };
}
