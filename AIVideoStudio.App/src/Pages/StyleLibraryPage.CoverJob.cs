using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    enum CoverPhase { Running, Done, Failed }

    // One cover generation of a style, kept in _coverJobs by style id so that a dialog opened
    // later shows how it goes. A running job carries its inputs; a finished one only its outcome.
    private sealed partial class CoverJobState
    {
        public CoverJobState(StyleLibraryStyle style, LibraryModel? model, string identityPath, string styleReferencePath, string output)
        {
            Style = style;
            Model = model;
            IdentityPath = identityPath;
            StyleReferencePath = styleReferencePath;
            Output = output;
            Running = true;
        }

        public CoverJobState(bool succeeded, string message, CoverPhase phase, DateTimeOffset at, StyleLibraryStyle? updated = null)
        {
            Status = message;
            Error = succeeded ? null : message;
            StartedAt = at;
            Updated = updated;
            if (updated is not null) Style = updated;
        }

        public StyleLibraryStyle? Style { get; }
        public string StyleId => Style?.StyleId ?? "";
        public LibraryModel? Model { get; }
        public string IdentityPath { get; } = "";
        public string StyleReferencePath { get; } = "";
        public string Output { get; } = "";
        public DateTimeOffset StartedAt { get; } = DateTimeOffset.Now;
        public CancellationTokenSource Cancellation { get; } = new();
        public string Status { get; set; } = "";
        public string? Error { get; set; }
        public bool Running { get; set; }
    }

    // Whole seconds the cover job has been running.
    static int CoverJobElapsedSeconds(CoverJobState job) => (int)Math.Max(0, (DateTimeOffset.Now - job.StartedAt).TotalSeconds);

    // Whether a thumbnail has finished loading into the image.
    static bool IsImageLoaded(Microsoft.UI.Xaml.Controls.Image image) => image.Source is { } source && (source is not BitmapImage bitmap || bitmap.PixelWidth > 0);
}
