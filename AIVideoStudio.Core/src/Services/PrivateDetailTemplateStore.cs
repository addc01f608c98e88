namespace AIVideoStudio.Core.Services;

/// <summary>
/// An account's private detail templates: imported template packs (the images a PSD was compiled
/// to, such as header.png) kept with a template.json under the account's folder.
/// </summary>
public static partial class PrivateDetailTemplateStore
{
    private static readonly HashSet<string> PackImages = new(StringComparer.OrdinalIgnoreCase) { ".png", ".jpg", ".jpeg" };

    public static string RootFor(string userAccountScope) =>
        Path.Combine(AppPaths.RootDirectory, "detail-production", "private-templates", userAccountScope);

    /// <summary>The templates of <paramref name="email"/> kept for this account; throws when a template file is unreadable.</summary>
    public static IReadOnlyList<DetailProductionTemplate> List(string userAccountScope, string? email)
    {
        var root = RootFor(userAccountScope);
        if (!Directory.Exists(root)) return [];
        return Directory.EnumerateDirectories(root)
            .Where(directory => File.Exists(Path.Combine(directory, "template.json")))
            .Select(directory => (DetailProductionJson.Read<DetailProductionTemplate>(Path.Combine(directory, "template.json"))
                ?? throw new InvalidDataException("私有模板文件为空：" + directory)) with { TemplateDirectory = directory, IsPrivate = true })
            .Where(template => string.Equals(template.OwnerEmail, email, StringComparison.OrdinalIgnoreCase))
            .OrderBy(template => template.Name, StringComparer.CurrentCulture)
            .ToArray();
    }

    /// <summary>Copies the pack in <paramref name="folder"/> into a new private template laid out like <paramref name="baseLayoutId"/>.</summary>
    public static DetailProductionTemplate ImportPack(string userAccountScope, string email, string folder, string baseLayoutId, string name, string brand) =>
        Import(userAccountScope, email, folder, baseLayoutId, name, brand, "", "");

    /// <summary>Imports a pack; a cloud pack replaces the earlier copy of the same pack.</summary>
    internal static DetailProductionTemplate Import(string userAccountScope, string email, string folder, string baseLayoutId, string name,
        string brand, string cloudPackId, string cloudVersion)
    {
        var layout = DetailProductionTemplateCatalog.ForLayout(baseLayoutId) ?? throw new ArgumentException("未知的模板版式：" + baseLayoutId);
        var files = Directory.EnumerateFiles(folder).Where(file => PackImages.Contains(Path.GetExtension(file))).ToArray();
        if (files.Length == 0) throw new InvalidDataException("模板包里没有图片文件（PNG/JPG）。");
        var earlier = cloudPackId.Length == 0 ? null
            : List(userAccountScope, email).FirstOrDefault(template => template.CloudPackId == cloudPackId);
        var id = earlier?.Id ?? "private-" + Guid.NewGuid().ToString("N")[..12];
        var directory = Path.Combine(RootFor(userAccountScope), id);
        if (Directory.Exists(directory)) Directory.Delete(directory, true);
        Directory.CreateDirectory(directory);
        foreach (var file in files) File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
        var template = layout with
        {
            Id = id,
            Name = string.IsNullOrWhiteSpace(name) ? layout.Name : name.Trim(),
            IsPrivate = true,
            Brand = brand,
            OwnerEmail = email,
            CloudPackId = cloudPackId,
            CloudVersion = cloudVersion,
        };
        DetailProductionJson.Write(Path.Combine(directory, "template.json"), template);
        return template with { TemplateDirectory = directory };
    }
}
