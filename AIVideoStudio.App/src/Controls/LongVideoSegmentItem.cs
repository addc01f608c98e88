/*
 * Represents one long-video segment as a bindable item. It is built from a LongVideoIntentSegment
 * plus supplied images and optional sub-looks. After that, its setters raise change events for the
 * property itself and for each derived label that reads it. Status and IsSubmitted drive the
 * select, retry and regenerate flags. PlanPrompt, IsPlanEdited and AnalyzedPrompt drive the edit
 * hint, and InvalidateAnalysis clears the analysis results. Derived properties are computed on
 * every read, so a new derived property is only refreshed in the UI if each setter it depends on
 * names it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static System.Math;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// Immutable time slice of a segment with its own look name and image lists; init-only setters mean
/// a change requires a new instance passed through SetSubLooks.
/// </summary>
public sealed class LongVideoSubLook
{
	public string Look { get; init; } = "";
	public double Start { get; init; }
	public double End { get; init; }
	public IReadOnlyList<int> ImageNumbers { get; init; } = [];
	public IReadOnlyList<string> ImagePaths { get; init; } = [];
	public bool IsProductOnly { get; init; }
}

public sealed class LongVideoSegmentItem : INotifyPropertyChanged
	{
	public event PropertyChangedEventHandler? PropertyChanged;
	private string _status = "待生成";
	private bool _isSelected = true;
	private bool _isSubmitted;
	private bool _planEdited;
	/// <summary>
	/// After the constructor this holds at least one entry, but SetSubLooks can replace it with an
	/// empty list.
	/// </summary>
	private List<LongVideoSubLook> _subLooks;

	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			// Equality guard so bindings are not notified when the value does not change.
			if (_isSelected == value) return;
			_isSelected = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
		}
	}

	public bool IsSubmitted
	{
		get => _isSubmitted;
		set
		{
			if (_isSubmitted == value) return;
			_isSubmitted = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSubmitted)));
			// CanSelect, CanRetry and CanRegenerate all read IsSubmitted, so each is re-announced
			// here.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelect)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRetry)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegenerate)));
		}
	}

	/// <summary>已提交过的分段不能再勾选（二次勾选无效）。</summary>
	public bool CanSelect => !IsSubmitted;
	/// <summary>该分段重试（仅失败/已取消）。</summary>
	public bool CanRetry => !IsSubmitted && (Status == "失败" || Status == "已取消");
	/// <summary>该分段已生成视频后可重新生成（走订单编辑/补扣）。</summary>
	public bool CanRegenerate => IsSubmitted && Status == "完成";

	public string Status
	{
		get => _status;
		set
		{
			// Status feeds CanRetry and CanRegenerate but not CanSelect, which reads only
			// IsSubmitted.
			if (string.Equals(_status, value, StringComparison.Ordinal)) return;
			_status = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRetry)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegenerate)));
		}
	}

	public LongVideoSegmentItem(
		LongVideoIntentSegment segment,
		IReadOnlyList<int>? suppliedImageNumbers = null,
		IReadOnlyList<string>? suppliedImagePaths = null,
		bool productOnly = false,
		string? identityImagePath = null,
		IReadOnlyList<LongVideoSubLook>? subLooks = null,
		string planInventoryJson = "")
	{
		_index = segment.Index;
		// Blank look or type falls back to "look"; for Type, that value hits the default arm of
		// TypeLabel.
		_look = string.IsNullOrWhiteSpace(segment.Look) ? "look" : segment.Look;
		_type = string.IsNullOrWhiteSpace(segment.Type) ? "look" : segment.Type;
		_start = segment.Start;
		_end = segment.End;
		_generateSeconds = segment.GenerateSeconds;
		// Distinct keeps first-occurrence order, so [3, 1, 3] becomes [3, 1] and LookImageNumber
		// is 3; paths are deduplicated case-insensitively.
		_suppliedImageNumbers = (suppliedImageNumbers ?? Array.Empty<int>()).Distinct().ToList();
		_suppliedImagePaths = (suppliedImagePaths ?? Array.Empty<string>())
			.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		_isProductOnly = productOnly;
		_subLooks = subLooks?.ToList() ?? [];
		// With no sub-looks given, one is synthesized covering the whole range. It references the
		// lists built above; SetSuppliedImages later assigns new lists and does not touch
		// SubLooks.
		if (_subLooks.Count == 0)
		{
			_subLooks.Add(new LongVideoSubLook
			{
				Look = _look,
				Start = _start,
				End = _end,
				ImageNumbers = _suppliedImageNumbers,
				ImagePaths = _suppliedImagePaths,
				IsProductOnly = _isProductOnly
			});
		}
		// IdentityImagePath and Reason are get-only, so they are fixed at construction.
		IdentityImagePath = identityImagePath;
		Reason = segment.Reason;
		PlanPrompt = segment.GenerationPrompt;
		PlanInventoryJson = planInventoryJson;
	}

	public string PlanInventoryJson { get; set; } = "";

	private string _planPrompt = "";
	private string _analyzedPrompt = "";
	/// <summary>分析时用于生成 <see cref="AnalyzedPrompt"/> 的 segments.json 签名。</summary>
	public string AnalyzedSignature { get; set; } = "";

	/// <summary>剧本里该镜头的 Kling prompt（可在勾选门外编辑）。</summary>
	public string PlanPrompt
	{
		get => _planPrompt;
		set
		{
			var next = value ?? "";
			if (string.Equals(_planPrompt, next, StringComparison.Ordinal)) return;
			_planPrompt = next;
			Notify(nameof(PlanPrompt), nameof(PlanEditedHint), nameof(HasPlanEditedHint));
		}
	}

	/// <summary>本地改过 prompt 但尚未分析/尚未提交时的提示条件。</summary>
	public bool IsPlanEdited
	{
		get => _planEdited;
		set
		{
			if (_planEdited == value) return;
			_planEdited = value;
			Notify(nameof(IsPlanEdited), nameof(PlanEditedHint), nameof(HasPlanEditedHint));
		}
	}

	public string AnalyzedPrompt
	{
		get => _analyzedPrompt;
		set
		{
			var next = value ?? "";
			if (string.Equals(_analyzedPrompt, next, StringComparison.Ordinal)) return;
			_analyzedPrompt = next;
			Notify(nameof(AnalyzedPrompt), nameof(PlanEditedHint), nameof(HasPlanEditedHint));
		}
	}

	/// <summary>
	/// The hint needs both a manual edit flag and an empty analyzed prompt; setting a non-empty
	/// AnalyzedPrompt hides it without resetting IsPlanEdited.
	/// </summary>
	public string PlanEditedHint =>
		IsPlanEdited && string.IsNullOrWhiteSpace(AnalyzedPrompt)
			? "分段已修改 · 提交时重新分析本段（平台承担，不额外扣费）"
			: "";

	public bool HasPlanEditedHint => PlanEditedHint.Length > 0;

	/// <summary>
	/// Clears the analysis result and its signature. With promoteManual false, IsPlanEdited keeps
	/// its current value, so the hint reappears only if it was already true.
	/// </summary>
	public void InvalidateAnalysis(bool promoteManual)
	{
		if (promoteManual) IsPlanEdited = true;
		AnalyzedPrompt = "";
		AnalyzedSignature = "";
	}
	private int _index;
	public int Index
	{
		get => _index;
		set
		{
			if (_index == value) return;
			_index = value;
			Notify(nameof(Index), nameof(IndexLabel), nameof(Title));
		}
	}

	private string _look;
	public string Look
	{
		get => _look;
		set
		{
			if (string.Equals(_look, value, StringComparison.Ordinal)) return;
			_look = value;
			Notify(nameof(Look), nameof(Title), nameof(LookStatusLabel));
		}
	}

	private string _type;
	public string Type
	{
		get => _type;
		set
		{
			if (string.Equals(_type, value, StringComparison.Ordinal)) return;
			_type = value;
			Notify(nameof(Type), nameof(TypeLabel));
		}
	}

	private double _start;
	public double Start
	{
		get => _start;
		set
		{
			// Changes under 0.0005 s are dropped entirely, not stored, so tiny drifts never raise
			// Detail.
			if (Abs(_start - value) < 0.0005) return;
			_start = value;
			Notify(nameof(Start), nameof(Detail));
		}
	}

	private double _end;
	public double End
	{
		get => _end;
		set
		{
			if (Abs(_end - value) < 0.0005) return;
			_end = value;
			Notify(nameof(End), nameof(Detail));
		}
	}

	private double _generateSeconds;
	public double GenerateSeconds
	{
		get => _generateSeconds;
		set
		{
			if (Abs(_generateSeconds - value) < 0.0005) return;
			_generateSeconds = value;
			Notify(nameof(GenerateSeconds), nameof(Detail));
		}
	}

	/// <summary>
	/// Clamps the range and derives a default generation length within 0.5–15 s. Start -2, end 20
	/// gives Start 0, End 20, GenerateSeconds 15; start 4, end 4.2 gives GenerateSeconds 0.5. End
	/// is clamped against the already-updated Start.
	/// </summary>
	public void SetRange(double start, double end, double? generateSeconds = null)
	{
		Start = Max(0, start);
		End = Max(Start, end);
		GenerateSeconds = generateSeconds ?? Min(15, Max(0.5, End - Start));
	}

	/// <summary>
	/// Raises one event per name in order; with no subscribers nothing happens.
	/// </summary>
	private void Notify(params string[] names)
	{
		foreach (var name in names)
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	private List<int> _suppliedImageNumbers;
	public IReadOnlyList<int> SuppliedImageNumbers => _suppliedImageNumbers;

	private List<string> _suppliedImagePaths;
	public IReadOnlyList<string> SuppliedImagePaths => _suppliedImagePaths;
	public IReadOnlyList<LongVideoSubLook> SubLooks => _subLooks;

	private bool _isProductOnly;
	public bool IsProductOnly
	{
		get => _isProductOnly;
		set
		{
			if (_isProductOnly == value) return;
			_isProductOnly = value;
			Notify(nameof(IsProductOnly), nameof(LookStatusLabel));
		}
	}

	private bool _isMerged;
	public bool IsMerged
	{
		get => _isMerged;
		set
		{
			if (_isMerged == value) return;
			_isMerged = value;
			Notify(nameof(IsMerged), nameof(LookStatusLabel));
		}
	}

	/// <summary>
	/// Writes _isProductOnly directly, skipping the setter's equality guard, so every listed
	/// dependent is announced even if nothing changed.
	/// </summary>
	public void SetSuppliedImages(IReadOnlyList<int> numbers, IReadOnlyList<string> paths, bool productOnly)
	{
		_suppliedImageNumbers = numbers.Distinct().ToList();
		_suppliedImagePaths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		_isProductOnly = productOnly;
		Notify(nameof(SuppliedImageNumbers), nameof(SuppliedImagePaths), nameof(IsProductOnly),
			nameof(LookImageNumber), nameof(SuppliedImageAliases), nameof(LookImagePath),
			nameof(HasSuppliedLook), nameof(HasLookImage), nameof(SameLookAndIdentity), nameof(LookStatusLabel));
	}

	/// <summary>
	/// Copies the input into a new list; unlike the constructor, an empty input is kept as empty.
	/// </summary>
	public void SetSubLooks(IReadOnlyList<LongVideoSubLook> subLooks)
	{
		_subLooks = subLooks.ToList();
		Notify(nameof(SubLooks));
	}

	/// <summary>当前分段首个供给 look 的 @ImageN；无供给为 0。</summary>
	public int LookImageNumber => SuppliedImageNumbers.Count > 0 ? SuppliedImageNumbers[0] : 0;
	public string SuppliedImageAliases =>
		string.Join(" ", SuppliedImageNumbers.Select(number => $"@Image{number}"));
	public string? LookImagePath => SuppliedImagePaths.FirstOrDefault();
	public string? IdentityImagePath { get; }

	public string Reason { get; }
	public string? JobId { get; set; }

	private string? _generatedOutputPath;
	/// <summary>本分段视频生产库路径（生成完成后由上层下载并填充）。</summary>
	public string? GeneratedOutputPath
	{
		get => _generatedOutputPath;
		set
		{
			// Comparison is case-insensitive, so a path differing only in letter case is not
			// stored.
			if (string.Equals(_generatedOutputPath, value, StringComparison.OrdinalIgnoreCase)) return;
			_generatedOutputPath = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GeneratedOutputPath)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasGeneratedVideo)));
		}
	}

	/// <summary>
	/// Checks the file system on every read. Events fire only from the path setter, so a file
	/// appearing or vanishing later is not announced.
	/// </summary>
	public bool HasGeneratedVideo => !string.IsNullOrWhiteSpace(GeneratedOutputPath) && File.Exists(GeneratedOutputPath);

	private double _editStartSeconds;
	/// <summary>最终成片里该镜头的播出起点（剪前，生成片内 0..Duration）。</summary>
	public double EditStartSeconds
	{
		get => _editStartSeconds;
		set
		{
			// The tolerance compares against the raw value before clamping; a negative input is
			// stored as 0.
			if (Abs(_editStartSeconds - value) < 0.001) return;
			_editStartSeconds = Max(0, value);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditStartSeconds)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditRangeLabel)));
		}
	}

	private double _editEndSeconds;
	public double EditEndSeconds
	{
		get => _editEndSeconds;
		set
		{
			if (Abs(_editEndSeconds - value) < 0.001) return;
			_editEndSeconds = Max(0, value);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditEndSeconds)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditRangeLabel)));
		}
	}

	/// <summary>
	/// Shown only when the range exceeds 0.05 s; 1.2 to 4.0 gives a 2.8s label, and an end before
	/// the start gives an empty string.
	/// </summary>
	public string EditRangeLabel => EditEndSeconds > EditStartSeconds + 0.05
		? $"剪辑 {EditEndSeconds - EditStartSeconds:0.#}s"
		: "";

	public bool HasSuppliedLook => SuppliedImagePaths.Count > 0;
	public bool HasLookImage => !string.IsNullOrWhiteSpace(LookImagePath);
	public bool SameLookAndIdentity => HasLookImage && SamePath(LookImagePath, IdentityImagePath);
	public string LookStatusLabel
	{
		get
		{
			// Without supplied paths, the label reports no supply even if image numbers exist.
			// Otherwise it lists the aliases and appends the merged marker when IsMerged is set.
			if (!HasSuppliedLook) return "参考原穿搭（无供给）";
			var label = IsProductOnly ? $"供给单品 {SuppliedImageAliases}" : $"供给 look {SuppliedImageAliases}";
			return IsMerged ? $"{label} · 已合并" : label;
		}
	}

	/// <summary>
	/// Pads to three digits, so index 7 shows as 007; Index changes re-announce this and Title.
	/// </summary>
	public string IndexLabel => Index.ToString("000");
	public string TypeLabel => Type switch
	{
		"intro_live" => "开场",
		"bridge" => "过渡",
		_ => "look"
	};
	public string Title => $"{IndexLabel} · {Look}";
	public string Detail => $"{Format(Start)}–{Format(End)} · 生成 {GenerateSeconds:0.#}s";

	/// <summary>
	/// Maps role codes to display labels; any unknown or empty role falls to the pending-analysis
	/// label.
	/// </summary>
	public static string RoleLabel(string role) => role switch
	{
		"identity" => "人物身份",
		"complete_look" => "完整 look",
		"product_front" => "商品正面",
		"product_back" => "商品背面",
		"product_detail" => "商品细节",
		"independent_product" => "独立商品",
		"unused" => "未使用",
		_ => "待分析"
	};

	/// <summary>
	/// Blank input never matches. Both sides are normalized to full paths and compared
	/// case-insensitively; if normalization throws, the raw strings are compared instead.
	/// </summary>
	private static bool SamePath(string? left, string? right)
	{
		if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right)) return false;
		try { return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase); }
		catch { return string.Equals(left, right, StringComparison.OrdinalIgnoreCase); }
	}
	/// <summary>
	/// Shows whole minutes and remaining seconds, dropping fractions: 125.7 gives 02:05. Negatives
	/// become 00:00, and 100 minutes or more prints three minute digits.
	/// </summary>
	private static string Format(double seconds)
	{
		var ts = TimeSpan.FromSeconds(Max(0, seconds));
		return $"{(int)ts.TotalMinutes:00}:{ts.Seconds:00}";
	}
}
