/*
 * Holds the composer page's nested data types: a style option that may carry a private library
 * style or a public style, the input controls for one product-video shot, a material reference
 * taken from an earlier job, and the progress record of one white-model generation job. Only the
 * job record builds its own start time, cancellation source and initial status.
 */
using AIVideoStudio.App;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page, Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private sealed record PhotoStyleChoice(
        string Id,
        string Name,
        int PhotoCount,
        bool IsPublic,
        StyleLibraryStyle? Private,
        PublicStyle? Public,
        bool HasBackground,
        string? SourceStyleName = null);

    /// <summary>
    /// Groups the seven controls that edit one shot; because each property is required and
    /// init-only, every control must be supplied when the editor is created.
    /// </summary>
    private sealed class ProductVideoShotEditor
    {
        public required Microsoft.UI.Xaml.Controls.NumberBox Seconds { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Visual { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Action { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Camera { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Focus { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Dialogue { get; init; }
        public required Microsoft.UI.Xaml.Controls.TextBox Speaker { get; init; }
    }

    private sealed record WorkflowMaterial(
        string Role,
        string SourceJobId,
        string Url,
        string? AssetId = null,
        string? LocalPath = null,
        string? Label = null)
    {
        /// <summary>
        /// Display text prefers Label, then the file name of LocalPath, and otherwise a fixed
        /// placeholder; for example, LocalPath "C:\out\clip.mp4" with no Label gives "clip.mp4".
        /// </summary>
        public override string ToString()
            => Label ?? (LocalPath is null ? "已归档视频" : System.IO.Path.GetFileName(LocalPath));
    }

    private sealed class WhiteModelJobState
    {
        /// <summary>
        /// A new state starts as running with a preparing status and its own cancellation source;
        /// Cancelling stays false and Entry and Error stay null until set later.
        /// </summary>
        public WhiteModelJobState(
            int slot,
            string name,
            string? sourcePath,
            string styleId)
        {
            Slot = slot;
            Name = name;
            SourcePath = sourcePath;
            StyleId = styleId;
            StartedAt = DateTimeOffset.Now;
            Cancellation = new System.Threading.CancellationTokenSource();
            Status = "正在准备白模生成…";
            Running = true;
        }

        public int Slot { get; }
        public string Name { get; }
        public string? SourcePath { get; }
        public string StyleId { get; }
        public DateTimeOffset StartedAt { get; }
        public System.Threading.CancellationTokenSource Cancellation { get; }
        public string Status { get; set; }
        public bool Running { get; set; }
        public bool Cancelling { get; set; }
        public PhotoWhiteModelEntry? Entry { get; set; }
        public string? Error { get; set; }
    }
}
