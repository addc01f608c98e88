using System.Net.Http;
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The original-video workflow dialog (VideoWorkflowSession): the names its .OriginalWorkflowLoad/.OriginalWorkflowInputs/.OriginalWorkflowVoices/.OriginalWorkflowMaterials.cs parts call for members that the
// other parts hold under another name, and the few that nothing holds yet.
public sealed partial class ComposerPage
{
    private sealed partial class VideoWorkflowSession
    {
        private ComposerPage studio => page;
        private ComposerViewModel ViewModel => page.ViewModel;

        private string CurrentMode() => SelectedMode();
        private double VideoDurationSeconds(string path) => GetDurationSeconds(path);
        private string QuotedPrice(string key) => FormatPrice(key);
        private string PriceText(string key) => FormatPrice(key);
        private void ApplyWorkflowReply(JsonElement value, bool preserveAudioMode) => LoadWorkflow(value, preserveAudioMode);
        private void ApplyWorkflowState(JsonElement value, bool preserveAudioMode) => LoadWorkflow(value, preserveAudioMode);
        private Task<JsonElement> WorkflowRequestAsync(string stage, object body, HttpMethod? method = null) => SendAsync(stage, body, method);
        private int WorkflowRevision() => Revision();
        private JsonElement WorkflowQuote() => CurrentQuote();
        private int? SelectedAudioPriceCent() => AudioCent();
        private void RefreshWorkflowSupplements() => RefreshMaterials();
        private static object MaterialReference(WorkflowMaterial material) => WorkflowMaterialIdentity(material);
        private string DisplayText(string text) => ReplaceWireAliases(text);
        private static TextBlock WrappedText(string text) => PlainText(text);
        private static string LocalResultPath(string id, string stage) => WorkflowOutputPath(id, stage);
        private static string CachedDownloadPath(string id, string stage) => WorkflowOutputPath(id, stage);
        private Task RunWorkflowActionAsync(Func<Task> operation) => RunAsync(operation);
        private static Task<PickedFiles> PickMediaFilesAsync(bool video) => PickReferenceAssetAsync(video);
        private Task<WorkflowMaterial> ProcessWorkflowMaterialAsync(string path, string role) => UploadMaterialAsync(path, role);
        private Task<bool> PromptReferenceVideoTrimAsync(ReferenceVideoTrimPrompt prompt) => ConfirmReferenceTrimAsync(prompt);
        private Task OpenResultAsync(string id, string stage, Uri uri) => RunAsync(() => OpenDownloadedAsync(id, stage, uri));
        private void RefreshCommands() => UpdatePrimaryCommandAvailability();
        private Task PreparePrefixVideoAsync(WorkflowMaterial prefix) => PrepareVideoAsync(prefix);

        // The compact talking remake speaks in the generated video itself, so its audio is native.
        private bool UsesNativeAudio() => IsCompactRemake();

        // A reply is still wanted only while the dialog is open for the account it was opened with.
        private bool IsCurrentSubmission() => !returned.Task.IsCompleted && IsSameAccount();

        private double? CurrentPriceCent(string key) =>
            WorkflowJsonNumbers.TryGetDoubleSafe(WorkflowField(CurrentQuote(), key), out var cent) ? cent : null;

        private async Task SelectChoiceAsync(VideoWorkflowChoice choice)
        {
            // Re-checking the cards while they are rendered is not a choice of the user.
            if (rendering) return;
            await RunAsync(async () => LoadWorkflow(await SendAsync("recommendation", new { revision = Revision(), recommendationId = choice.Id }), true));
        }

        // A new reference clip starts the draft again from the supplements and prices it anew.
        private async Task LoadWorkflowRecommendationsAsync()
        {
            ResetDraft();
            await RefreshQuoteAsync();
        }

        private void RefreshQuote() => generate.Content = "使用此方案 · " + FormatPrice("videoCent");

        private void UpdatePrimaryCommandAvailability()
        {
            // Nothing starts while an operation runs or voices load; generating also needs a
            // confirmed, unchanged workflow that the server lets generate.
            var idle = !working && !voicesLoading;
            foreach (var button in buttons) button.IsEnabled = idle;
            generate.IsEnabled = idle && !needsRecovery && !draftDirty && VideoWorkflowPresentation.CanGenerate(current);
        }
    }
}
