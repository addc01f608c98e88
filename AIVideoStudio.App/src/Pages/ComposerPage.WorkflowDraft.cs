using System.Net.Http;
using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The original-video workflow dialog (VideoWorkflowSession): the draft, quote and history members its .OriginalWorkflowState/.OriginalWorkflowActions.cs parts
// call, most of them the names the .OriginalWorkflowLoad/.OriginalWorkflowInputs/.OriginalWorkflowVoices/.OriginalWorkflowMaterials.cs parts give the same work.
public sealed partial class ComposerPage
{
    // The dialog's modes in the order of its mode box; labels for the saved-workflow list.
    private static readonly string[] WorkflowModes = ["background", "remake", "talking_remake", "extend"];
    private static readonly string[] WorkflowModeLabels = ["换背景", "参考重拍", "口播重拍", "视频续写"];

    // The caption under a material thumbnail.
    private static TextBlock ThumbnailCaption(string text) => new()
    {
        Text = text,
        FontSize = 11,
        HorizontalAlignment = HorizontalAlignment.Center,
        TextTrimming = TextTrimming.CharacterEllipsis,
    };

    private sealed partial class VideoWorkflowSession
    {
        private string WorkflowMode() => SelectedMode();

        private int SecondsChoice() => OutputSeconds();

        private bool IsActiveWorkflowPage() => IsCurrentSubmission();

        private Task RunLockedWorkflowAsync(Func<Task> operation) => RunAsync(operation);

        private Task<WorkflowMaterial> CreateMaterialAsync(string path, string role) => UploadMaterialAsync(path, role);

        private static object ToWorkflowMaterial(WorkflowMaterial material) => WorkflowMaterialIdentity(material);

        private static TextBlock NoticeText(string text) => PlainText(text);

        private static Task<PickedFiles> PickImageFilesAsync(bool multiple) =>
            FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, single: !multiple);

        // Saving the draft is the preparation the analysis sends: materials, mode and theme.
        private Task CreateOrPatchAsync() => PrepareAnalysisAsync();

        private Task<JsonElement> Mutate(string stage, object body) => SendAsync(stage, body);

        private int CurrentNumber(string key) => QuoteValue(key);

        private int ConfirmationVersion() =>
            WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(current, "confirmationVersion"), out var version) ? version : 0;

        // A server reply is shown as the workflow's new state; the chosen audio mode stays.
        private void ApplyStatus(JsonElement value) => LoadWorkflow(value, true);

        private Task LoadVoicesAsync() => LoadWorkflowAsync();

        // Supplements or settings changed: the draft starts again and the thumbnails follow.
        private void UpdateChoices()
        {
            ResetDraft();
            RefreshMaterials();
        }

        private void OnMaterialsChanged() => UpdateChoices();

        private void UpdateGenerateState()
        {
            RefreshQuote();
            RefreshCommands();
        }

        private void ClearSavedWorkflows()
        {
            rendering = true;
            saved.Items.Clear();
            rendering = false;
        }

        private async Task OpenSavedWorkflowAsync(string id) =>
            LoadWorkflow(await client.SendAsync(HttpMethod.Get, Uri.EscapeDataString(id), null, lifetime.Token));
    }
}
