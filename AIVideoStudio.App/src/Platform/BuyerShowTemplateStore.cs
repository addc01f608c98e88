/*
 * Stores buyer-show templates in a JSON list and, on every Load, merges that list with the
 * built-in catalog, leaving out ids named in a separate retired-ids file. Load reseeds, prunes and
 * patches built-in entries, then writes the list back only if something changed, so a call to Load
 * can write to disk. The cloud-pack helpers each call Load and then Save the whole list, so they
 * go through the same merge. Relative image names resolve under the catalog asset directory.
 * Imported images become GUID-named JPEGs under the store's own assets folder.
 */
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class BuyerShowTemplateStore
{
    /// <summary>
    /// Properties are written in camelCase but read case-insensitively, so older or hand-edited
    /// files with other casing still load.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>自带买家秀资源的目录。</summary>
    public static string AssetDirectory => BuyerShowCatalog.AssetDirectory;

    /// <summary>解析买家秀模板图片路径。
    /// 绝对路径原样返回；相对路径按模板资源目录补全。</summary>
    public static string Resolve(string file) =>
        string.IsNullOrWhiteSpace(file) ? "" :
        (Path.IsPathRooted(file) ? file : Path.Combine(AssetDirectory, file));

    public static string Folder => Path.Combine(AppPaths.RootDirectory, "buyer-show");
    public static string FilePath => Path.Combine(Folder, "templates.json");
    private static string RetiredFilePath => Path.Combine(Folder, "retired-templates.json");

    // 系统模板是随 App 固化在 BuyerShowCatalog.BuiltIn 里的；退役集合只隐藏这些自带种子。
    public static HashSet<string> LoadRetired()
    {
        // Any read or parse failure counts as no retired ids, so on the next Load every built-in
        // template that is missing from the list is added back.
        try
        {
            if (!File.Exists(RetiredFilePath))
                return [];
            var ids = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(RetiredFilePath), Options);
            // Comparison is ordinal, so ids are case-sensitive; blank entries are dropped.
            return ids is null ? [] : ids.Where(id => !string.IsNullOrWhiteSpace(id)).ToHashSet(StringComparer.Ordinal);
        }
        catch
        {
            return [];
        }
    }

    public static void RetireBuiltIn(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return;
        var retired = LoadRetired();
        // Add returns false for an id that is already retired, and then the file is not rewritten.
        if (!retired.Add(id))
            return;
        // The template itself stays in templates.json until the next Load, which removes built-in
        // entries whose id is retired.
        SaveRetired(retired);
    }

    public static void Unretire(string id)
    {
        var retired = LoadRetired();
        // Removing an id that was never retired leaves the file untouched; once it is removed, the
        // next Load adds that built-in back.
        if (!retired.Remove(id))
            return;
        SaveRetired(retired);
    }

    private static void SaveRetired(HashSet<string> ids)
    {
        Directory.CreateDirectory(Folder);
        // Ids are sorted ordinally so the file keeps the same order from one save to the next.
        File.WriteAllText(RetiredFilePath, JsonSerializer.Serialize(ids.OrderBy(id => id, StringComparer.Ordinal).ToList(), Options));
    }

    public static IReadOnlyList<BuyerShowTemplate> Load()
    {
        List<BuyerShowTemplate>? templates = null;
        try
        {
            // A file holding the JSON literal null deserializes to null and is then treated like a
            // missing file, so it gets reseeded.
            if (File.Exists(FilePath))
                templates = JsonSerializer.Deserialize<List<BuyerShowTemplate>>(File.ReadAllText(FilePath), Options);
        }
        catch
        {
            // an existing file that cannot be read is left untouched
            throw;
        }

        var changed = false;
        var retired = LoadRetired();
        // A missing or empty file reseeds every built-in template that is not retired.
        if (templates is null || templates.Count == 0)
        {
            // 列表为空：种入未退役的系统模板。
            templates = BuyerShowCatalog.BuiltIn.Where(t => !retired.Contains(t.Id)).ToList();
            // Reseeding always saves, even when every built-in is retired and the saved list is
            // empty.
            changed = true;
        }
        else
        {
            // 清理以 bs- 开头登记的旧系统模板。
            if (templates.RemoveAll(t => t.BuiltIn && t.Id.StartsWith("bs-", StringComparison.Ordinal)) > 0)
                changed = true;
            // 退役的系统模板从列表剔除。
            if (templates.RemoveAll(t => t.BuiltIn && retired.Contains(t.Id)) > 0)
                changed = true;
            // 补入缺失的系统模板，并为已有模板补齐缺失的字段。
            foreach (var seed in BuyerShowCatalog.BuiltIn.Where(t => !retired.Contains(t.Id)))
            {
                // Seeds are matched to stored templates by exact Id; when ids repeat, only the
                // first match is patched.
                var index = templates.FindIndex(t => t.Id == seed.Id);
                if (index < 0)
                {
                    templates.Add(seed);
                    changed = true;
                    continue;
                }
                var current = templates[index];
                var next = current;
                // 预览图为空时才补，不覆盖已有的预览图。
                if ((current.Previews is null || current.Previews.Count == 0) &&
                    seed.Previews is not null && seed.Previews.Count > 0)
                    next = next with { Previews = seed.Previews };
                // 没有场景说明时从目录补一份；已存在的说明保持原样。
                if (string.IsNullOrWhiteSpace(current.ScenePrompt) && !string.IsNullOrWhiteSpace(seed.ScenePrompt))
                    next = next with { ScenePrompt = seed.ScenePrompt };
                if (string.IsNullOrWhiteSpace(current.StylingDirection) && !string.IsNullOrWhiteSpace(seed.StylingDirection))
                    next = next with { StylingDirection = seed.StylingDirection };
                if (string.IsNullOrWhiteSpace(current.Gender) && !string.IsNullOrWhiteSpace(seed.Gender))
                    next = next with { Gender = seed.Gender };
                // For built-ins, Summary always follows the catalog, unlike the fields above,
                // which are filled only when blank.
                if (current.BuiltIn && !string.Equals(current.Summary, seed.Summary, StringComparison.Ordinal))
                    next = next with { Summary = seed.Summary };
                // ToneKey and TonePrompt are copied together, so a blank key also replaces any
                // tone prompt already stored.
                if (current.BuiltIn && string.IsNullOrWhiteSpace(current.ToneKey) && !string.IsNullOrWhiteSpace(seed.ToneKey))
                    next = next with { ToneKey = seed.ToneKey, TonePrompt = seed.TonePrompt };
                // Built-in templates are always forced back to public.
                if (current.BuiltIn && !current.Public)
                    next = next with { Public = true };
                // When the revision differs, every catalog field is replaced with the seed's
                // value, while user-side fields are kept: enabled state, sort order, cloud pack id
                // and version, IncludeChildren and the owner fields.
                if (current.BuiltIn && !string.Equals(current.CatalogRevision, seed.CatalogRevision, StringComparison.Ordinal))
                    next = next with
                    {
                        Name = seed.Name, Scene = seed.Scene, ScenePlateFile = seed.ScenePlateFile, CoverFile = seed.CoverFile,
                        Shots = seed.Shots, Capture = seed.Capture, CaptureLabel = seed.CaptureLabel, Summary = seed.Summary, Tags = seed.Tags,
                        CoverAspect = seed.CoverAspect, Previews = seed.Previews,
                        Styling = seed.Styling, Framings = seed.Framings, ScenePrompt = seed.ScenePrompt,
                        StylingDirection = seed.StylingDirection, StylingNotes = seed.StylingNotes, Gender = seed.Gender,
                        TargetScope = seed.TargetScope, ToneKey = seed.ToneKey, TonePrompt = seed.TonePrompt,
                        CatalogRevision = seed.CatalogRevision,
                        Public = true,
                        Enabled = current.Enabled,
                        SortOrder = current.SortOrder,
                        CloudPackId = current.CloudPackId,
                        CloudVersion = current.CloudVersion,
                        IncludeChildren = current.IncludeChildren,
                        OwnerAccountId = current.OwnerAccountId,
                        OwnerSubaccountId = current.OwnerSubaccountId,
                        OwnerName = current.OwnerName,
                    };
                // Only a template that still differs after patching is written back and marks the
                // list as changed.
                if (!Equals(next, current))
                {
                    templates[index] = next;
                    changed = true;
                }
            }
        }

        // A plain read that changes nothing does not rewrite the file.
        if (changed)
            Save(templates);
        return templates;
    }

    public static void Save(IReadOnlyList<BuyerShowTemplate> templates)
    {
        Directory.CreateDirectory(Folder);
        // Writes straight over templates.json, with no temporary file.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(templates, Options));
    }

    /// <summary>云端模板包的模板版本号：模板从未下载过返回 0。</summary>
    public static int CloudPackVersion(string packId) =>
        Load().FirstOrDefault(t => string.Equals(t.CloudPackId, packId, StringComparison.Ordinal))?.CloudVersion ?? 0;

    /// <summary>新增或替换一条下载来的云端模板。同一包下载过就更新那一条（保留用户已调的排序/启用状态）。</summary>
    public static void UpsertCloudTemplate(BuyerShowTemplate template)
    {
        // Load may save the merged built-ins on its own before this change is applied and saved.
        var list = Load().ToList();
        var index = list.FindIndex(t => string.Equals(t.CloudPackId, template.CloudPackId, StringComparison.Ordinal));
        if (index >= 0)
        {
            var current = list[index];
            // Enabled and SortOrder always come from the stored copy; owner fields take the
            // incoming value unless it is null (or blank for OwnerName).
            template = template with
            {
                Enabled = current.Enabled,
                SortOrder = current.SortOrder,
                OwnerAccountId = template.OwnerAccountId ?? current.OwnerAccountId,
                OwnerSubaccountId = template.OwnerSubaccountId ?? current.OwnerSubaccountId,
                OwnerName = string.IsNullOrWhiteSpace(template.OwnerName) ? current.OwnerName : template.OwnerName,
            };
            list[index] = template;
        }
        else
        {
            list.Add(template);
        }
        Save(list);
    }

    /// <summary>删除本机下载过、但已不在当前模板库里的云端模板包。
    /// 没有云端包标识的模板不受影响。</summary>
    public static int RemoveCloudPacksNotIn(IReadOnlySet<string> visiblePackIds)
    {
        var list = Load().ToList();
        // Example: with visible packs {"p1"} and stored templates from packs "p1" and "p2" plus
        // one with no pack id, only the "p2" template is removed and 1 is returned.
        var removed = list.RemoveAll(template =>
            !string.IsNullOrEmpty(template.CloudPackId) &&
            !visiblePackIds.Contains(template.CloudPackId));
        if (removed > 0)
            Save(list);
        return removed;
    }

    /// <summary>把一张图片压成模板用的 2560px JPEG。</summary>
    public static string ImportAsset(string sourceFile)
    {
        // Each import gets a fresh GUID name, so importing the same image twice makes two files.
        var directory = Path.Combine(Folder, "assets");
        Directory.CreateDirectory(directory);
        return PackImageNormalizer.ToJpeg(sourceFile, directory, Guid.NewGuid().ToString("N"))!;
    }
}
