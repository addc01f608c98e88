/*
 * Holds the state of one product folder on the detail production page: its paths, scanned input,
 * confirmed facts, preparation and output results, and references to the controls of its card.
 * Each ProductState calls back into the owning page to repaint its card and to re-evaluate the
 * page's actions. RefreshCard rebuilds the missing-requirement list and the status line from
 * Input, Facts and TemplateId, so it needs to run again after any of those change.
 * ProductCardFactory gives a virtualizing repeater each state's prebuilt Card rather than building
 * one, so Card is expected to be set before the state is shown.
 */
using System.IO;
using System.Text.Json.Nodes;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using WPE = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Win32;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using System.Security.Cryptography;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Foundation;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private sealed partial class ProductState(DetailProductionPage owner, string folder, string work)
    {
        public string Folder { get; } = folder;
        public string Work { get; } = work;
        /// <summary>
        /// Copied from the owner once at construction, so a later change to the page's scope does
        /// not reach existing states.
        /// </summary>
        public string AccountScope { get; } = owner._accountScope;
        /// <summary>
        /// Last segment of the folder path, e.g. a folder ending in "shoe-01" gives "shoe-01".
        /// </summary>
        public string TaskName => new DirectoryInfo(Folder).Name;
        public string FactsPath => Path.Combine(Work, "product-facts.json");
        /// <summary>
        /// A second facts file name in the same Work directory as FactsPath.
        /// </summary>
        public string LegacyFactsPath => Path.Combine(Work, "confirmed-facts.json");
        public string SupplementalDirectory => Path.Combine(Work, "supplemental-materials");
        public string TemplateId { get; set; } = "yep-original-v1";
        public DetailProductionFolderInput? Input { get; set; }
        public DetailProductionFolderInput? OriginalInput { get; set; }
        public DetailProductionFolderInput? SupplementalInput { get; set; }
        public DetailProductionFacts? Facts { get; set; }
        public string? FactsInputFingerprint { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null, so Count checks need no null guard.
        /// </summary>
        public IReadOnlyList<DetailProductionAutomaticMissingRequirement> MissingRequirements { get; set; } = Array.Empty<DetailProductionAutomaticMissingRequirement>();
        public DetailProductionAutomaticPreparation? Preparation { get; set; }
        public string? QuoteError { get; set; }
        public string? ScanError { get; set; }
        public LocalDetailOutputResult? LastOutput { get; set; }
        public bool LastRunFailed { get; set; }
        public string? OutputDirectory { get; set; }
        public string? ArchivePath { get; set; }
        public string? FactsExportPath { get; set; }
        /// <summary>
        /// This and the other control references stay null until the page builds the card, which is
        /// why the methods below null-check Status and OutputPath before writing.
        /// </summary>
        public Border? Card { get; set; }
        public CheckBox? Selected { get; set; }
        public TextBlock? Title { get; set; }
        public TextBlock? Status { get; set; }
        public Border? MissingPanel { get; set; }
        public StackPanel? MissingList { get; set; }
        public TextBlock? MissingSummary { get; set; }
        public Border? CoverHost { get; set; }
        public Border? CoverBadgeHost { get; set; }
        public Border? CoverCountHost { get; set; }
        public ColumnDefinition? CoverColumn { get; set; }
        public StackPanel? ContentStack { get; set; }
        public StackPanel? Actions { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? CompactMoreButton { get; set; }
        public ProgressBar? RowProgress { get; set; }
        public TextBlock? RowStage { get; set; }
        public TextBlock? Output { get; set; }
        public TextBlock? OutputPath { get; set; }
        public Image? CoverImage { get; set; }
        public StackPanel? CoverEmpty { get; set; }
        public TextBlock? CoverBadge { get; set; }
        public TextBlock? CoverCount { get; set; }
        public Border? PhasePill { get; set; }
        public TextBlock? PhaseText { get; set; }
        public TextBlock? MetaText { get; set; }
        public Border? ScanPill { get; set; }
        public TextBlock? ScanText { get; set; }
        public Border? OutputPanel { get; set; }
        public StackPanel? ResultStrip { get; set; }
        public TextBlock? ResultSummary { get; set; }
        /// <summary>
        /// Set by SetPhase to the latest phase text.
        /// </summary>
        public string? PhaseOverride { get; set; }
        public string? CoverPath { get; set; }
        public string ResultSignature { get; set; } = string.Empty;
        public ComboBox? TemplatePicker { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? GenerateButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? DetailOnlyButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? ManualButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? IdentifyButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? EditFactsButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? SupplementButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? MainButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? MainOrderButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? AutoListingButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? PreviewButton { get; set; }
        public IReadOnlyList<MainImageFile> MainImages { get; set; } = Array.Empty<MainImageFile>();
        public string? MainDirectory { get; set; }
        public string? MainArchive { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? OpenFolderButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? OpenZipButton { get; set; }
        public Microsoft.UI.Xaml.Controls.Button? RescanButton { get; set; }

        /// <summary>
        /// Records the phase here, then lets the page apply the text and color to this card.
        /// </summary>
        public void SetPhase(string phase, Color color)
        {
            PhaseOverride = phase;
            owner.ApplyCardPhase(this, phase, color);
        }

        public void RefreshVisuals() => owner.RefreshCardVisuals(this);

        /// <summary>
        /// Drops the preparation and the quote error, then asks the page to re-evaluate its
        /// actions. The message appears only when the card exists and input has been read.
        /// </summary>
        public void ClearPreparation(string message)
        {
            Preparation = null;
            QuoteError = null;
            if (Status != null && Input != null) Status.Text = message;
            owner.UpdateActions();
        }

        public void RefreshCard()
        {
            // Nothing has been scanned yet: only the optional scan error is shown. Because of the
            // early return, UpdateActions is not called on this path.
            if (Input == null)
            {
                // E.g. a ScanError of "timeout" gives "尚未读取资料。 timeout".
                if (Status != null) Status.Text = "尚未读取资料。" + (ScanError == null ? string.Empty : " " + ScanError);
                owner.RefreshCardVisuals(this);
                return;
            }

            var inputText = $"{Input.Files.Count} 个文件 · {Input.Images.Count} 张图片/PDF页 · {Input.Documents.Count} 份文档";
            // At most the first three problems are listed, joined with "；".
            var scanText = Input.IsComplete ? "扫描完整" : "扫描不完整：" + string.Join("；", Input.Problems.Take(3));

            // Missing requirements are computed only for a detail template with facts and a
            // complete scan. Otherwise the list is reset to empty so an outdated list does not
            // stay on the card.
            if (owner.IsDetailTemplateId(TemplateId) && Facts != null && Input.IsComplete)
            {
                try { MissingRequirements = DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(owner.TemplateFor(TemplateId), Input, Facts); }
                catch (Exception error) when (error is InvalidOperationException or InvalidDataException)
                {
                    MissingRequirements = new[] { new DetailProductionAutomaticMissingRequirement("validation", "资料校验失败", error.Message + "；请点「手动补齐」核对图片角色和字段，或补充资料后重新识别。") };
                }
            }
            else MissingRequirements = Array.Empty<DetailProductionAutomaticMissingRequirement>();

            if (Status != null)
            {
                // Counts non-empty lines, treating CR and LF both as separators. For example,
                // "a\r\nb\n\nc" gives 3.
                var selling = (Facts?.Field("selling_points") ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                // Falls back to category_candidate when category is null or empty.
                var category = Facts?.Field("category") is { Length: > 0 } c ? c : (Facts?.Field("category_candidate") ?? string.Empty);
                // Pending requirements replace the whole summary. Otherwise the summary joins the
                // input counts, the scan state, and the selling-point count and category when they
                // are available.
                Status.Text = MissingRequirements.Count > 0
                    ? $"待补充（{MissingRequirements.Count} 项），请按下方清单处理"
                    : inputText + " · " + scanText + (Facts == null ? string.Empty : $" · 卖点 {selling} 条") + (string.IsNullOrWhiteSpace(category) ? string.Empty : " · 品类 " + category);
            }
            if (OutputPath != null && !string.IsNullOrWhiteSpace(OutputDirectory)) OutputPath.Text = "成品目录：" + OutputDirectory;
            // Visuals are refreshed before actions, and both run whether or not Status exists.
            owner.RefreshCardVisuals(this);
            owner.UpdateActions();
        }
    }

    private sealed class ProductCardFactory : IElementFactory
    {
        /// <summary>
        /// Returns the state's own prebuilt Card, so realizing an item never creates a new card.
        /// Data that is not a ProductState gets an empty Border.
        /// </summary>
        public UIElement GetElement(ElementFactoryGetArgs args)
            => args.Data is ProductState state ? state.Card! : new Border();

        public void RecycleElement(ElementFactoryRecycleArgs args)
        {
            // Virtualization only borrows a realized card, never clears state.
        }
    }
}
