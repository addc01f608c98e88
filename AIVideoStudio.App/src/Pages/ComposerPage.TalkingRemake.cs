using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace AIVideoStudio.App.Pages;

// What the talking-remake dialog (OriginalWorkflowAsync, .TalkingRemakeDialog.cs) reads from the page: its cloud service and
// confirmation host, the request parts built from the composer's inputs, its drafts and the renderers
// of the plans, voices and saved rows.
public sealed partial class ComposerPage
{
    /// <summary>The cloud services of one session; the talking remake is the video workflow service.</summary>
    private sealed record ApiClient(string BaseUrl, string Session)
    {
        public CloudVideoWorkflowClient Talking => new(Services.HttpClient, BaseUrl, Session);
    }

    /// <summary>The dialog's session and where it asks before credits are spent (a flyout: the dialog is already open).</summary>
    private sealed record TalkingRemakeHost(string BaseUrl, string Session, FrameworkElement Anchor)
    {
        public async Task<bool> ConfirmCreditSpendAsync(string title, string message)
        {
            var decision = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var panel = new StackPanel { Spacing = 10, MaxWidth = 420 };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            var no = new Button { Content = "取消" };
            var yes = new Button { Content = "确认" };
            buttons.Children.Add(no);
            buttons.Children.Add(yes);
            panel.Children.Add(buttons);
            var flyout = new Flyout { Content = panel, Placement = FlyoutPlacementMode.Full };
            no.Click += (_, _) => { decision.TrySetResult(false); flyout.Hide(); };
            yes.Click += (_, _) => { decision.TrySetResult(true); flyout.Hide(); };
            flyout.Closed += (_, _) => decision.TrySetResult(false);
            flyout.ShowAt(Anchor);
            return await decision.Task;
        }
    }

    /// <summary>A talking-remake draft kept on this machine (in the talking drafts folder) under <see cref="Key"/>.</summary>
    private sealed record TalkingRemakeDraft(string Signature, string RequestKey, JsonDocument? LastGeneratedJson)
    {
        public string Key { get; init; } = "";
    }

    /// <summary>The configuration version a selection is computed under.</summary>
    private static class WorkflowSchema
    {
        public const string Json = """{"version":2}""";
    }

    /// <summary>Waits before asking the cloud again whether an analysis that timed out was made.</summary>
    private static readonly TimeSpan[] AnalysisRetryDelays = [TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10)];

    private static IReadOnlyList<string> ToImages(IEnumerable<string> paths) => [.. paths.Where(File.Exists)];

    /// <summary>The main window's video, people and products: a draft or configuration belongs to these.</summary>
    private string MaterialsKey() => CloudWorkflowSignature(new { ViewModel.Video.Path, ViewModel.Persons, ViewModel.Images });

    /// <summary>The request may have reached the cloud (slow or cut off): its outcome is checked, not sent again.</summary>
    private static bool IsTransientApplicationUpdate(Exception error) => error is TimeoutException or TaskCanceledException
        or HttpRequestException { StatusCode: null or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout };

    private static JsonDocument StoreJson(object value) => JsonSerializer.SerializeToDocument(value);

    private static string VoiceIdOf(JsonElement voice) => WorkflowText(voice, "id") is { Length: > 0 } id ? id : WorkflowText(voice, "voiceId");

    /// <summary>The voice of <paramref name="voices"/> that <paramref name="preferred"/> names (an id or a voice), else the first ready one.</summary>
    private static JsonElement? PreferredVoice(JsonElement voices, JsonElement preferred = default)
    {
        var list = voices.ValueKind == JsonValueKind.Array ? voices.EnumerateArray().ToList() : [];
        var id = preferred.ValueKind == JsonValueKind.String ? preferred.GetString() : VoiceIdOf(preferred);
        return list.FirstOrDefault(voice => id is { Length: > 0 } && VoiceIdOf(voice) == id) is { ValueKind: JsonValueKind.Object } named ? named
            : list.FirstOrDefault(voice => WorkflowText(voice, "state") is "" or "ready") is { ValueKind: JsonValueKind.Object } ready ? ready : null;
    }

    private static string VoiceKind(JsonElement voice) =>
        voice.TryGetProperty("owned", out var owned) && owned.ValueKind == JsonValueKind.True ? "我的音色" : "系统音色";

    /// <summary>The workflow's narration on the cloud follows the editor, so a remake made from it speaks this script in this voice.</summary>
    private static void WriteVoice(JsonElement workflow, JsonElement voice) =>
        WriteNarration(workflow, WorkflowText(WorkflowField(workflow, "narration"), "text"), VoiceIdOf(voice));

    private static void WriteAnalysis(JsonElement workflow, string script, string? voiceId) => WriteNarration(workflow, script.Trim(), voiceId);

    private static async void WriteNarration(JsonElement workflow, string text, string? voiceId)
    {
        if (WorkflowText(workflow, "workflowId") is not { Length: > 0 } id) return;
        try
        {
            await new CloudVideoWorkflowClient(Services.HttpClient, () => Services.Settings, Services.Logger.Write)
                .SendAsync(HttpMethod.Patch, Uri.EscapeDataString(id), new { narration = new { text, voiceId } }, CancellationToken.None);
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            Services.Logger.Write($"复刻方案口播未能保存到云端：{error.Message}");
        }
    }

    /// <summary>Which plans a configuration offers: the same ids and scripts give the same signature.</summary>
    private static string ChoiceSignature(JsonElement workflow) =>
        string.Join("\n", VideoWorkflowPresentation.GetChoices(workflow).Select(choice => choice.Id + "\u0001" + choice.Script));

    /// <summary>The user's rewrites of the plans (recommendationEdits); the selected plan's script is the editor's, when given.</summary>
    private static Dictionary<string, VideoWorkflowRecommendationEdit> ParseRecommendationEdits(JsonElement workflow, string editorText)
    {
        var edits = new Dictionary<string, VideoWorkflowRecommendationEdit>(StringComparer.Ordinal);
        if (WorkflowField(workflow, "recommendationEdits") is { ValueKind: JsonValueKind.Object } saved)
            foreach (var edit in saved.EnumerateObject())
                edits[edit.Name] = new VideoWorkflowRecommendationEdit(edit.Name, WorkflowText(edit.Value, "title"), WorkflowText(edit.Value, "summary"),
                    WorkflowText(edit.Value, "scene"), WorkflowText(edit.Value, "action"), WorkflowText(edit.Value, "script"));
        var selected = WorkflowText(workflow, "selectedRecommendationId");
        if (selected.Length > 0 && editorText.Trim().Length > 0)
            edits[selected] = (edits.GetValueOrDefault(selected) ?? new VideoWorkflowRecommendationEdit(selected, "", "", "", "", "")) with { Script = editorText.Trim() };
        return edits;
    }

    /// <summary>A quote's total: the sum of its *Cent prices.</summary>
    private static double QuoteCents(JsonElement quote) => quote.ValueKind == JsonValueKind.Object
        ? quote.EnumerateObject().Where(field => field.Name.EndsWith("Cent", StringComparison.Ordinal) && field.Value.ValueKind == JsonValueKind.Number).Sum(field => field.Value.GetDouble())
        : 0;

    /// <summary>
    /// Shows the plans of <paramref name="workflow"/> as radio buttons (and in the compact picker) with an edit button each, and
    /// its quote. Checking a plan selects it in the picker, whose handler previews it in the editor.
    /// </summary>
    private void ApplyAnalysisOptions(JsonElement workflow, JsonElement quote, string baseUrl, TextBox editor, List<Button> editButtons,
        List<RadioButton> choiceRadios, ComboBox choicePicker, StackPanel choices, TextBlock details, CheckBox confirm, TextBlock status,
        TextBlock quoteText, Action updateApply, string requestKey, string? selectedId, Dictionary<string, VideoWorkflowRecommendationEdit> edits,
        bool editing)
    {
        choices.Children.Clear();
        choiceRadios.Clear();
        editButtons.Clear();
        choicePicker.SelectedIndex = -1;
        choicePicker.Items.Clear();
        details.Text = "";
        var list = VideoWorkflowPresentation.GetChoices(workflow);
        foreach (var choice in list)
        {
            var edit = edits.GetValueOrDefault(choice.Id);
            var title = edit?.Title is { Length: > 0 } edited ? edited : choice.Title;
            var item = new ComboBoxItem { Content = title, Tag = choice.Id };
            choicePicker.Items.Add(item);
            var radio = new RadioButton { Content = title, GroupName = "TalkingRemake" + requestKey, Tag = choice.Id };
            AutomationProperties.SetAutomationId(radio, choice.Id);
            radio.Checked += (_, _) => choicePicker.SelectedItem = item;
            var change = new Button { Content = editing ? "完成编辑" : "编辑文案", IsEnabled = !editing };
            change.Click += (_, _) => { radio.IsChecked = true; editor.Focus(FocusState.Programmatic); };
            choiceRadios.Add(radio);
            editButtons.Add(change);
            choices.Children.Add(radio);
            choices.Children.Add(change);
        }
        quoteText.Text = quote.ValueKind == JsonValueKind.Object ? $"视频报价 ¥{QuoteCents(quote) / 100:0.00}" : "";
        confirm.IsChecked = false;
        confirm.IsEnabled = false;
        status.Text = list.Count == 0 ? "暂未解析到可选择的方案。" : $"已加载 {list.Count} 套方案，请选择一套并核对文案。";
        var chosen = selectedId ?? WorkflowText(workflow, "selectedRecommendationId");
        if (choiceRadios.FirstOrDefault(radio => radio.Tag as string == chosen) is { } preselected) preselected.IsChecked = true;
        updateApply();
    }

    private string AssetUri(string? token) => CloudHttp.Url(ResolveCloudBaseUrl(), "api/video-workflows/files/" + Uri.EscapeDataString(token ?? "")).ToString();

    /// <summary>A saved generation's key: its workflow and revision (the row's own, when the generation names none).</summary>
    private static string RowGenerationKey(Dictionary<string, object?> row, JsonDocument? generated)
    {
        var root = generated?.RootElement ?? default;
        var id = WorkflowText(root, "workflowId") is { Length: > 0 } made ? made : row.GetValueOrDefault("workflowId")?.ToString() ?? "";
        return id + ":" + WorkflowText(root, "revision");
    }

    private static bool RowMatchesDraft(Dictionary<string, object?> row, string key)
    {
        using var saved = StoreJson(row);
        return RowGenerationKey(row, saved) == key;
    }

    /// <summary>The row's price in yuan: the first of <paramref name="keys"/> it has (in cents), else its quote's.</summary>
    private static string AmountYuan(Dictionary<string, object?> row, params string[] keys)
    {
        foreach (var key in keys)
            if (row.GetValueOrDefault(key) is JsonElement { ValueKind: JsonValueKind.Number } cents)
                return (cents.GetDouble() / 100).ToString("0.00");
        return (QuoteCents(row.GetValueOrDefault("quote") is JsonElement quote ? quote : default) / 100).ToString("0.00");
    }

    /// <summary>The newest remake the cloud keeps for the main window's people and products, or null.</summary>
    private async Task<VideoWorkflowGenerationResult?> ReadCurrentConfigurationAsync(CloudVideoWorkflowClient service)
    {
        var names = ToImages(ViewModel.Persons).Concat(ToImages(ViewModel.Images)).Select(Path.GetFileName).ToList();
        var rows = (await service.LastReferenceVideoOptionsAsync())["data"];
        var row = rows.FirstOrDefault(row => row.GetValueOrDefault("materials") is JsonElement { ValueKind: JsonValueKind.Array } made
            && made.EnumerateArray().Select(item => item.ToString()).SequenceEqual(names));
        return row?.GetValueOrDefault("options") is JsonElement options && row.GetValueOrDefault("quote") is JsonElement quote
            ? new VideoWorkflowGenerationResult(options, quote, false)
            : null;
    }

    /// <summary>The newest talking-remake draft made from these materials, or null.</summary>
    private static TalkingRemakeDraft? ReadTalkingRemakeDraft(string signature)
    {
        foreach (var entry in TalkingReferenceDraftStore.Entries())
        {
            try
            {
                if (JsonSerializer.Deserialize<TalkingRemakeDraft>(File.ReadAllText(entry.Path)) is { LastGeneratedJson: not null } draft && draft.Signature == signature)
                    return draft with { Key = entry.Key };
            }
            catch (JsonException) { }
        }
        return null;
    }
}
