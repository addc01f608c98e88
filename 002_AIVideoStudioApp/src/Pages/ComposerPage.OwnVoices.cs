using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The "my voices" dialog's list reload (.28.xaml.cs, class xd) and its self-check capture.
public sealed partial class ComposerPage
{
    private sealed partial class xd
    {
        /// <summary>
        /// Reloads the account's saved voices and keeps <paramref name="id"/> selected, else the voice
        /// the page narrates with, else the first. A list that answers means the service can be used.
        /// </summary>
        internal async Task kah(string? id = null)
        {
            var root = await client.SendAsync(HttpMethod.Get, "my-voices", null, lifetime.Token);
            if (closed) return;
            list.Items.Clear();
            var voices = ComposerPage.WorkflowField(root, "voices");
            if (voices.ValueKind == JsonValueKind.Array)
                foreach (var voice in voices.EnumerateArray())
                {
                    var label = ComposerPage.WorkflowText(voice, "label");
                    list.Items.Add(new ComboBoxItem { Content = label.Length > 0 ? label : ComposerPage.WorkflowText(voice, "id"), Tag = voice });
                }
            var items = list.Items.OfType<ComboBoxItem>().ToList();
            list.SelectedItem = items.FirstOrDefault(item => !string.IsNullOrEmpty(id) && ComposerPage.WorkflowText((JsonElement)item.Tag, "id") == id)
                ?? items.FirstOrDefault(kai) ?? items.FirstOrDefault();
            configured = true;
            kae();
        }
    }

    /// <summary>Self-check (AIVIDEO_OWN_VOICE_PROBE): the opened dialog as drawn, and what its list holds.</summary>
    private async Task CaptureOwnVoiceProbeAsync(ContentDialog dialog, StackPanel panel)
    {
        var directory = Path.Combine(AppPaths.RootDirectory, "own-voice-probe");
        Directory.CreateDirectory(directory);
        panel.UpdateLayout();
        await SaveElementPngAsync(panel, Path.Combine(directory, "dialog.png"));
        var list = panel.Children.OfType<ComboBox>().FirstOrDefault();
        await File.WriteAllTextAsync(Path.Combine(directory, "dialog.json"), JsonSerializer.Serialize(new
        {
            dialog_open = dialog.IsLoaded,
            voice_count = list?.Items.Count ?? 0,
            selected = (list?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "",
        }));
    }
}
