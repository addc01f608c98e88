/*
 * Turns a user's style selection, either a private saved style or a public snapshot, into one
 * StyleShootReference bundle for generation. That bundle holds the style reference image and its
 * face-masked hidden copy, cover and background paths, action, phone and body evidence images, the
 * capture look, a headless flag, the grooming board, body metrics and a half-body crop reference.
 * ResolveAsync branches three ways. With no source it returns a product-only fallback. A public
 * snapshot is resolved through downloads, and its SourceStyleId is followed to the source style
 * for hero, body and makeup evidence. Otherwise the private style is refetched from the cloud and
 * its photos are used. Nearly every download failure is logged through Services.Logger and
 * replaced by a fallback, while OperationCanceledException is always rethrown so cancellation
 * stops the whole resolution. ResolveSavedMakeupAsync resolves only the grooming asset, using a
 * similar private, public and source fallback order.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>风格拍摄参考解析的唯一实现。</summary>
public static class StyleShootPreparation
{
    /// <summary>
    /// Builds one space-joined text from the brief's prose fields and flattened keyword lists, for
    /// the headless check. A null brief gives an empty string, and a null list contributes an empty
    /// segment instead of throwing.
    /// </summary>
    private static string BriefText(StylePhotoBrief? brief) => brief is null ? ""
        : string.Join(" ", new[] { brief.Summary, brief.Photography, brief.HairMakeupAndMood,
            string.Join(" ", brief.Traits ?? Array.Empty<string>()),
            string.Join(" ", brief.StyleKeywords ?? Array.Empty<string>()),
            string.Join(" ", brief.SilhouetteAndWearing ?? Array.Empty<string>()),
            string.Join(" ", brief.KeyElements ?? Array.Empty<string>()) });

    /// <summary>
    /// Maps a background type to a display label. The type is trimmed and lower-cased first, so "
    /// Studio_White " matches studio_white. When the background's own type is blank, fallbackType
    /// is used instead. An unknown type gives the generic selected-background label only if a
    /// background object exists; with a null background it gives an empty string.
    /// </summary>
    private static string BackgroundLabel(StyleBackground? background, string? fallbackType = null)
    {
        // A null background or null Type both become an empty string here, which sends the method
        // to the fallback type.
        var type = background?.Type?.Trim().ToLowerInvariant() ?? "";
        if (string.IsNullOrWhiteSpace(type)) type = (fallbackType ?? "").Trim().ToLowerInvariant();
        return type switch
        {
            "studio_white" => "白棚",
            "studio_plain" => "灰棚",
            "environment" => "环境",
            _ => background is null ? "" : "已选背景"
        };
    }

    /// <summary>
    /// Labels a list of backgrounds. An empty list gives an empty string and one item delegates to
    /// the single-background overload. Two or more give a count with a rotation note, for example
    /// three backgrounds become "3 张（轮换）", and fallbackType is then ignored.
    /// </summary>
    private static string BackgroundLabel(IReadOnlyList<StyleBackground> backgrounds, string? fallbackType = null)
        => backgrounds.Count switch
        {
            0 => "",
            1 => BackgroundLabel(backgrounds[0], fallbackType),
            _ => $"{backgrounds.Count} 张（轮换）"
        };

    /// <summary>取“自然动作”风格下的身体打法证据，供生成分流，不参与审美写入。</summary>
    private static async Task<IReadOnlyList<string>> CollectActionEvidenceAsync(
        CloudStyleLibraryClient client,
        StyleLibraryStyle style,
        IEnumerable<string?> existing,
        CancellationToken cancellationToken)
    {
        // Existing paths are kept only if they are non-blank, exist on disk and are not already
        // listed, compared case-insensitively. They keep their input order, so the caller's style
        // reference stays first.
        var paths = new List<string>();
        foreach (var path in existing)
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path) && !paths.Contains(path, StringComparer.OrdinalIgnoreCase))
                paths.Add(path!);
        // The five-path cap is checked only after the existing paths are added and before each
        // download. The caller passes at most three existing paths, so downloads fill the
        // remaining slots.
        if (paths.Count >= 5) return paths;
        // Cue words, Chinese and English such as sitting, standing, holding or gesture, are
        // matched as case-insensitive substrings of each photo summary. A photo qualifies if any
        // single cue appears.
        string[] cues = ["坐", "站", "走", "迈步", "倚", "靠", "拿", "握", "提", "插兜",
            "手", "转身", "回头", "看", "望", "伸展", "摆姿", "pose",
            "sitting", "standing", "walking", "stride", "leaning", "holding",
            "hands", "pocket", "turning", "looking", "gesture", "arm"];
        // Photos are scanned in library order, so the earliest matching photos win the remaining
        // slots.
        foreach (var photo in style.Photos)
        {
            if (paths.Count >= 5) break;
            // A null summary becomes empty and therefore matches no cue.
            var summary = photo.Summary ?? "";
            if (!cues.Any(cue => summary.Contains(cue, StringComparison.OrdinalIgnoreCase))) continue;
            // A failed photo download is logged and skipped so the other photos can still fill the
            // list. Downloaded paths are deduplicated but not checked with File.Exists.
            try
            {
                var path = await client.PhotoAsync(style.StyleId, photo, cancellationToken: cancellationToken);
                if (!paths.Contains(path, StringComparer.OrdinalIgnoreCase)) paths.Add(path);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"风格拍摄：读取动作证据失败（{style.Name}）：{error.Message}"); }
        }
        return paths;
    }

    /// <summary>私有/公共快照共同的妆发解析：公共快照没有云端当前包或本地缓存时，自动跟随来源风格包。</summary>
    public static async Task<StyleMakeupAsset?> ResolveSavedMakeupAsync(
        CloudStyleLibraryClient client,
        StyleShootSelection selection,
        CancellationToken cancellationToken)
    {
        // Private styles sync from the cloud first, then read the local store. A sync failure is
        // only logged, so the result is whatever is cached locally for that StyleId, possibly
        // null.
        if (selection.Private is { } privateStyle)
        {
            try { await StyleMakeupStore.SyncAsync(client, privateStyle, Services.Logger.Write, cancellationToken); }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"模特妆发：来源私有风格同步失败：{error.Message}"); }
            return StyleMakeupStore.Get(privateStyle.StyleId);
        }
        // With neither a private nor a public source there is no makeup to resolve.
        if (selection.Public is not { } style) return null;
        // A 64-character Sha256 is treated as a usable hash. The snapshot's own grooming board is
        // tried first, and the asset is keyed by PublicId with empty strings in the positions this
        // method does not fill.
        if (style.Grooming is { Sha256.Length: 64 } grooming)
        {
            try
            {
                var path = await client.PublicGroomingBoardAsync(style, cancellationToken: cancellationToken);
                return new StyleMakeupAsset(style.PublicId, "", path, grooming.Sha256, grooming.UpdatedAt,
                    grooming.Description, "");
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"模特妆发：公共风格妆发下载失败：{error.Message}"); }
        }

        // When the snapshot has no usable grooming board or its download failed, the source style
        // is fetched to borrow its grooming.
        StyleLibraryStyle? sourceStyle = null;
        if (!string.IsNullOrWhiteSpace(style.SourceStyleId))
        {
            try { sourceStyle = await client.GetAsync(style.SourceStyleId, cancellationToken); }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"模特妆发：公共风格源读取失败：{error.Message}"); }
        }
        if (sourceStyle?.Grooming is { Sha256.Length: 64 } linked)
        {
            try
            {
                // The source style's board is downloaded through the public-id overload using the
                // source's hash and MIME type, and is still keyed by the public id.
                var path = await client.PublicGroomingBoardAsync(style.PublicId, linked.Sha256, linked.Mime, cancellationToken: cancellationToken);
                return new StyleMakeupAsset(style.PublicId, "", path, linked.Sha256, linked.UpdatedAt,
                    linked.Description, "");
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"模特妆发：来源风格妆发下载失败：{error.Message}"); }
        }
        // The last fallbacks are local caches: first the source style's cached makeup, then
        // anything cached under the public id. The full order is snapshot board, source board,
        // source cache, public-id cache.
        if (sourceStyle is not null && StyleMakeupStore.Get(sourceStyle.StyleId) is { } cachedSource) return cachedSource;
        return StyleMakeupStore.Get(style.PublicId);
    }

    /// <summary>解析用户选的风格来源为生成参考；私有有照片时随机取一张，公共缓存缺失时回退其封面/快照。</summary>
    public static async Task<StyleShootReference> ResolveAsync(
        CloudStyleLibraryClient client,
        StyleShootSelection selection,
        CancellationToken cancellationToken)
    {
        // Face-masked copies of references are written into this cache folder under the app root.
        var hiddenReferenceDirectory = Path.Combine(AppPaths.RootDirectory, "cache", "style-reference-face-blur");
        // With neither source present, a reference is captured from only the selection's id and
        // name. Every evidence path is empty or null, and true is passed in the position that the
        // other branches fill with the headless flag.
        if (selection.Private is null && selection.Public is null)
        {
            Services.Logger.Write("风格拍摄：没有可用的风格来源，按目标商品兜底。");
            return new StyleShootReference(PhotoStyleReference.CaptureSingle(selection.StyleId, selection.Name), "",
                null, null, null, null, null, true, null, "", null, null, null, null, null, null, false);
        }

        // IsPublic decides the branch, but the snapshot itself must still be present or the next
        // statement throws.
        if (selection.IsPublic)
        {
            var style = selection.Public
                ?? throw new InvalidOperationException("公共风格快照不可用。");
            // A refresh is attempted only when the snapshot lacks grooming. Admins read the
            // management list and other users read the public list. The refreshed entry, matched
            // by PublicId, replaces the snapshot only if it actually carries grooming; a failure
            // keeps the original snapshot.
            if (style.Grooming is null)
            {
                try
                {
                    var publishedStyles = CloudAdmin.IsSignedInAsAdmin(Services.Settings)
                        ? await client.PublicManageAsync(cancellationToken)
                        : await client.PublicListAsync(cancellationToken);
                    if (publishedStyles.FirstOrDefault(item => item.PublicId == style.PublicId) is { Grooming: not null } refreshedStyle)
                    {
                        style = refreshedStyle;
                        Services.Logger.Write($"风格拍摄：已刷新公共风格快照的固定妆发（{style.DisplayTitle}）。");
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception error)
                {
                    Services.Logger.Write($"风格拍摄：公共风格快照刷新失败（{style.DisplayTitle}）：{error.Message}");
                }
            }
            // The style reference is a random variant first, then the fixed reference, with false
            // passed to PublicReferenceAsync. If both fail it stays an empty string, which later
            // steps treat as having no reference image.
            var publicRawPath = "";
            try
            {
                publicRawPath = await client.PublicReferenceVariantAsync(style, cancellationToken);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception failure)
            {
                Services.Logger.Write($"公共风格随机参考读取失败（{style.DisplayTitle}）：{failure.Message}；回退固定参考。");
                try
                {
                    publicRawPath = await client.PublicReferenceAsync(style, false, cancellationToken);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception fallbackFailure)
                {
                    Services.Logger.Write($"公共风格参考不可用（{style.DisplayTitle}），按目标商品兜底：{fallbackFailure.Message}");
                }
            }

            // Backgrounds the user picked are used as given. Only when none were picked is the
            // published set fetched, and its active entry, or else its first entry, is used.
            var backgrounds = selection.SelectedBackgrounds;
            if (backgrounds.Count == 0)
            {
                try
                {
                    var backgroundSet = await client.PublicBackgroundsAsync(style, cancellationToken);
                    var active = backgroundSet.FirstOrDefault(background => background.Active) ?? backgroundSet.FirstOrDefault();
                    if (active is not null) backgrounds = [active];
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"公共风格背景列表读取失败（{style.DisplayTitle}），按发布快照：{failure.Message}");
                }
            }
            // Each chosen background is downloaded and kept once, ignoring case. A failure for one
            // background is logged and does not stop the others.
            var backgroundPaths = new List<string>();
            foreach (var background in backgrounds)
            {
                try
                {
                    var path = await client.PublicBackgroundAsync(style, background, false, cancellationToken);
                    if (!string.IsNullOrWhiteSpace(path) && !backgroundPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
                        backgroundPaths.Add(path);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"公共风格所选背景读取失败（{style.DisplayTitle}）：{failure.Message}");
                }
            }
            // When nothing downloaded and the snapshot has a default background, that default is
            // fetched as a last try.
            if (backgroundPaths.Count == 0 && style.Background is not null)
            {
                try
                {
                    var path = await client.PublicBackgroundAsync(style, cancellationToken: cancellationToken);
                    if (!string.IsNullOrWhiteSpace(path)) backgroundPaths.Add(path);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"公共风格背景读取失败（{style.DisplayTitle}），回退封面：{failure.Message}");
                }
            }
            // The first background path serves both as the returned first background and as the
            // cover fallback.
            var firstBackgroundPath = backgroundPaths.FirstOrDefault();
            var coverPath = "";
            try
            {
                coverPath = await client.PublicCoverAsync(style, cancellationToken: cancellationToken);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception failure)
            {
                Services.Logger.Write($"公共风格封面读取失败（{style.DisplayTitle}）：{failure.Message}");
            }
            // A blank cover falls back to the first background, or to an empty string when there
            // is none.
            if (string.IsNullOrWhiteSpace(coverPath)) coverPath = firstBackgroundPath ?? "";
            // A missing brief is tolerated; the reference is then captured without one.
            StylePhotoBrief? brief = null;
            try
            {
                var publicBriefResult = await client.PublicPhotoBriefAsync(style, cancellationToken);
                brief = publicBriefResult.Brief;
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception failure)
            {
                Services.Logger.Write($"公共风格摘要不可用（{style.DisplayTitle}），按目标商品兜底：{failure.Message}");
            }
            // The reference is captured with the brief as downloaded, together with companion
            // bindings from the snapshot. The merged brief below feeds the capture-look, headless
            // and brief-text steps.
            var publicReference = PhotoStyleReference.CaptureSingle(selection.StyleId, selection.Name, true, brief,
                bindings: StyleCompanionBinding.ItemsFromPublic(style.Companions));
            // The source style supplies the hero photos, ranked photos, body profile and makeup
            // that a snapshot may not carry itself.
            StyleLibraryStyle? sourceStyle = null;
            if (!string.IsNullOrWhiteSpace(style.SourceStyleId))
            {
                try { sourceStyle = await client.GetAsync(style.SourceStyleId, cancellationToken); }
                catch (OperationCanceledException) { throw; }
                catch (Exception error) { Services.Logger.Write($"风格拍摄：公共风格源读取失败（{style.DisplayTitle}）：{error.Message}"); }
            }
            // When there is no source style, default(JsonElement) is passed as the analysis.
            brief = MergeLegacyTraits(brief, sourceStyle?.Analysis ?? default);
            StyleLibraryPhoto? publicHero = sourceStyle is null ? null : StyleHeroPhoto.Manual(sourceStyle);
            var publicHalf = sourceStyle is null ? null : StyleHeroPhoto.ManualHalfBody(sourceStyle);
            StyleLibraryPhoto? sameSourceHero = null;
            // A manual full-body hero from the source style replaces the random or fixed reference
            // only if its file exists on disk. sameSourceHero then marks it, which later skips the
            // separate body image and the headless check.
            if (sourceStyle is not null && publicHero is not null)
            {
                try
                {
                    var heroPath = await client.PhotoAsync(sourceStyle.StyleId, publicHero, false, cancellationToken);
                    if (!string.IsNullOrWhiteSpace(heroPath) && File.Exists(heroPath))
                    {
                        sameSourceHero = publicHero;
                        publicRawPath = heroPath;
                        Services.Logger.Write(
                            $"风格拍摄：公共风格使用手动全身 Hero 作为风格参考（{Path.GetFileName(heroPath)}）。");
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"风格拍摄：公共风格 Hero 读取失败（{style.DisplayTitle}）：{failure.Message}");
                }
            }
            // The half-body crop path defaults to the style reference and becomes trusted only
            // when a manual half-body hero file is present.
            var publicHalfBodyPath = publicRawPath;
            var publicHalfHeroTrusted = false;
            if (sourceStyle is not null && publicHalf is not null)
            {
                try
                {
                    // When the half-body hero is the same photo as the full-body hero, the path
                    // already downloaded is reused instead of being fetched again.
                    var heroHalfPath = publicHalf.PhotoId == sameSourceHero?.PhotoId
                        ? publicRawPath
                        : await client.PhotoAsync(sourceStyle.StyleId, publicHalf, false, cancellationToken);
                    if (!string.IsNullOrWhiteSpace(heroHalfPath) && File.Exists(heroHalfPath))
                    {
                        publicHalfBodyPath = heroHalfPath;
                        publicHalfHeroTrusted = true;
                        Services.Logger.Write(
                            $"风格拍摄：公共风格手动半身 Hero 作为半身裁切权威（{Path.GetFileName(heroHalfPath)}），不替代风格参考。");
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"风格拍摄：公共风格半身 Hero 读取失败（{style.DisplayTitle}）：{failure.Message}");
                }
            }
            // A hidden face-masked copy is prepared only when a style reference exists; otherwise
            // the hidden path is empty.
            var hiddenPublicRawPath = string.IsNullOrWhiteSpace(publicRawPath)
                ? ""
                : await PrepareHiddenReferenceAsync(publicRawPath, hiddenReferenceDirectory, cancellationToken);
            string? actionHeroRaw = null, phoneWitnessPath = null;
            StyleLibraryPhoto? actionHeroPhoto = null;
            CaptureLook? publicActionCaptureLook = null;
            // A single try block covers the action hero, the capture look and the phone witness. A
            // failed hero download therefore also leaves the capture look and phone witness unset.
            if (sourceStyle is not null && sourceStyle.Photos.Count > 0)
            {
                try
                {
                    // The first id in the full-body ranking, which is given the representative
                    // ids, becomes the action hero.
                    var rankedHero = BoardStyleAnchor.FullBodyPhotoIds(sourceStyle.Photos,
                        sourceStyle.RepresentativePhotoIds?.ToArray());
                    var heroWitness = rankedHero.Count > 0
                        ? sourceStyle.Photos.FirstOrDefault(item => item.PhotoId == rankedHero[0])
                        : null;
                    if (heroWitness is not null)
                    {
                        actionHeroPhoto = heroWitness;
                        actionHeroRaw = await client.PhotoAsync(
                            sourceStyle.StyleId, heroWitness, cancellationToken: cancellationToken);
                    }
                    // The phone witness is the first source photo whose summary contains any of
                    // these cues. It is downloaded only when the resolved capture look counts as a
                    // phone capture.
                    var phoneCues = new[] { "自拍", "对镜", "手机", "试衣间", "浴室", "网红", "博主", "咖啡", "3/4", "半身", "街拍" };
                    var sourcePhotoTexts = sourceStyle.Photos.Select(item => item.Summary ?? "").ToArray();
                    // The capture look is resolved from the brief's camera signature, all source
                    // photo summaries, and the brief's photography text or else the snapshot
                    // summary.
                    publicActionCaptureLook = CaptureLookPolicy.Resolve(
                        brief?.CameraSignature, sourcePhotoTexts, brief?.Photography ?? style.Summary);
                    var phone = sourceStyle.Photos.FirstOrDefault(photoItem => phoneCues.Any(cue =>
                        (photoItem.Summary ?? "").Contains(cue, StringComparison.OrdinalIgnoreCase)));
                    if (phone is not null && CaptureLookPolicy.IsPhoneCapture(publicActionCaptureLook))
                    {
                        phoneWitnessPath = await client.PhotoAsync(
                            sourceStyle.StyleId, phone, cancellationToken: cancellationToken);
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"风格拍摄：公共风格源证据读取失败（{style.DisplayTitle}）：{failure.Message}");
                }
            }
            // Without a source style, the evidence list is just the reference path, which may be
            // empty. With one, the reference, action hero and phone witness are filtered and
            // topped up to five from cue-matching photos.
            IReadOnlyList<string> publicActionEvidencePaths = sourceStyle is null ? [publicRawPath]
                : await CollectActionEvidenceAsync(client, sourceStyle,
                    new[] { publicRawPath, actionHeroRaw, phoneWitnessPath }, cancellationToken);
            // Makeup from the source style is synced and then read from the local store if the
            // sync returned nothing or failed. It is only consulted below when no grooming board
            // is downloaded.
            StyleMakeupAsset? publicMakeup = null;
            if (sourceStyle is not null)
            {
                try { publicMakeup = await StyleMakeupStore.SyncAsync(client, sourceStyle, Services.Logger.Write, cancellationToken); }
                catch (OperationCanceledException) { throw; }
                catch (Exception failure)
                {
                    Services.Logger.Write($"风格拍摄：来源私人风格妆发同步失败（{sourceStyle.Name}）：{failure.Message}");
                }
                publicMakeup ??= StyleMakeupStore.Get(sourceStyle.StyleId);
            }
            // Grooming priority: the snapshot hash, then the source style's 64-character hash,
            // then the source's synced or cached makeup, then the cache under the public id.
            string? publicGrooming = null, publicGroomingDescription = null;
            var directGrooming = style.Grooming?.Sha256;
            var directGroomingMime = style.Grooming?.Mime;
            var directGroomingDescription = style.Grooming?.Description;
            // The snapshot hash is only tested for blankness here. The 64-length check below
            // decides whether any hash is downloaded at all.
            if (string.IsNullOrWhiteSpace(directGrooming))
            {
                var sourceGrooming = sourceStyle?.Grooming;
                if (sourceGrooming?.Sha256?.Length == 64)
                {
                    directGrooming = sourceGrooming.Sha256;
                    directGroomingMime = sourceGrooming.Mime;
                    directGroomingDescription = sourceGrooming.Description;
                    Services.Logger.Write(
                        $"风格拍摄：公共风格 {style.DisplayTitle} 的快照没有妆发，使用来源风格 {sourceStyle!.Name} 的固定妆发。");
                }
            }
            // Both snapshot and source hashes are fetched under the public id, so the board is
            // cached against the snapshot.
            if (directGrooming?.Length == 64)
            {
                try
                {
                    publicGrooming = await client.PublicGroomingBoardAsync(style.PublicId, directGrooming,
                        directGroomingMime ?? "", cancellationToken: cancellationToken);
                    publicGroomingDescription = directGroomingDescription;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception error)
                {
                    Services.Logger.Write($"风格拍摄：公共风格妆发下载失败（{style.DisplayTitle}）：{error.Message}");
                }
            }
            // Local source makeup is used only when no board was downloaded.
            if (string.IsNullOrWhiteSpace(publicGrooming) && publicMakeup is not null)
            {
                publicGrooming = publicMakeup.Path;
                publicGroomingDescription = publicMakeup.Description;
                Services.Logger.Write(
                    $"风格拍摄：公共风格 {style.DisplayTitle} 使用来源私人风格 {(sourceStyle?.Name ?? style.SourceStyleId)} 的本地固定妆发。");
            }
            // The cache under the public id is the last resort; grooming can still end up null.
            if (string.IsNullOrWhiteSpace(publicGrooming))
            {
                var cachedPublicMakeup = StyleMakeupStore.Get(style.PublicId);
                publicGrooming = cachedPublicMakeup?.Path;
                publicGroomingDescription = cachedPublicMakeup?.Description;
            }
            // The body asset stays null whenever the style reference or nothing should represent
            // the body, so no separate body image is sent.
            string? publicBodyAsset = null;
            // 手动 Hero 视为独立确认过的身体参考，优先于一切自动候选判定（风格-写实模板行为）。
            if (sameSourceHero is not null)
            {
                Services.Logger.Write(
                    "风格拍摄：身体参考沿用同一张手动 Hero，不再另选全身图，也不重复发送 body 图。");
            }
            else if (sourceStyle is not null && sourceStyle.Photos.Count > 0)
            {
                // With no manual hero, a body source is chosen from the source photos with no
                // representative ids. Only a FullBody result yields a candidate, which is then
                // mapped back to its photo by PhotoId.
                var bodySelection = BodyReferenceSelector.Select(BodyReferenceSelector.FromStylePhotos(
                    sourceStyle.Photos, null));
                BodyReferenceCandidate? publicBodyCandidate = bodySelection.Kind == BodyReferenceKind.FullBody
                    ? bodySelection.Candidate : null;
                var publicBodySource = publicBodyCandidate is null ? null
                    : sourceStyle.Photos.FirstOrDefault(item => item.PhotoId == publicBodyCandidate.PhotoId);
                if (bodySelection.Kind == BodyReferenceKind.Headless)
                {
                    Services.Logger.Write($"风格拍摄：公共风格参考没有人物（{bodySelection.Reason}），身体使用默认成人兜底。");
                }
                else if (publicBodySource is null)
                {
                    Services.Logger.Write($"风格拍摄：公共风格没有通过准入的全身源图（{bodySelection.Reason}），身体沿用风格参考人物，不额外发送 body 图。");
                }
                else if (publicBodySource.PhotoId == actionHeroPhoto?.PhotoId && actionHeroRaw is not null)
                {
                    publicBodyAsset = actionHeroRaw;
                    Services.Logger.Write(
                        $"风格拍摄：身体参考使用通过准入的全身源图（{Path.GetFileName(actionHeroRaw)}）。");
                }
                else
                {
                    // This download is not wrapped in a try, so an error from it propagates to the
                    // caller.
                    publicBodyAsset = await client.PhotoAsync(
                        sourceStyle.StyleId, publicBodySource, cancellationToken: cancellationToken);
                    Services.Logger.Write(
                        $"风格拍摄：身体参考使用通过准入的全身源图（{Path.GetFileName(publicBodyAsset)}）。");
                }
            }
            else
            {
                Services.Logger.Write("风格拍摄：公共风格读不到源图分类，无法确认全身；身体沿用风格参考人物，不额外发送 body 图。");
            }
            // The headless check runs only without a manual hero, so the hero text passed to it is
            // always empty when it is evaluated.
            var publicHeroText = sameSourceHero?.Summary ?? "";
            var headlessReferenceForBody = sameSourceHero is null && StyleHeadlessPolicy.LooksHeadlessForReference(
                [style.DisplayTitle, BriefText(brief), style.Summary],
                sourceStyle?.Photos.Select(item => item.Summary).ToArray(),
                publicHeroText);
            if (headlessReferenceForBody)
                Services.Logger.Write($"风格拍摄：公共摄影参考按无头/商品裁切处理（{Path.GetFileName(publicRawPath)}）。");

            // Body metrics come from the snapshot profile, then the source profile. Only if both
            // are missing are they inferred from the reference image, on a thread-pool task.
            var bodyMetrics = style.BodyProfile?.ToMetrics() ?? sourceStyle?.BodyProfile?.ToMetrics();
            if (bodyMetrics is null && !string.IsNullOrWhiteSpace(publicRawPath))
            {
                bodyMetrics = await Task.Run(() => BodyProfileStore.Resolve(publicRawPath, null), cancellationToken);
            }
            // The action hero is the ranked full-body photo unless a manual hero exists, and it
            // falls back to the reference. The phone witness also falls back to the reference.
            // With no backgrounds, the label comes from the snapshot's background type alone:
            // studio_white gives the white-studio label and an unknown type gives an empty string.
            return new StyleShootReference(
                publicReference,
                hiddenPublicRawPath,
                coverPath,
                firstBackgroundPath,
                sameSourceHero is null ? actionHeroRaw ?? publicRawPath : publicRawPath,
                phoneWitnessPath ?? publicRawPath,
                publicActionCaptureLook,
                headlessReferenceForBody,
                publicActionEvidencePaths,
                backgrounds.Count > 0 ? BackgroundLabel(backgrounds, style.Background?.Type) : BackgroundLabel((StyleBackground?)null, style.Background?.Type),
                publicGrooming, publicGroomingDescription,
                backgroundPaths, publicBodyAsset, bodyMetrics,
                publicHalfBodyPath, publicHalfHeroTrusted);
        }

        // The private branch requires the private snapshot; it throws when Private is null.
        var savedStyle = selection.Private
            ?? throw new InvalidOperationException("私有风格快照不可用。");
        // The style is refetched to pick up current photos, backgrounds and heroes. A failure
        // keeps the saved snapshot.
        var style2 = savedStyle;
        try
        {
            style2 = await client.GetAsync(style2.StyleId, cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception error)
        {
            Services.Logger.Write($"私有风格选择：刷新背景失败（{style2.Name}）：{error.Message}");
        }
        // With no photos, a brief-only reference is returned. The brief comes from the lightweight
        // analysis, else from a summary-only brief, else it is null, and legacy traits are merged
        // in.
        if (style2.Photos.Count == 0)
        {
            Services.Logger.Write($"风格拍摄：{style2.Name} 没有可用照片，按目标商品兜底。");
            var lightweightBrief = StyleLightweightPresentation.Current(style2)?.Analysis;
            StylePhotoBrief? briefless = lightweightBrief is not null ? StylePhotoBrief.From(lightweightBrief)
                : string.IsNullOrWhiteSpace(style2.Summary) ? null
                : new StylePhotoBrief(style2.Summary, null, null, "", "", null, null, null, "", null, null, "", 0, 0);
            briefless = MergeLegacyTraits(briefless, style2.Analysis);
            var briefedReference = PhotoStyleReference.CaptureSingle(style2.StyleId, style2.Name, false, briefless, false,
                bindings: StyleCompanionBinding.ItemsFromStyle(style2));
            return new StyleShootReference(briefedReference, "",
                null, null, null, null, null, true, null, "", null, null, null, null, null, null, false);
        }

        // Random choices are limited to representative photos when any exist.
        var representativeIds = StyleHeroPhoto.Ids(style2).ToHashSet(StringComparer.Ordinal);
        var choices = representativeIds.Count > 0
            ? [.. style2.Photos.Where(photo => representativeIds.Contains(photo.PhotoId))]
            : style2.Photos.ToArray();
        // When representative ids match no current photo, all photos become choices again, so the
        // random index below always has a non-empty array.
        if (choices.Length == 0) choices = style2.Photos.ToArray();
        // 风格-写实模板：auto 身体候选只是建议，必须由管理端把它升格为手动 Hero/半身 Hero
        // 才会采用。
        var candidate = StyleHeroPhoto.Manual(style2) ?? choices[Random.Shared.Next(choices.Length)];
        // The candidate is the manual hero or a random representative. Its download below is not
        // wrapped in a try, so a failure ends ResolveAsync.
        var manualHalfBody = StyleHeroPhoto.ManualHalfBody(style2);
        var rawPath = await client.PhotoAsync(style2.StyleId, candidate, false, cancellationToken);
        var bodyReferencePath = rawPath;
        var manualHalfHeroTrusted = false;
        // The manual half-body hero overrides only the half-body crop path, not the style
        // reference. It is trusted only when its file exists, and it reuses rawPath when it is the
        // same photo as the candidate.
        if (manualHalfBody is not null)
        {
            try
            {
                var halfPath = manualHalfBody.PhotoId == candidate.PhotoId ? rawPath
                    : await client.PhotoAsync(style2.StyleId, manualHalfBody, false, cancellationToken);
                if (!string.IsNullOrWhiteSpace(halfPath) && File.Exists(halfPath))
                {
                    bodyReferencePath = halfPath;
                    manualHalfHeroTrusted = true;
                    Services.Logger.Write(
                        $"风格拍摄：手动半身 Hero 作为半身裁切权威（{Path.GetFileName(halfPath)}），不替代风格参考。");
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception failure)
            {
                Services.Logger.Write($"风格拍摄：半身 Hero 读取失败（{style2.Name}）：{failure.Message}");
            }
        }
        // The hidden copy always exists here, because rawPath was downloaded above.
        var hiddenRawPath = await PrepareHiddenReferenceAsync(rawPath, hiddenReferenceDirectory, cancellationToken);
        // Requested backgrounds are matched against the refreshed style, so stale selections drop
        // out.
        var selectedBackgrounds = ResolveSelectedBackgrounds(style2, selection.SelectedBackgrounds);
        var privatePreview = await ResolvePrivatePreviewAsync(client, style2, selectedBackgrounds, cancellationToken);
        var privateCoverPath = privatePreview.Cover;
        var privateBackgroundPaths = privatePreview.Backgrounds;
        var privateFirstBackgroundPath = privateBackgroundPaths.FirstOrDefault();
        // The brief is built with the same precedence as in the no-photo case above.
        var lightweight = StyleLightweightPresentation.Current(style2)?.Analysis;
        StylePhotoBrief? briefResult = lightweight is not null ? StylePhotoBrief.From(lightweight)
            : string.IsNullOrWhiteSpace(style2.Summary) ? null
            : new StylePhotoBrief(style2.Summary, null, null, "", "", null, null, null, "", null, null, "", 0, 0);
        briefResult = MergeLegacyTraits(briefResult, style2.Analysis);
        var reference = PhotoStyleReference.CaptureSingle(style2.StyleId, style2.Name, false, briefResult, false,
            bindings: StyleCompanionBinding.ItemsFromStyle(style2));
        string? heroActionRaw = null, phoneWitness = null;
        StyleLibraryPhoto? heroPhoto = null;
        CaptureLook? privateActionCaptureLook = null;
        try
        {
            // The action hero is the manual hero, or else the top-ranked full-body photo. If it is
            // the candidate, rawPath is reused instead of downloading again.
            var ranked = BoardStyleAnchor.FullBodyPhotoIds(style2.Photos, representativeIds.ToArray());
            heroPhoto = StyleHeroPhoto.Manual(style2) ?? (ranked.Count > 0
                ? style2.Photos.FirstOrDefault(item => item.PhotoId == ranked[0]) : null);
            if (heroPhoto is not null)
            {
                heroActionRaw = heroPhoto.PhotoId == candidate.PhotoId
                    ? rawPath
                    : await client.PhotoAsync(style2.StyleId, heroPhoto, cancellationToken: cancellationToken);
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception failure)
        {
            Services.Logger.Write($"风格拍摄：读取全身参考失败（{style2.Name}）：{failure.Message}");
        }
        string? bodyAssetCandidate = null;
        // A manual hero already serves as the style reference, so no separate body image is
        // picked.
        if (StyleHeroPhoto.Manual(style2) is not null)
        {
            Services.Logger.Write(
                "风格拍摄：身体参考使用手动 Hero（与风格参考同一张），不再另选全身图，也不重复发送 body 图。");
        }
        else
        {
            // Unlike the public branch, selection here is given the representative ids.
            var bodySelection = BodyReferenceSelector.Select(BodyReferenceSelector.FromStylePhotos(
                style2.Photos, [.. representativeIds]));
            BodyReferenceCandidate? bodyCandidate = bodySelection.Kind == BodyReferenceKind.FullBody
                ? bodySelection.Candidate : null;
            var bodySource = bodyCandidate is null ? null
                : style2.Photos.FirstOrDefault(item => item.PhotoId == bodyCandidate.PhotoId);
            if (bodySelection.Kind == BodyReferenceKind.Headless)
            {
                Services.Logger.Write($"风格拍摄：参考图没有人物（{bodySelection.Reason}），身体使用默认成人兜底。");
            }
            else if (bodySource is null)
            {
                Services.Logger.Write($"风格拍摄：没有通过准入的全身源图（{bodySelection.Reason}），身体沿用风格参考人物，不额外发送 body 图。");
            }
            else if (bodySource.PhotoId == candidate.PhotoId)
            {
                Services.Logger.Write("风格拍摄：身体参考与风格参考同源，只发送一张图（同源去重）。");
            }
            else if (bodySource.PhotoId == heroPhoto?.PhotoId && heroActionRaw is not null)
            {
                bodyAssetCandidate = heroActionRaw;
                Services.Logger.Write($"风格拍摄：身体参考使用通过准入的全身源图（{Path.GetFileName(bodyAssetCandidate)}）。");
            }
            else
            {
                bodyAssetCandidate = await client.PhotoAsync(style2.StyleId, bodySource, cancellationToken: cancellationToken);
                Services.Logger.Write($"风格拍摄：身体参考使用通过准入的全身源图（{Path.GetFileName(bodyAssetCandidate)}）。");
            }
        }

        // The capture look uses every photo summary, the brief's camera signature, and the
        // photography text or else the style summary.
        var cues = style2.Photos.Select(photoItem => photoItem.Summary ?? "").ToArray();
        privateActionCaptureLook = CaptureLookPolicy.Resolve(briefResult?.CameraSignature, cues,
                    briefResult?.Photography ?? style2.Summary);
        try
        {
            // The private cue list has two more platform words than the public one. The witness
            // reuses rawPath when the matching photo is the candidate.
            var phoneCues = new[] { "自拍", "对镜", "手机", "试衣间", "浴室", "网红", "博主", "咖啡", "3/4", "半身", "街拍", "instagram", "tiktok" };
            var phone = style2.Photos.FirstOrDefault(photoItem => phoneCues.Any(cue =>
                (photoItem.Summary ?? "").Contains(cue, StringComparison.OrdinalIgnoreCase)));
            if (phone is not null && CaptureLookPolicy.IsPhoneCapture(privateActionCaptureLook))
            {
                phoneWitness = phone.PhotoId == candidate.PhotoId
                    ? rawPath
                    : await client.PhotoAsync(style2.StyleId, phone, cancellationToken: cancellationToken);
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception failure)
        {
            Services.Logger.Write($"风格拍摄：读取手机拍摄证据失败（{style2.Name}）：{failure.Message}");
        }

        // The evidence starts from the reference, action hero and phone witness, with null and
        // missing entries dropped, and is topped up to five.
        var actionEvidencePaths = await CollectActionEvidenceAsync(client, style2,
            new[] { rawPath, heroActionRaw, phoneWitness }, cancellationToken);
        // Sync failures are logged in full and the locally stored makeup is read regardless.
        try
        {
            await StyleMakeupStore.SyncAsync(client, style2, Services.Logger.Write, cancellationToken);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception failure) { Services.Logger.Write($"风格拍摄：妆发云端同步失败（继续用本地）：{failure}"); }
        var savedMakeup = StyleMakeupStore.Get(style2.StyleId);
        // The headless check runs only without a manual hero and uses the randomly chosen
        // candidate's summary as hero text.
        var styleHeadless = StyleHeroPhoto.Manual(style2) is null && StyleHeadlessPolicy.LooksHeadlessForReference(
            [style2.Name, BriefText(briefResult), style2.Summary],
            style2.Photos.Select(photoItem => photoItem.Summary).ToArray(),
            candidate.Summary);
        if (styleHeadless)
            Services.Logger.Write($"风格拍摄：摄影参考按无头/商品裁切处理（{Path.GetFileName(rawPath)}）。");
        // Metrics come from the style's body profile, otherwise they are inferred from rawPath on
        // a thread-pool task.
        var privateBodyMetrics = style2.BodyProfile?.ToMetrics();
        if (privateBodyMetrics is null)
        {
            privateBodyMetrics = await Task.Run(() => BodyProfileStore.Resolve(rawPath, null), cancellationToken);
        }
        // The action hero and phone witness fall back to rawPath. The label comes from the
        // resolved background list, and the half-body path is the manual half hero or rawPath.
        return new StyleShootReference(reference, hiddenRawPath, privateCoverPath, privateFirstBackgroundPath, heroActionRaw ?? rawPath,
            phoneWitness ?? rawPath, privateActionCaptureLook, styleHeadless, actionEvidencePaths,
            BackgroundLabel(selectedBackgrounds), savedMakeup?.Path, savedMakeup?.Description,
            privateBackgroundPaths, bodyAssetCandidate, privateBodyMetrics,
            bodyReferencePath, manualHalfHeroTrusted);
    }

    private static async Task<string> PrepareHiddenReferenceAsync(
        string rawPath,
        string directory,
        CancellationToken cancellationToken)
    {
        // Face masking runs on the thread pool. The returned path may equal rawPath, in which case
        // no masked copy was made.
        var prepared = await Task.Run(() => StyleReferenceFaceBlur.PrepareHeadSafe(rawPath, directory, Services.Logger.Write, true, true),
            cancellationToken).ConfigureAwait(false);
        // Logging happens only when a different path came back, which is taken as a masked copy
        // having been written.
        if (!string.Equals(prepared, rawPath, StringComparison.OrdinalIgnoreCase))
            Services.Logger.Write($"风格拍摄：隐藏参考五官已不透明遮盖（保留头发、头型、构图、身体与背景）（{Path.GetFileName(rawPath)}）。");
        return prepared;
    }

    private static IReadOnlyList<StyleBackground> ResolveSelectedBackgrounds(
        StyleLibraryStyle style,
        IReadOnlyList<StyleBackground> requested)
    {
        // Requests are matched by BackgroundId with an ordinal comparison against the style's
        // list, or else against the legacy single Background. Output follows request order with
        // duplicate ids removed; for example, requests [B, X, B] where only B exists give [B].
        var available = style.Backgrounds ?? Array.Empty<StyleBackground>();
        var selected = new List<StyleBackground>();
        void add(StyleBackground? background)
        {
            if (background is null || selected.Any(item => string.Equals(item.BackgroundId, background.BackgroundId, StringComparison.Ordinal)))
                return;
            selected.Add(background);
        }
        foreach (var request in requested ?? Array.Empty<StyleBackground>())
        {
            var match = available.FirstOrDefault(background => string.Equals(background.BackgroundId, request.BackgroundId, StringComparison.Ordinal));
            if (match is not null) add(match);
            else if (style.Background is { } legacy && string.Equals(legacy.BackgroundId, request.BackgroundId, StringComparison.Ordinal))
                add(legacy);
        }
        // When nothing matched, the legacy background, then the active one, then the first
        // available is used. A style with none of these yields an empty list.
        if (selected.Count == 0) add(style.Background ?? available.FirstOrDefault(background => background.Active) ?? available.FirstOrDefault());
        return selected;
    }

    private static async Task<(string? Cover, IReadOnlyList<string> Backgrounds)> ResolvePrivatePreviewAsync(
        CloudStyleLibraryClient client,
        StyleLibraryStyle style,
        IReadOnlyList<StyleBackground> selectedBackgrounds,
        CancellationToken cancellationToken)
    {
        var backgroundPaths = new List<string>();
        foreach (var background in selectedBackgrounds)
        {
            // Backgrounds without a hash are skipped and never downloaded.
            if (string.IsNullOrWhiteSpace(background.Sha256)) continue;
            try
            {
                var path = await client.BackgroundAsync(style.StyleId, background, cancellationToken);
                if (!string.IsNullOrWhiteSpace(path) && !backgroundPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
                    backgroundPaths.Add(path);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"私有风格背景读取失败（{style.Name}）：{error.Message}"); }
        }
        var firstBackgroundPath = backgroundPaths.FirstOrDefault();
        // Cover priority: the cover download, then the first background, then the first photo with
        // true passed, then null. A failed cover download falls through to the next source instead
        // of returning.
        if (style.Cover is { } cover && !string.IsNullOrWhiteSpace(cover.Sha256))
        {
            try
            {
                var path = await client.CoverAsync(style.StyleId, cover, cancellationToken);
                return (path, backgroundPaths);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception error) { Services.Logger.Write($"私有风格封面读取失败（{style.Name}）：{error.Message}"); }
        }
        if (!string.IsNullOrWhiteSpace(firstBackgroundPath))
        {
            Services.Logger.Write($"私有风格「{style.Name}」没有封面，界面显示所选背景。");
            return (firstBackgroundPath, backgroundPaths);
        }
        // With no photos and no cover or background, the cover is null but the downloaded
        // background paths are still returned.
        if (style.Photos.Count == 0) return (null, backgroundPaths);
        try
        {
            Services.Logger.Write($"私有风格「{style.Name}」没有背景/封面，界面显示首图；生成仍使用隐藏随机参考。");
            var path = await client.PhotoAsync(style.StyleId, style.Photos[0], true, cancellationToken);
            return (path, backgroundPaths);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception error)
        {
            Services.Logger.Write($"私有风格首图读取失败（{style.Name}）：{error.Message}");
            return (null, backgroundPaths);
        }
    }

    private static StylePhotoBrief? MergeLegacyTraits(StylePhotoBrief? brief, JsonElement analysis)
    {
        // Traits are filled only when a brief exists and has none. Existing traits are never
        // overwritten, and a null brief stays null.
        if (brief is null || (brief.Traits?.Count ?? 0) > 0) return brief;
        var traits = StylePhotoBrief.TraitsFromAnalysis(analysis);
        // For example, a brief with no traits and an analysis yielding two traits returns a copy
        // carrying those two; an analysis yielding none returns the brief unchanged.
        return traits.Count == 0 ? brief : brief with { Traits = traits };
    }
}
