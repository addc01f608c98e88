using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The voice library dialog (ShowMyVoicesAsync).
public sealed partial class ComposerPage
{
    private static TextBlock Note(string text) => HintBlock(text);

    /// <summary>
    /// After a voice is renamed or deleted, the own voice the composer keeps for its workflows is
    /// checked against the saved voices again: a deleted one is dropped, a renamed one takes its
    /// new name.
    /// </summary>
    private async Task RefreshFromReopenCacheAsync()
    {
        if (ViewModel.SelectedOwnVoiceId is not { } id) return;
        var client = new CloudVideoWorkflowClient(Services.HttpClient, () => Services.Settings, Services.Logger.Write);
        var voice = (await client.ListVoicesAsync(CancellationToken.None)).FirstOrDefault(item => item.Id == id);
        ViewModel.SelectOwnVoice(voice?.Id, voice?.Name);
    }
}
