/*
 * Keeps the page's brand settings (logo file, logo position and height, footer text, main
 * background) in step with a cloud copy, and builds the panel where each input image is given a
 * role. SyncBrandSettingsFromCloudAsync reads the cloud document and either pushes local settings
 * through UploadBrandSettingsToCloudAsync (when the cloud has none, or local UpdatedAt is newer)
 * or pulls cloud values down. Both paths replace _mediaSettings, normalize it and save it locally.
 * HasOverLimitRoles and BuildRoleEditor apply the same two caps: at most four detail-type roles,
 * and no more looks than the template allows. SaveRoleOnlyFactsAsync persists trimmed role facts
 * and refreshes status text and actions.
 */
using System.Linq;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async Task SyncBrandSettingsFromCloudAsync()
    {
        // Returns at once if a sync is already running or the page's lifetime is cancelled; the
        // guard is a plain bool flag, not a lock.
        if (_brandSyncInFlight || _lifetime.IsCancellationRequested) return;
        var scope = CurrentAccountScope();
        // Syncs only while the current account scope still equals the page's recorded scope, so
        // one account's settings are not written under another.
        if (scope != _accountScope) return;
        var client = BrandSettingsClient();
        // With no client available, local settings are left exactly as they are.
        if (client is null) return;

        // The flag is set before the first await and cleared in finally, so a second call made
        // during the awaits returns early.
        _brandSyncInFlight = true;
        try
        {
            // After ConfigureAwait(false) the rest may run off the UI thread; this method touches
            // only fields, files and the logger, not controls.
            var cloud = await client.GetAsync(_lifetime.Token).ConfigureAwait(false);
            if (cloud is null)
            {
                // First-time migration: a local preference can be uploaded once.
                if (HasBranding(_mediaSettings))
                    await UploadBrandSettingsToCloudAsync(client, _mediaSettings, _lifetime.Token)
                        .ConfigureAwait(false);
                // Upload errors are logged and swallowed inside the upload method, while a
                // cancellation from it reaches the catch below.
                return;
            }

            // Do not let an older cloud document reverse a newer local save.
            if (_mediaSettings.UpdatedAt > cloud.UpdatedAt)
            {
                // Example: local UpdatedAt later than cloud pushes local and stops; an equal or
                // older local timestamp falls through and takes the cloud values.
                await UploadBrandSettingsToCloudAsync(client, _mediaSettings, _lifetime.Token)
                    .ConfigureAwait(false);
                return;
            }

            // Starts from the local logo path, so an empty or hash-mismatched download keeps the
            // existing local logo instead of clearing it.
            var logoPath = _mediaSettings.LogoPath;
            if (cloud.HasLogo)
            {
                var downloaded = await client.DownloadLogoAsync(_lifetime.Token).ConfigureAwait(false);
                // Accepts the bytes only when non-empty and the cloud either lists no hash or the
                // SHA-256 of the bytes matches it, compared ignoring case.
                if (downloaded is { Length: > 0 } &&
                    (string.IsNullOrWhiteSpace(cloud.Logo!.Sha256) ||
                     string.Equals(
                         CloudDetailBrandSettingsClient.Sha256(downloaded),
                         cloud.Logo.Sha256,
                         StringComparison.OrdinalIgnoreCase)))
                {
                    // Creates the settings folder if needed; a downloaded logo always lands at
                    // StoredLogoPath, overwriting any earlier copy.
                    Directory.CreateDirectory(MediaSettingsDirectory);
                    await File.WriteAllBytesAsync(StoredLogoPath, downloaded, _lifetime.Token)
                        .ConfigureAwait(false);
                    logoPath = StoredLogoPath;
                }
            }
            else
            {
                // The cloud has no logo, so the local reference is dropped; the file itself is not
                // deleted here.
                logoPath = null;
            }

            // Cloud values replace position, footer and background, and a blank footer becomes
            // null. Copying cloud UpdatedAt means a later sync without local edits takes this pull
            // path again rather than uploading.
            _mediaSettings = (_mediaSettings with
            {
                LogoPath = logoPath,
                LogoX = cloud.LogoX,
                LogoY = cloud.LogoY,
                LogoHeight = cloud.LogoHeight,
                FooterText = string.IsNullOrWhiteSpace(cloud.FooterText) ? null : cloud.FooterText,
                MainBackground = cloud.MainBackground,
                UpdatedAt = cloud.UpdatedAt,
                LogoSha256 = cloud.Logo?.Sha256
            }).Normalized();
            DetailProductionMediaSettingsStore.Save(MediaSettingsPath, _mediaSettings);
            Services.Logger.Write("详情品牌设置：已从云端同步。");
        }
        catch (OperationCanceledException)
        {
            // Leaving the page is not a cloud failure.
        }
        catch (Exception ex)
        {
            // Sync problems must never invent logo state locally.
            Services.Logger.Write("详情品牌设置：云端同步失败，保留本机设置：" + ex.Message);
        }
        finally
        {
            // Runs on success, early return, cancellation and failure alike, so the guard never
            // stays stuck.
            _brandSyncInFlight = false;
        }
    }

    /// <summary>
    /// Returns true after a successful save and false after a logged failure; cancellation is
    /// rethrown, not turned into false.
    /// </summary>
    private async Task<bool> UploadBrandSettingsToCloudAsync(
        CloudDetailBrandSettingsClient client,
        DetailProductionMediaSettings settings,
        CancellationToken token)
    {
        try
        {
            // A path whose file no longer exists is treated as no logo, which also covers a null
            // path because File.Exists returns false for it.
            var logoPath = File.Exists(settings.LogoPath) ? settings.LogoPath : null;
            var logoBytes = logoPath is null
                ? null
                : await File.ReadAllBytesAsync(logoPath, token).ConfigureAwait(false);
            // Logo bytes are always labelled image/png, and the boolean argument after the content
            // type is true exactly when no bytes are sent.
            var cloud = await client.SaveAsync(
                settings.LogoX,
                settings.LogoY,
                settings.LogoHeight,
                settings.FooterText,
                settings.MainBackground,
                logoBytes,
                "image/png",
                logoBytes is null,
                token).ConfigureAwait(false);

            // LogoPath becomes null when no bytes were sent, so a vanished file stays
            // unreferenced; timestamp and hash come from the server response so the next sync
            // compares against server values.
            _mediaSettings = settings with
            {
                LogoPath = logoBytes is null
                    ? null
                    : logoPath == StoredLogoPath ? StoredLogoPath : logoPath,
                UpdatedAt = cloud.UpdatedAt,
                LogoSha256 = cloud.Logo?.Sha256,
            };
            // Normalized before persisting, matching the pull path.
            _mediaSettings = _mediaSettings.Normalized();
            DetailProductionMediaSettingsStore.Save(MediaSettingsPath, _mediaSettings);
            Services.Logger.Write("详情品牌设置：已同步到云端。");
            return true;
        }
        catch (OperationCanceledException)
        {
            // Rethrown so the sync method's cancellation handler ends quietly without logging a
            // failure.
            throw;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("详情品牌设置：云端同步失败，保留本机设置：" + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// These five roles share a single cap, while "look" is counted separately.
    /// </summary>
    private static bool IsDetailRole(string role) =>
        role is "detail" or "fabric" or "hood" or "zipper" or "edge";

    /// <summary>
    /// True if either cap is exceeded; for example, five roles among detail/fabric/hood/zipper/edge
    /// give true even when looks are within the template limit.
    /// </summary>
    private static bool HasOverLimitRoles(
        DetailProductionFacts facts,
        DetailProductionTemplate template) =>
        facts.ImageRoles.Count(role => IsDetailRole(role.Role)) > 4 ||
        facts.ImageRoles.Count(role => role.Role == "look") >
        DetailProductionAutomaticRecipeBuilder.TemplateLookLimit(template);

    private async Task SaveRoleOnlyFactsAsync(
        ProductState state,
        DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult trim)
    {
        // Without input there is nothing to save against or fingerprint.
        if (state.Input is null) return;
        // The state is updated only after the save completes, so a throwing save leaves it
        // unchanged.
        await DetailProductionFactsStore.SaveAsync(
            state.FactsPath, state.Input, trim.Facts, _lifetime.Token);
        state.Facts = trim.Facts;
        // Ties the stored facts to the exact input they were built from.
        state.FactsInputFingerprint = state.Input.Fingerprint;
        try
        {
            // Recomputed against the trimmed facts; any exception yields an empty list, so the
            // status then reads as ready to generate.
            state.MissingRequirements =
                DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(
                    TemplateFor(state.TemplateId), state.Input, trim.Facts);
        }
        catch (Exception)
        {
            state.MissingRequirements = [];
        }
        state.LastRunFailed = false;
        // Example: Demoted ["img3","img7"] adds a suffix naming both, joined by the Chinese list
        // separator, saying they are now "other".
        var demotedText = trim.Demoted.Count == 0
            ? string.Empty
            : "；" + string.Join("、", trim.Demoted) + " 已改为「其他资料」";
        state.Status.Text = state.MissingRequirements.Count > 0
            ? FormatWaitingStatus(state, "图片角色已自动整理") + demotedText + "。其余待补充项请继续处理。"
            : "图片角色已自动整理" + demotedText + "。可以点「生成详情」继续。";
        PageStatus.Text = "已自动整理「" + state.TaskName + "」的图片角色。";
        // Visuals refresh before UpdateActions so the buttons reflect the cleared failure and new
        // requirements.
        state.RefreshVisuals();
        UpdateActions();
    }

    /// <summary>
    /// 角色确认：看缩略图，再在下拉里选角色。
    /// `forceExpand` 为 true 时直接展开并放大滚动区；否则只在有必填项待确认时展开。
    /// </summary>
    private Expander BuildRoleEditor(
        ProductState state,
        DetailProductionFacts facts,
        Dictionary<string, ComboBox> roleCombos,
        bool forceExpand)
    {
        // Callers must ensure Input is set; the null-forgiving operator adds no check.
        var input = state.Input!;
        // Maps each image id to its file's relative path, falling back to the image id itself; a
        // duplicate image id makes ToDictionary throw.
        var fileById = input.Images.ToDictionary(
            image => image.ImageId,
            image => input.Files.FirstOrDefault(
                file => file.FileId == image.FileId)?.RelativePath ?? image.ImageId,
            StringComparer.Ordinal);
        // Thumbnails come from each image's analysis path, not the original file.
        var analysisById = input.Images.ToDictionary(
            image => image.ImageId,
            image => image.AnalysisPath,
            StringComparer.Ordinal);
        // A cap the pipeline would silently shrink must not go unnoticed.
        var detailOver = facts.ImageRoles.Count(role => IsDetailRole(role.Role)) > 4;
        // Same caps as HasOverLimitRoles, computed here so individual cards can be highlighted.
        var template = TemplateFor(state.TemplateId);
        var lookLimit =
            DetailProductionAutomaticRecipeBuilder.TemplateLookLimit(template);
        var lookOver = facts.ImageRoles.Count(role => role.Role == "look") > lookLimit;
        var container = new StackPanel { Spacing = 10 };
        if (detailOver || lookOver)
        {
            // Naming only the detail cap here would leave the user puzzled
            // about *which* of their cards is being complained about.
            container.Children.Add(new TextBlock
            {
                Text = "高亮的是超出 " + template.Name +
                    " 上限的图片；把多余的改成「其他资料」即可，不是补新图。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = UiBrush(255, 0xD9, 0xA6, 0x41),
            });
        }
        // The hint changes with whether the template lists "model" among its required image slots.
        container.Children.Add(new TextBlock
        {
            Text = template.RequiredImageSlots.Contains("model", StringComparer.Ordinal)
                ? "看缩略图确认图片内容，再在下方选择角色。至少需要一张主图、一张模特图和一张细节图。"
                : "看缩略图确认图片内容，再在下方选择角色。至少需要一张主图和一张细节图；有模特图会进入模特展示。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = .65,
        });
        // Only this layout gets the extra note that its outfit section needs two full-body front
        // photos.
        if (template.LayoutId == "hu-original-v1")
        {
            container.Children.Add(new TextBlock
            {
                Text = "推荐搭配需要 2 张全身正面照（从头到脚、面向镜头）；半身/侧面/背面不要标「搭配」，不足 2 张时该区块不显示。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Opacity = .75,
            });
        }
        // Duplicate image ids in the facts would make ToDictionary throw.
        var rolesById = facts.ImageRoles.ToDictionary(
            role => role.ImageId,
            StringComparer.Ordinal);
        var displayedRoles = new List<DetailProductionImageRole>();
        // Every input image gets a card, and an image missing from the facts gets an "other"
        // placeholder ordered at index + 1. Roles for ids absent from the input are never shown.
        foreach (var (image, index) in input.Images.Select((image, index) => (image, index)))
        {
            displayedRoles.Add(rolesById.TryGetValue(image.ImageId, out var role)
                ? role
                : new DetailProductionImageRole(
                    image.ImageId,
                    "other",
                    index + 1,
                    null,
                    "手动填写：本次新增的图片，请选择角色",
                    true));
        }
        // Sorting the boolean descending puts over-limit cards first, then the remaining order
        // follows Order.
        var orderedRoles = displayedRoles
            .OrderByDescending(role =>
                (detailOver && IsDetailRole(role.Role)) ||
                (lookOver && role.Role == "look"))
            .ThenBy(role => role.Order)
            .ToArray();
        // Three cards per row, each row its own grid of three equal star columns, so a short last
        // row keeps card widths; for example, seven roles give rows at offsets 0, 3 and 6, the
        // last holding one card.
        for (var offset = 0; offset < orderedRoles.Length; offset += 3)
        {
            var grid = new Grid { ColumnSpacing = 10 };
            for (var column = 0; column < 3; column++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (var column = 0; column < 3 && offset + column < orderedRoles.Length; column++)
            {
                var role = orderedRoles[offset + column];
                var overLimit =
                    (detailOver && IsDetailRole(role.Role)) ||
                    (lookOver && role.Role == "look");
                var image = new Image { Stretch = Stretch.Uniform };
                // Thumbnails are capped at a 220-pixel edge and released when offscreen; an
                // unknown id passes a null path.
                AsyncImage.SetMaxEdge(image, 220);
                AsyncImage.SetReleaseOffscreen(image, true);
                AsyncImage.SetPath(image, analysisById.GetValueOrDefault(role.ImageId));
                var imageFrame = new Border
                {
                    Height = 118,
                    CornerRadius = new CornerRadius(6),
                    Background = UiBrush(22, 255, 255, 255),
                    Child = image,
                };
                var label = new TextBlock
                {
                    Text = role.ImageId + " · " +
                        Path.GetFileName(fileById.GetValueOrDefault(role.ImageId, role.ImageId)),
                    FontSize = 11,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                };
                var combo = new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    MinHeight = 32,
                    FontSize = 12,
                };
                foreach (var option in ImageRoleOptions)
                    combo.Items.Add(new ComboBoxItem { Content = option.Label, Tag = option.Role });
                // An unknown role makes FindIndex return -1, which Math.Max turns into the first
                // option.
                combo.SelectedIndex = Math.Max(
                    0,
                    Array.FindIndex(ImageRoleOptions, option => option.Role == role.Role));
                // The caller reads the chosen roles from this dictionary, keyed by image id; an
                // existing entry is overwritten.
                roleCombos[role.ImageId] = combo;
                var cardStack = new StackPanel { Spacing = 5 };
                cardStack.Children.Add(imageFrame);
                cardStack.Children.Add(label);
                cardStack.Children.Add(combo);
                if (!string.IsNullOrWhiteSpace(role.Evidence))
                {
                    cardStack.Children.Add(new TextBlock
                    {
                        Text = role.Evidence,
                        FontSize = 10.5,
                        Opacity = .58,
                        TextWrapping = TextWrapping.Wrap,
                        MaxLines = 2,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                    });
                }
                // 超上限的卡片用金色描边标出来。
                var card = new Border
                {
                    Child = cardStack,
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(1),
                    BorderBrush = overLimit
                        ? UiBrush(140, 0xD9, 0xA6, 0x41)
                        : UiBrush(45, 255, 255, 255),
                    Background = overLimit
                        ? UiBrush(28, 0xD9, 0xA6, 0x41)
                        : UiBrush(16, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                };
                Grid.SetColumn(card, column);
                grid.Children.Add(card);
            }
            container.Children.Add(grid);
        }
        // Auto-expands only when a missing requirement concerns images or their roles.
        var needsReview = state.MissingRequirements.Any(item =>
            item.Key is "hero" or "model" or "detail" or "detail_count" or "look_count" or "image_roles");
        return new Expander
        {
            Header = $"图片角色（{orderedRoles.Length} 张）· 缩略图辅助选择",
            IsExpanded = needsReview || forceExpand,
            Content = new ScrollViewer
            {
                Content = container,
                MaxHeight = forceExpand ? 560 : 320,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            },
        };
    }
}
