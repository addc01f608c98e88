using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The jobs of a data folder: their records in jobs.json, and a work folder per job under jobs/
/// for its inputs. Each save rewrites jobs.json whole, so the file is never half-written.
/// </summary>
public sealed class JobStore
{
    private const string FileName = "jobs.json";
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly object _gate = new();
    // Each record is kept with its JSON as of its last save, so writing the file never reads a
    // record that another job's runner is changing.
    private readonly Dictionary<string, (JobRecord Record, string Json)> _saved = new(StringComparer.Ordinal);

    /// <summary>Loads the jobs of the data folder <paramref name="root"/>.</summary>
    public JobStore(string root)
    {
        Root = root;
        foreach (var job in Read(root)) _saved[job.Id] = (job, JsonSerializer.Serialize(job, Options));
    }

    public string Root { get; }

    public string FilePath => Path.Combine(Root, FileName);

    public IReadOnlyList<JobRecord> Jobs
    {
        get
        {
            lock (_gate) return _saved.Values.Select(entry => entry.Record).ToList();
        }
    }

    public string GetWorkDirectory(string jobId) => Path.Combine(Root, "jobs", SanitizeFileName(jobId));

    /// <summary><paramref name="id"/> as a folder or file name: characters a name can't hold become '_'.</summary>
    public static string SanitizeFileName(string id)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(['\\', '/', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        var name = new string(id.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray()).Trim();
        return name.Length == 0 || name.All(c => c == '.') ? "_" : name;
    }

    /// <summary>The job's inputs as copied into its work folder: its images in order, and its video.</summary>
    public sealed record ImportedAssets(IReadOnlyList<string> ImagePaths, string? VideoPath);

    /// <summary>
    /// Copies the job's inputs into inputs/ of its work folder and points the job at the copies, so
    /// it no longer depends on the picked files: the images (the first becomes the main one), the
    /// products, the person, the subjects' pictures, and the video prepared as it is uploaded (cut to
    /// <paramref name="maxVideoSeconds"/> when above 0, timestamps rewritten when asked).
    /// </summary>
    public ImportedAssets ImportAssets(JobRecord record, IEnumerable<string> imagePaths, string? videoPath,
        IEnumerable<string>? productImagePaths = null, double maxVideoSeconds = 0, string? appearanceImagePath = null,
        IEnumerable<JobSubject>? subjects = null, VideoTimestampRepairMode repairMode = VideoTimestampRepairMode.None,
        Action<string>? logger = null)
    {
        if (string.IsNullOrWhiteSpace(record.WorkDirectory)) record.WorkDirectory = GetWorkDirectory(record.Id);
        var inputs = Directory.CreateDirectory(Path.Combine(record.WorkDirectory, "inputs")).FullName;
        var number = 0;
        string Import(string path)
        {
            var target = Path.Combine(inputs, $"{++number:00}{Path.GetExtension(path)}");
            File.Copy(path, target, overwrite: true);
            return target;
        }
        List<string> ImportAll(IEnumerable<string> paths) => paths.Where(File.Exists).Select(Import).ToList();

        var images = ImportAll(imagePaths);
        record.ImagePath = images.FirstOrDefault();
        record.ExtraImagePaths = images.Skip(1).ToList();
        if (productImagePaths is not null) record.ProductImagePaths = ImportAll(productImagePaths);
        record.AppearanceImagePath = File.Exists(appearanceImagePath) ? Import(appearanceImagePath) : null;
        foreach (var subject in subjects ?? []) subject.ImagePaths = ImportAll(subject.ImagePaths);
        if (!string.IsNullOrWhiteSpace(videoPath))
        {
            // The preparation runs ffmpeg asynchronously; it is waited for off the caller's thread.
            var prepared = Task.Run(() => ReferenceVideoPreparation.PrepareAsync(videoPath, inputs, maxVideoSeconds, repairMode, logger))
                .GetAwaiter().GetResult();
            record.VideoPath = Path.GetDirectoryName(prepared.Path) == inputs ? prepared.Path : Import(prepared.Path);
        }
        return new ImportedAssets(images, record.VideoPath);
    }

    /// <summary>Adds or replaces <paramref name="job"/> (by id) and writes jobs.json.</summary>
    public void Save(JobRecord job)
    {
        var json = JsonSerializer.Serialize(job, Options);
        lock (_gate)
        {
            _saved[job.Id] = (job, json);
            Write();
        }
    }

    /// <summary>Forgets the job; its inputs and results stay on disk.</summary>
    public void Remove(string jobId)
    {
        lock (_gate)
        {
            if (_saved.Remove(jobId)) Write();
        }
    }

    /// <summary>The jobs saved in the data folder <paramref name="root"/>; none when it has no jobs.json.</summary>
    public static List<JobRecord> Read(string root)
    {
        var path = Path.Combine(root, FileName);
        if (!File.Exists(path)) return [];
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return (JsonSerializer.Deserialize<List<JobRecord>>(stream, Options) ?? []).Where(job => job.Id.Length > 0).ToList();
    }

    private void Write() => SettingsStore.WriteAtomic(FilePath, stream =>
    {
        using var writer = new StreamWriter(stream);
        writer.Write("[" + string.Join(",", _saved.Values.OrderBy(entry => entry.Record.CreatedAt).Select(entry => entry.Json)) + "]");
    });
}
