using System.Text;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>A planned look's name in the list: its number and concept.</summary>
    static string SelectorLabel(JsonElement look) =>
        "方案 " + Text(look, "index") + (Text(look, "concept") is { Length: > 0 } concept ? " · " + concept : "");

    /// <summary>Adds the picture at a signed (watermarked) address at the given height; no address adds nothing.</summary>
    async Task AddSignedImageAsync(Panel panel, string url, int height)
    {
        if (string.IsNullOrWhiteSpace(url) || _client is null) return;
        var path = await _client.DownloadAssetAsync(url, ".jpg", _lifetime.Token);
        panel.Children.Add(new Image { Height = height, Stretch = Stretch.Uniform, Source = new BitmapImage(new Uri(path)) });
    }

    /// <summary>
    /// The dialog listing the recommended looks, whose primary button takes the recommendation. The
    /// list holds built panels, so <paramref name="key"/> (how a look is named) is not read here.
    /// </summary>
    ContentDialog CreateDialog(string title, ListView list, Func<JsonElement, string> key, string primary)
    {
        return new ContentDialog
        {
            XamlRoot = XamlRoot, Title = title, PrimaryButtonText = primary, CloseButtonText = "关闭", DefaultButton = ContentDialogButton.Primary,
            Content = new ScrollViewer { Content = list, MaxHeight = Math.Max(240, XamlRoot.Size.Height - 220) },
        };
    }

    /// <summary>
    /// Generates the model picture of one recommended look (the button says it is paid): the look is
    /// found again in the session by its scheme or look id, queued as a director-look request and
    /// submitted.
    /// </summary>
    async Task PrepareScheme(DirectorSessionDraft draft, string schemeId, string lookId)
    {
        var session = await _client!.GetDirectorSessionAsync(draft.Garment, draft.Operation!, _lifetime.Token);
        CheckIdentity();
        var look = session.TryGetProperty("looks", out var looks) && looks.ValueKind == JsonValueKind.Array
            ? looks.EnumerateArray().FirstOrDefault(x => schemeId.Length > 0 && Text(x, "scheme_id") == schemeId
                || lookId.Length > 0 && Text(x, "appearance_plan_id") == lookId)
            : default;
        if (look.ValueKind != JsonValueKind.Object || !look.TryGetProperty("index", out var index))
        {
            Message("这套搭配已不在本次推荐里，请重新打开方案。", InfoBarSeverity.Warning);
            return;
        }
        var presentation = new LookPresentation
        {
            page = this, draft = draft, index = index.GetInt32(),
            revision = look.TryGetProperty("plan_revision", out var revision) && revision.TryGetInt32(out var value) ? value : 0,
        };
        await presentation.QueueLookAsync();
        await RunSubmissionAsync(presentation.SubmitAsync);
    }

    /// <summary>Adds one picture column of a look ("商品：…") when the look describes it.</summary>
    static void AppendLookColumn(StringBuilder text, string label, JsonElement look, string field)
    {
        if (look.TryGetProperty(field, out var value) && value.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined))
            text.AppendLine(label + "：" + ReadableLookValue(value));
    }
}
