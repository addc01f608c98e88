using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Runtime.InteropServices;
using Windows.ApplicationModel.DataTransfer;
using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    private sealed partial class TalkingReplicaDialog {
#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
    private async Task loadSelectorAsync()
    {
        var data = await client.SendAsync(HttpMethod.Get, "", null, lifetime.Token);
        // The rendering flag stays set while the picker is refilled so that
        // history_SelectionChanged ignores the selection events raised by Clear and Add. If a call
        // in between throws, it stays set.
        rendering = true; history.Items.Clear();
        var items = WorkflowField(data, "items");
        if (items.ValueKind == JsonValueKind.Array)
            foreach (var item in items.EnumerateArray().Where(VideoWorkflowSpeech.Required).Where(x => WorkflowText(WorkflowField(x, "video"), "state") == "not_started"))
                history.Items.Add(new ComboBoxItem { Content = WorkflowText(WorkflowField(item, "constraints"), "title") + " · " + WorkflowText(item, "workflowId")[..8], Tag = WorkflowText(item, "workflowId") });
        rendering = false;
    }
    private async void RecoverSelectedOrSearch(object _, RoutedEventArgs __)
    {
        await rebuildOrKeepEditAsync(async () =>
        {
            // A non-empty selection is recovered by POST. An empty one only reloads the picker and
            // asks the user to choose, so no new analysis or dubbing starts.
            if (selectedId().Length > 0)
                Render(await client.SendAsync(HttpMethod.Post, Uri.EscapeDataString(selectedId()) + "/recover", new { }, lifetime.Token));
            else
            {
                await loadSelectorAsync();
                uncertain = false;
                status.Text = "请选择已有配置继续，不会新建分析或配音。";
            }
        });
    }
    private async void setupRecommendations_Opened(ContentDialog _, ContentDialogOpenedEventArgs __)
    {
        await searchSelectableWorkflowsAsync();
    }
    private async void history_SelectionChanged(object _, SelectionChangedEventArgs __)
    {
        // Items whose Tag is not a string are skipped, and so are changes made during a reload.
        if (!rendering && history.SelectedItem is ComboBoxItem { Tag: string id })
            await rebuildOrKeepEditAsync(async () => Render(await client.SendAsync(HttpMethod.Get, Uri.EscapeDataString(id), null, lifetime.Token)));
    }
    internal object state() => new { EditorEnabled = editor.IsEnabled, EditorText = editor.Text, MeasureEnabled = measure.IsEnabled, ApplyEnabled = apply.IsEnabled, Confirmed = confirm.IsChecked, Timing = timing.Text, Quote = quoteText.Text, Width = content.ActualWidth, Height = content.ActualHeight };
    internal void NarrationCorrectionTest() => editor.Text += "价格改为99元。";
    private bool isSelectedOwnVoice(ComboBoxItem x) => WorkflowText((JsonElement)x.Tag, "voiceId") == page.ViewModel.SelectedOwnVoiceId;
    private async void tts_Click(object _, RoutedEventArgs __) { await searchSelectableWorkflowsAsync(); }
#endif
    }
}
