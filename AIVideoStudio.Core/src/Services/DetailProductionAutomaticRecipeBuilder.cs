namespace AIVideoStudio.Core.Services;

/// <summary>
/// Turns a product's facts into the recipe of its detail page, and judges what the facts still
/// lack for a template: required image roles, name, selling points, size table, and the caps of
/// four close-ups and the template's number of outfit images.
/// </summary>
public static class DetailProductionAutomaticRecipeBuilder
{
    public const int MaxDetails = 4;

    /// <summary>Facts after over-limit images were moved to "other", and the ids of the images moved.</summary>
    public sealed record DetailProductionRoleTrimResult(DetailProductionFacts Facts, IReadOnlyList<string> Demoted);

    public static int TemplateLookLimit(DetailProductionTemplate template) => template.MaxLooks;

    /// <summary>
    /// What must still be supplied. Throws <see cref="InvalidDataException"/> when the roles name
    /// images that the input does not have, since such facts were made from other material.
    /// </summary>
    public static IReadOnlyList<DetailProductionAutomaticMissingRequirement> FindMissingRequiredInformation(
        DetailProductionTemplate template, DetailProductionFolderInput input, DetailProductionFacts facts)
    {
        var known = input.Images.Select(image => image.ImageId).ToHashSet(StringComparer.Ordinal);
        var unknown = facts.ImageRoles.Select(role => role.ImageId).Where(id => !known.Contains(id)).ToArray();
        if (unknown.Length > 0) throw new InvalidDataException("图片角色指向了当前资料里没有的图片：" + string.Join("、", unknown));
        var missing = new List<DetailProductionAutomaticMissingRequirement>();
        if (facts.Field("product_name").Trim().Length == 0)
            missing.Add(new("product_name", "商品名称", "在资料文档里写明商品名称，或手动填写。"));
        if (template.RequiresSellingPoints && SellingPoints(facts).Length == 0)
            missing.Add(new("selling_points", "卖点", "补充写有卖点的文档（每行一条），或手动填写 2–5 条。"));
        foreach (var slot in template.RequiredImageSlots)
            if (!facts.ImageRoles.Any(role => slot == "detail" ? DetailProductionImageRole.IsDetail(role.Role) : role.Role == slot))
                missing.Add(new(slot, SlotLabel(slot), $"补充一张{SlotLabel(slot)}，或在图片角色里指定。"));
        if (template.MaxSizeRows > 0 && facts.SizeTable.Count == 0)
            missing.Add(new("size_table", "尺码表", "补充尺码表图片或文档：第一行表头，至少一行真实测量值。"));
        var details = facts.ImageRoles.Count(role => DetailProductionImageRole.IsDetail(role.Role));
        if (details > MaxDetails)
            missing.Add(new("detail_count", "细节图超限", $"细节图 {details}/{MaxDetails}，把多余的改为「其他资料」。"));
        var looks = facts.ImageRoles.Count(role => role.Role == "look");
        if (looks > template.MaxLooks)
            missing.Add(new("look_count", "搭配图超限", $"搭配图 {looks}/{template.MaxLooks}，把多余的改为「其他资料」。"));
        return missing;
    }

    /// <summary>Keeps the first four close-ups and the first <paramref name="maxLooks"/> outfits by order; the rest become "other".</summary>
    public static DetailProductionRoleTrimResult AutoTrimImageRoles(DetailProductionFacts facts, int maxLooks)
    {
        var ordered = facts.ImageRoles.OrderBy(role => role.Order).ToArray();
        var demoted = ordered.Where(role => DetailProductionImageRole.IsDetail(role.Role)).Skip(MaxDetails)
            .Concat(ordered.Where(role => role.Role == "look").Skip(Math.Max(0, maxLooks)))
            .Select(role => role.ImageId).ToHashSet(StringComparer.Ordinal);
        var roles = facts.ImageRoles.Select(role => demoted.Contains(role.ImageId)
            ? role with { Role = "other", Evidence = "超出模板上限，已改为其他资料；原为：" + role.Evidence }
            : role).ToArray();
        return new(facts with { ImageRoles = roles }, ordered.Select(role => role.ImageId).Where(demoted.Contains).ToArray());
    }

    /// <summary>The page recipe; throws when the facts still miss something the template needs.</summary>
    public static DetailProductionRecipe Build(DetailProductionTemplate template, DetailProductionFolderInput input, DetailProductionFacts facts)
    {
        var missing = FindMissingRequiredInformation(template, input, facts);
        if (missing.Count > 0) throw new InvalidOperationException("本机排版前资料仍待补充：" + string.Join("、", missing.Select(item => item.Label)));
        var roles = facts.ImageRoles.OrderBy(role => role.Order).ToArray();
        string[] Images(Func<string, bool> match, int take = int.MaxValue) =>
            roles.Where(role => match(role.Role)).Take(take).Select(role => role.ImageId).ToArray();
        string[] Lines(string key) => facts.Field(key).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // A private template's editor settings (layout.json) cap each section and set their order.
        var layout = DetailProductionTemplateLayout.Read(template.TemplateDirectory);
        int Limit(string key, int most) => layout?.Limit(key, most) ?? most;
        var looks = Images(role => role == "look", Limit("looks", template.MaxLooks));
        // The Hu outfit block shows two full-length looks side by side or nothing.
        if (template.LayoutId == DetailProductionTemplateCatalog.Hu.LayoutId && looks.Length < 2) looks = [];
        var info = new[] { ("composition", "面料成分"), ("filling_composition", "填充物成分"), ("product_code", "款号"), ("category", "品类") }
            .Where(field => facts.Field(field.Item1).Trim().Length > 0)
            .Select(field => $"{field.Item2}：{facts.Field(field.Item1).Trim()}")
            .Prepend(facts.Colors.Count > 0 ? "颜色：" + string.Join("、", facts.Colors.Select(color => color.Name)) : "").Where(line => line.Length > 0).ToArray();
        var columns = facts.SizeTable.SelectMany(row => row.Measurements.Keys).Distinct(StringComparer.Ordinal)
            .Take(Limit("measurements", int.MaxValue)).ToHashSet(StringComparer.Ordinal);
        var models = Images(role => role == "model");
        // 模特资料 is the template's portrait (drawn in place of the first model photo) with its lines.
        var modelLines = (layout?.ModelLines ?? []).Where(line => line.Length == 2 && line[1].Length > 0)
            .Select(line => line[0].Length > 0 ? $"{line[0]}：{line[1]}" : line[1]).ToArray();
        var sections = new[]
        {
            Section("hero", facts.Field("product_name").Trim(), Images(role => role == "hero", 1), SellingPoints(facts)),
            Section("details", "细节展示", Images(DetailProductionImageRole.IsDetail, Limit("details", MaxDetails)), Lines("detail_features")),
            Section("looks", "推荐搭配", looks, []),
            Section("info", "商品信息", Images(role => role == "color"), info),
            new DetailProductionRecipeSection("size", "尺码信息", [], [], facts.SizeTable.Take(Limit("size_rows", template.MaxSizeRows))
                .Select(row => row with { Measurements = row.Measurements.Where(item => columns.Contains(item.Key)).ToDictionary() }).ToArray(),
                facts.Field("size_unit").Trim() is { Length: > 0 } unit ? unit : "cm"),
            Section("model_info", "模特资料", layout is null ? [] : models.Take(1).ToArray(), modelLines),
            Section("gallery", "模特展示", models.Take(Limit("models", int.MaxValue)).ToArray(), []),
        };
        return new DetailProductionRecipe(template.Id, template.LayoutId, template.Brand,
            sections.Where(section => section.ImageIds.Count > 0 || section.Lines.Count > 0 || section.SizeRows.Count > 0)
                .OrderBy(section => layout?.Position(section.Kind) ?? 0).ToArray());
    }

    internal static string[] SellingPoints(DetailProductionFacts facts) =>
        facts.Field("selling_points").Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static DetailProductionRecipeSection Section(string kind, string title, IReadOnlyList<string> images, IReadOnlyList<string> lines) =>
        new(kind, title, images, lines, [], "");

    private static string SlotLabel(string slot) => slot switch
    {
        "hero" => "商品主图",
        "model" => "模特图",
        "detail" => "细节图",
        _ => slot,
    };
}
