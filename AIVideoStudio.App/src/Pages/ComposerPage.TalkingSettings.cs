using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking settings dialog (WorkflowDialogScope): the names its .TalkingSettingsLoad.cs part gives the work the
// .TalkingSettingsScope/.39 parts hold, and the shooting-stage and base-address helpers beside it.
public sealed partial class ComposerPage
{
    private static string CurrentBaseUrl() => ResolveCloudBaseUrl();

    // Generator stage lines end in key=value diagnostics; the user sees the words before them.
    private static string UserFacingShootStage(string message)
    {
        var line = message.Split('\n')[0].Trim();
        var equals = line.IndexOf('=');
        if (equals >= 0)
        {
            var space = line.LastIndexOf(' ', equals);
            line = space > 0 ? line[..space].Trim() : "";
        }
        return line.Length > 0 ? line : "正在准备拍摄…";
    }

    private sealed partial class WorkflowDialogScope
    {
        private ComposerPage host => page;

        private Task RunGuardedAsync(Func<Task> operation) => RunOperationAsync(operation);

        private Task LoadSessionAsync() => LoadTalkingEditorAsync();

        private void SetPass(JsonElement value) => RenderWorkflow(value);

        private void UpdateButtons() => RefreshValues();

        private void RenderRecommendations() => RenderChoices();

        private VideoWorkflowRecommendationEdit PlanFor(VideoWorkflowChoice choice) => EditFor(choice);

        private string SelectedVoice() => SelectedVoiceId();

        private int TurnNumber() => Revision();

        private Task<JsonElement> PostWorkflowAsync(string stage, object body, HttpMethod? method) => SendAsync(stage, body, method);

        // The voice the user saved as theirs on the main window is offered first.
        private bool IsPreferredVoice(ComboBoxItem item) =>
            item.Tag is JsonElement voice && WorkflowText(voice, "voiceId") == page.ViewModel.SelectedOwnVoiceId;

        // With the quote and voices loaded, the controls show what can be done next.
        private Task RefreshAccessoryOptionAsync()
        {
            RefreshValues();
            return Task.CompletedTask;
        }

        private object ProbeSnapshot() => new
        {
            available,
            recommendationEditing,
            voiceCount = voices.Items.Count,
            confirmed = confirm.IsChecked == true,
            status = status.Text,
        };

        private void Close() => dialog.Hide();
    }
}
