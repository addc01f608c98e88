/*
 * A view-model for one reference subject that bridges editable UI state and the JobSubject model.
 * Setters normalize or trim input, return early when nothing changed, and raise change events for
 * every derived display property, so bound UI refreshes together. Image paths change only through
 * SetImages, which filters, deduplicates and then notifies each image-dependent property. ToModel
 * and FromModel convert both ways, copying the lists.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// 一个长视频参考主体（人/宠物/绘画通用）。
/// - <see cref="Id"/>：稳定标识，随模型一起保存。
/// - <see cref="Kind"/>：person / pet / drawing，决定展示文案。
/// - <see cref="Label"/>：用户可改显示名。
/// - <see cref="ImagePaths"/>：一张或多张参考图路径。
/// </summary>
public sealed class LongVideoSubjectItem : INotifyPropertyChanged
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// The initial value is not passed through JobSubjectKinds.Normalize; only values assigned
    /// through the setter are.
    /// </summary>
    private string _kind = "pet";
    public string Kind
    {
        get => _kind;
        set
        {
            var normalized = JobSubjectKinds.Normalize(value);
            // Comparing after normalization means an input that normalizes to the current kind
            // raises no events.
            if (string.Equals(_kind, normalized, StringComparison.Ordinal)) return;
            _kind = normalized;
            Raise(nameof(Kind));
            Raise(nameof(KindLabel));
            Raise(nameof(DisplayLabel));
            Raise(nameof(Summary));
        }
    }

    private string _label = "";
    public string Label
    {
        get => _label;
        set
        {
            // Null becomes empty; "  Max " is stored as "Max", and an all-whitespace label becomes
            // "", so DisplayLabel falls back to KindLabel.
            var trimmed = (value ?? "").Trim();
            if (string.Equals(_label, trimmed, StringComparison.Ordinal)) return;
            _label = trimmed;
            Raise(nameof(Label));
            Raise(nameof(DisplayLabel));
            Raise(nameof(Summary));
        }
    }

    private List<string> _imagePaths = new();
    /// <summary>允许零图。</summary>
    public IReadOnlyList<string> ImagePaths => _imagePaths;

    /// <summary>UI 用：第一张图的路径，没有图时为 null。</summary>
    public string? PreviewPath => _imagePaths.FirstOrDefault();

    /// <summary>是否有可用于提交的参考图。</summary>
    public bool HasImages => _imagePaths.Count > 0;
    public string KindLabel => JobSubjectKinds.DisplayName(Kind);
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? KindLabel : Label;
    public string Summary
    {
        get
        {
            if (!HasImages)
            {
                return $"{KindLabel} · 还没有参考图";
            }
            // With two images "C:\a\cat.png" and "D:\b\dog.jpg" this yields "{KindLabel} · 2 张 ·
            // cat.png、dog.jpg".
            return $"{KindLabel} · {_imagePaths.Count} 张 · " +
                   string.Join("、", _imagePaths.Select(Path.GetFileName));
        }
    }
    public string ActionLabel => HasImages ? "编辑" : "选择图片";

    /// <summary>长相文字描述（可编辑）。</summary>
    public string? Description { get; set; }

    /// <summary>
    /// 这个主体实际出现在哪些分段。
    /// </summary>
    public List<int> SegmentIndexes { get; set; } = new();

    /// <summary>整批替换图片列表，只保留存在的文件并去重。</summary>
    public void SetImages(IReadOnlyList<string> paths)
    {
        // Missing files are dropped silently, and case-insensitive duplicates keep their first
        // occurrence. The list is replaced rather than edited, so an ImagePaths reference taken
        // earlier keeps the old contents.
        _imagePaths = (paths ?? Array.Empty<string>())
            .Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // These events fire even when the filtered list equals the previous one.
        Raise(nameof(ImagePaths));
        Raise(nameof(PreviewPath));
        Raise(nameof(HasImages));
        Raise(nameof(Summary));
        Raise(nameof(ActionLabel));
    }

    public JobSubject ToModel()
    {
        return new JobSubject
        {
            Id = Id,
            Kind = JobSubjectKinds.Normalize(Kind),
            Label = Label,
            ImagePaths = _imagePaths.ToList(),
            Description = Description,
            SegmentIndexes = SegmentIndexes.ToList(),
        };
    }

    public static LongVideoSubjectItem FromModel(JobSubject model)
    {
        var item = new LongVideoSubjectItem
        {
            Id = string.IsNullOrWhiteSpace(model.Id) ? Guid.NewGuid().ToString("N") : model.Id,
            Kind = JobSubjectKinds.Normalize(model.Kind),
            Label = model.Label,
            Description = model.Description,
            SegmentIndexes = model.SegmentIndexes.ToList(),
        };
        // Loading through SetImages drops saved paths whose files no longer exist.
        item.SetImages(model.ImagePaths);
        return item;
    }

    private void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    public event PropertyChangedEventHandler? PropertyChanged;
}
