using System.Globalization;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

// Small helpers the page's fragments share: theme brushes, report text, dialogs and the
// account-scoped identity.
public sealed partial class StyleLibraryPage : Page
{
    // The cloud client of the loaded account; the detail actions run only after Refresh made it.
    CloudStyleLibraryClient Client => _client ?? throw new InvalidOperationException("风格库还在加载，请稍后重试。");

    // Journals that are kept per account use the page's account scope.
    static string EffectiveUserId => Session;

    // Keeps the style card's preview following the card preview photo when settings are resent.
    bool SyncCardPreview => !string.IsNullOrEmpty(_selected?.CardPreviewPhotoId);

    // The open style's settings as the edit dialog and the style update take them.
    StyleLibraryUpdate? _detailUpdate => _selected is not { } s ? null : new StyleLibraryUpdate(s.StyleId, s.Name, s.Description, s.Style,
        s.StyleSubcategory, s.OutfitCount, s.UncertainTolerance, s.Mode, s.PreferNanoBanana, s.NanoPreferred, s.NanoApproved, s.GlobalReferences,
        s.DescriptionMode, s.StyleSpecificity, s.GarmentExpression, s.ShowSummary, s.ShowPoolOnCard, SyncCardPreview, s.CardPreviewPhotoId,
        s.Excluded, s.TextExcluded, s.PhotoOrder,
        s.Photos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(),
        s.InheritedPhotos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(),
        s.InscriptionExcludedItemIds, s.CardBackgroundSource, s.SelectedBackgroundId, s.Backgrounds?.Select(b => b.BackgroundId).ToArray() ?? [],
        s.HalfBodyHeroPhotoId);

    // A style returned by an update replaces the listed and open copy, and the detail is drawn again.
    void ApplyDetailUpdate(StyleLibraryStyle? result)
    {
        if (result is null) return;
        UpdateStyle(result);
        _ = ShowDetailSafe();
    }

    static Brush ReportBrush(string key) => OverviewBrush(key);

    static Brush Brush(string key) => OverviewBrush(key);

    static SolidColorBrush Brush(uint argb) =>
        new(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));

    static TextBlock ReportHeading(string text, double size)
    {
        var block = Text(text, size);
        block.FontWeight = FontWeights.SemiBold;
        block.TextWrapping = TextWrapping.Wrap;
        return block;
    }

    // One score of a match result: its label over its grade (MatchGrade), "—" when the result has none.
    static FrameworkElement MatchMetric(string label, string value)
    {
        var panel = new StackPanel { Spacing = 2 };
        var caption = Text(label, 12);
        caption.Foreground = ReportBrush("TextSecondaryOnGlassBrush");
        panel.Children.Add(caption);
        panel.Children.Add(ReportHeading(MatchGrade(value), 16));
        return panel;
    }

    // A titled list of the strings the result holds under name, or the empty note.
    static FrameworkElement MatchDetailSection(JsonElement result, string name, string title, string empty)
    {
        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(ReportHeading(title, 14));
        var lines = result.ValueKind == JsonValueKind.Object && result.TryGetProperty(name, out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() ?? "" : item.ToString())
                .Where(line => !string.IsNullOrWhiteSpace(line)).ToArray()
            : [];
        foreach (var line in lines.DefaultIfEmpty(empty))
        {
            var block = Text(lines.Length == 0 ? line : "· " + line, 13);
            block.TextWrapping = TextWrapping.Wrap;
            panel.Children.Add(block);
        }
        return panel;
    }

    static string Hint(HttpRequestException request) => request.StatusCode is { } status
        ? $"HTTP {(int)status}"
        : "网络连接失败";

    static string Money(long cent) => "¥" + (cent / 100m).ToString("0.00", CultureInfo.InvariantCulture);

    static string LocalPath(string path) => Path.GetFullPath(path);

    // Runs one step of a detail action; a failure is shown with the action's name (or as
    // errorText words it) instead of escaping the click handler.
    async Task SafeAction(Func<Task> action, string name, string? progress = null, Func<string, string>? errorText = null)
    {
        try
        {
            CheckSession();
            if (progress is not null) Status.Text = $"正在{progress}…";
            await action();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Services.Logger.Write($"{name}失败：{ex}");
            Status.Text = errorText?.Invoke(ex.Message) ?? $"{name}失败：{ex.Message}";
        }
    }

    // A confirmation for the match and batch flows: the action is the secondary button, the
    // primary one dismisses.
    ContentDialog MatchConfirmation(string title, object content, string action)
    {
        var dialog = Dialog(title, content, "取消");
        dialog.CloseButtonText = "";
        dialog.SecondaryButtonText = action;
        dialog.DefaultButton = ContentDialogButton.Secondary;
        return dialog;
    }

    async Task<bool> ConfirmReset(string title, string message, FrameworkElement owner)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = owner.XamlRoot, Title = title, Content = Text(message, 14),
            PrimaryButtonText = "清空并重建", CloseButtonText = "取消", DefaultButton = ContentDialogButton.Close
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    static void ClearPageCache<T>(ref T? cache) where T : class => cache = null;
}
