using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    /// <summary>
    /// A batch that extracts background plates from a style's photos and saves them to the style:
    /// one item per photo, the prompt they are made with, and where the batch stands.
    /// </summary>
    internal sealed class BackgroundJobState(string styleId, IReadOnlyList<BackgroundJobItem>? items = null, string prompt = "")
    {
        public string StyleId { get; } = styleId;
        public IReadOnlyList<BackgroundJobItem> Items { get; } = items ?? [];
        public string Prompt { get; } = prompt;
        public CancellationTokenSource Cancellation { get; } = new();
        public bool Running { get; set; }
        public string Status { get; set; } = "";
        /// <summary>Why the whole batch stopped; a single photo's failure stays on its item.</summary>
        public string? Error { get; set; }
        /// <summary>The style as the last save returned it.</summary>
        public StyleLibraryStyle? Updated { get; set; }
        public int SuccessCount => Items.Count(item => item.Updated is not null);
        public int FailureCount => Items.Count(item => item.Updated is null && !string.IsNullOrEmpty(item.Error));
    }

    /// <summary>One photo of a background batch: the background it becomes, its source photo and the files made for it.</summary>
    internal sealed class BackgroundJobItem(string backgroundId, string photoId, string sourceSha256, string sourcePath, string output, int photoIndex)
    {
        public string BackgroundId { get; } = backgroundId;
        public string PhotoId { get; } = photoId;
        public string SourceSha256 { get; } = sourceSha256;
        public string SourcePath { get; } = sourcePath;
        /// <summary>Where the generated background is written.</summary>
        public string Output { get; } = output;
        /// <summary>The photo's 1-based place in the style, 0 when it is no longer listed.</summary>
        public int PhotoIndex { get; } = photoIndex;
        public string? GeneratedPath { get; set; }
        public bool Running { get; set; }
        public string Status { get; set; } = "";
        public string? Error { get; set; }
        public StyleLibraryStyle? Updated { get; set; }
    }
}
