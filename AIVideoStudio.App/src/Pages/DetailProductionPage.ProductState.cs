/*
 * Adds alias properties to the nested product state. Some are plain stored values; others read
 * through to other members of the same object, or to the owner page's busy flag, so each pair of
 * names always agrees.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    /// <summary>The names the page's fragments use on a product beyond its card and scan state.</summary>
    private sealed partial class ProductState
    {
        public Dictionary<string, string> Images { get; set; } = [];
        public IReadOnlyList<string> Warnings { get; set; } = [];
        public string? Shop { get; set; }
        public TextBlock Amount => PhaseText!;
        public int PreviewIndex { get; set; }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Stays Detecting while neither Input nor ScanError is set; either one, even a scan error,
        /// counts as Ready.
        /// </summary>
        public AssetReadiness Readiness => Input == null && ScanError == null ? AssetReadiness.Detecting : AssetReadiness.Ready;
        public string? QueuedMainOnlyAction { get; set; }
        public string? QueuedFlowAction { get; set; }
        public bool IsGenerationArmed => owner._busy;
        public string? LastOutputFolder => OutputDirectory;
        public string? LastZipPath => ArchivePath;
    }
}
