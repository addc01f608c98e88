/*
 * Wraps either a personal-library style or a public catalog style for a style picker. From
 * whichever one is set, it derives a display name, summary text and sort timestamp. It also
 * carries many settable reference, background, body and capture fields that other code fills in.
 * Only the thumbnail path and the selected, busy and background-prompt flags raise change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

// Public catalog styles and personal library styles share one tile shape (thumbnail, title, summary).
public sealed partial class StudioStyleTile : ObservableObject
{
    /// <summary>
    /// The summary falls back from the style's own Summary to a "summary" string inside the
    /// Analysis JSON object, then to a photo count. For example, a style with no summary and 3
    /// photos shows "3 张参考".
    /// </summary>
    public StudioStyleTile(StyleLibraryStyle style)
    {
        Style = style;
        var summary = style.Summary;
        if (string.IsNullOrWhiteSpace(summary) && style.Analysis.ValueKind == JsonValueKind.Object &&
            style.Analysis.TryGetProperty("summary", out var s)) summary = s.GetString();
        Summary = string.IsNullOrWhiteSpace(summary) ? $"{style.Photos.Count} 张参考" : summary.Trim();
    }

    /// <summary>
    /// A public tile shows an empty summary unless showPublicSummary is set. When it is set, the
    /// tile shows the trimmed catalog summary, or the display subtitle if that summary is blank.
    /// </summary>
    public StudioStyleTile(PublicStyle style, bool showPublicSummary = false)
    {
        Public = style;
        Summary = showPublicSummary
            ? (string.IsNullOrWhiteSpace(style.Summary) ? style.DisplaySubtitle : style.Summary.Trim())
            : string.Empty;
    }

    public StyleLibraryStyle? Style { get; }
    public PublicStyle? Public { get; }
    /// <summary>
    /// Public tiles use the catalog display title. Library styles with a blank name show a fixed
    /// placeholder.
    /// </summary>
    public string Name => Public?.DisplayTitle ?? (string.IsNullOrWhiteSpace(Style?.Name) ? "未命名风格" : Style.Name);
    /// <summary>
    /// Public tiles sort by SourceCreatedAt when it is positive and otherwise by PublishedAt.
    /// Library tiles sort by CreatedAt, because the lifted comparison on a null Public is false.
    /// </summary>
    public long SortTimestamp => Public?.SourceCreatedAt > 0 ? Public!.SourceCreatedAt : (Style?.CreatedAt ?? Public?.PublishedAt ?? 0);
    public string Summary { get; }
    [ObservableProperty] private string _thumbnailPath = null!;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isBusy;
    public bool ThumbnailLoading { get; set; }
    public string? ReferenceStyleId { get; set; }
    public PhotoStyleReference? Reference { get; set; }
    public string? MakeupPath { get; set; }
    public string? MakeupDescription { get; set; }
    public string? ReferencePath { get; set; }
    public string? OriginalReferencePath { get; set; }
    public bool HalfBodyHeroCrop { get; set; }
    public string? BackgroundPath { get; set; }
    public string? FullBodyReferencePath { get; set; }
    public string? BodyReferencePath { get; set; }
    public ShootBodyMetrics? BodyMetrics { get; set; }
    public string? CaptureEvidencePath { get; set; }
    public CaptureLook? SuggestedCapture { get; set; }
    public bool SuggestedHeadless { get; set; }
    public string? PreviewPath { get; set; }
    public IReadOnlyList<string> BackgroundPaths { get; set; } = Array.Empty<string>();
    [ObservableProperty] private bool _needsBackgroundPrompt;
    public IReadOnlyList<string> ActionEvidencePaths { get; set; } = Array.Empty<string>();
    public string BackgroundLabel { get; set; } = "";
    public bool BackgroundPromptShown { get; set; }
    /// <summary>
    /// A reference counts only when both the Reference object and a non-blank ReferencePath are
    /// present; either one alone is treated as no reference.
    /// </summary>
    public bool HasReference => Reference is not null && !string.IsNullOrWhiteSpace(ReferencePath);
}
