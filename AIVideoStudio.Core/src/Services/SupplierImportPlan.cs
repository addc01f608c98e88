using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A supplier's files grouped into products (styles), with the choices made for the import. Scans
/// keep only pictures the garment library takes; other files are left out. A first-level folder is
/// one product named after the folder; pictures lying directly in the scanned folder are grouped by
/// the style number their names start with (the part before the first "_" or space).
/// </summary>
public sealed class SupplierImportPlan
{
    public List<SupplierImportStyle> Styles { get; set; } = [];
    public string? GroupId { get; set; } = "";
    public string? GroupName { get; set; } = "";
    /// <summary>True while the user still has to pick the product group.</summary>
    public bool PickGroup { get; set; }
    public string Prefix { get; set; } = "";
    public string Supplier { get; set; } = "";
    public string BatchCategory { get; set; } = "";
    public SupplierImportBatchSettings? BatchSettings { get; set; }
    public bool EnableVisionFill { get; set; } = true;
    /// <summary>True when the whole folder is one product.</summary>
    public bool IsSingleProduct { get; set; }

    [JsonIgnore] public int Total => Styles.Sum(style => style.Images.Count);

    /// <summary>Products of a scanned folder: one per first-level folder, loose pictures by style number.</summary>
    public static SupplierImportPlan ScanLight(string directory, Action<SupplierImportScanProgress>? progress, CancellationToken ct)
    {
        var scan = new Scan(progress, ct);
        foreach (var folder in Directory.EnumerateDirectories(directory).Order(StringComparer.Ordinal))
            scan.Add(Path.GetFileName(folder), Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories));
        foreach (var group in Directory.EnumerateFiles(directory).GroupBy(StyleNumber, StringComparer.OrdinalIgnoreCase))
            scan.Add(group.Key, group);
        return scan.Plan(false);
    }

    /// <summary>The whole folder, sub-folders included, as one product named after it.</summary>
    public static SupplierImportPlan ScanSingleLight(string directory, Action<SupplierImportScanProgress>? progress, CancellationToken ct)
    {
        var scan = new Scan(progress, ct);
        scan.Add(Path.GetFileName(Path.TrimEndingDirectorySeparator(directory)), Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories));
        return scan.Plan(true);
    }

    /// <summary>Picked files: the files of one folder make one product named after the folder.</summary>
    public static SupplierImportPlan FromFiles(IReadOnlyList<string> files, Action<SupplierImportScanProgress>? progress, CancellationToken ct)
    {
        var scan = new Scan(progress, ct);
        foreach (var group in files.GroupBy(file => Path.GetDirectoryName(Path.GetFullPath(file)) ?? "", StringComparer.OrdinalIgnoreCase))
            scan.Add(Path.GetFileName(group.Key), group);
        return scan.Plan(false);
    }

    public static SupplierImportPlan FromFiles(IReadOnlyList<string> files, Action<string>? progress, CancellationToken ct) =>
        FromFiles(files, progress is null ? null : p => progress(p.CurrentPath ?? ""), ct);

    /// <summary>A style's files can still be moved to or split into other styles: nothing of it is saved yet.</summary>
    public static bool CanRegroup(SupplierImportStyle style) =>
        !style.Completed && style.ProductId.Length == 0 && style.Images.All(image => image.UploadedId.Length == 0);

    private static string StyleNumber(string file)
    {
        var stem = Path.GetFileNameWithoutExtension(file);
        var end = stem.IndexOfAny(['_', ' ']);
        return end > 0 ? stem[..end] : stem;
    }

    private sealed class Scan(Action<SupplierImportScanProgress>? progress, CancellationToken ct)
    {
        private readonly List<SupplierImportStyle> _styles = [];
        private int _files;

        public void Add(string styleNo, IEnumerable<string> files)
        {
            var style = new SupplierImportStyle { StyleNo = styleNo };
            foreach (var file in files.Order(StringComparer.Ordinal))
            {
                ct.ThrowIfCancellationRequested();
                progress?.Invoke(new SupplierImportScanProgress(++_files, _styles.Count + (style.Images.Count > 0 ? 1 : 0), file));
                if (Path.GetFileName(file).StartsWith('.') || !SupplierImportPolicy.IsImage(file)) continue;
                style.Images.Add(new SupplierImportImage { Path = file, Length = new FileInfo(file).Length, OutputName = Path.GetFileName(file) });
            }
            if (style.Images.Count > 0) _styles.Add(style);
        }

        public SupplierImportPlan Plan(bool single) => new() { Styles = _styles, IsSingleProduct = single };
    }
}
