namespace AIVideoStudio.Core.Services;

/// <summary>What a detail page shows, section by section, ready to be drawn.</summary>
public sealed record DetailProductionRecipe(string TemplateId, string LayoutId, string Brand, IReadOnlyList<DetailProductionRecipeSection> Sections);

/// <summary>
/// One section of a detail page ("hero", "details", "looks", "info", "size", "model_info",
/// "gallery"): its title, its images, its lines of text and, for the size section, the table.
/// </summary>
public sealed record DetailProductionRecipeSection(
    string Kind, string Title, IReadOnlyList<string> ImageIds, IReadOnlyList<string> Lines,
    IReadOnlyList<DetailProductionSizeRow> SizeRows, string SizeUnit);
