using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Interop;
using System.Runtime.InteropServices;
using System.Text.Json;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using UiColor = Windows.UI.Color;
using UiRect = Windows.Foundation.Rect;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
    async System.Threading.Tasks.Task ShowDetail()
    {
        var style = _selected;
        if (style is null || _client is null) return;
        // Outfits and card previews are released before the detail view is built, so the list and
        // the detail view never hold their images at the same time.
        ReleaseGeneratedOutfits();
        ReleaseCardPreviews(true);
        UpdateLibraryCounts();
        // Each render takes a new version number. Any await in this method or in the handlers it
        // builds is followed by a check against _detailVersion, so a newer selection wins and an
        // older render stops without touching the page.
        var version = ++_detailVersion;
        // Every handler built below captures this one lifetime token, so closing the page cancels
        // all of them together.
        var ct = _lifetime.Token;
        var submission = await AnalysisJournal.ReadAsync(style.StyleId, ct);
        _hasAnalysisSubmission = submission is not null;
        // The journal read may finish after the page lifetime has ended. Throwing here keeps the
        // rest of the method from building UI on a page that is closing.
        ct.ThrowIfCancellationRequested();
        CheckSession();
        // The journal read above can finish after the user has picked another style or reopened
        // this one. In that case this render is stale and must leave the page alone.
        if (version != _detailVersion) return;
        Gallery.Visibility = Filters.Visibility = Empty.Visibility = Visibility.Collapsed;
        DetailScroll.Visibility = Visibility.Visible;
        if (Pager is not null) Pager.Visibility = Visibility.Collapsed;
        LegacyStyleNotice.Visibility = Visibility.Collapsed;
        LibraryHeading.Visibility = LibraryTabs.Visibility = Visibility.Collapsed;
        DetailContent.Children.Clear();
        BackToStylesButton.Visibility = Visibility.Visible;
        _detailHeader = new Grid { ColumnSpacing = 20, RowSpacing = 12 };
        _detailHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _detailHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _detailHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _detailHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var title = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        var heading = Text(style.Name, 24);
        heading.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        title.Children.Add(heading);
        title.Children.Add(Text(StyleItemPolicy.Summary(style.ItemPolicy), 12));
        // The status checks run in priority order: the current lightweight summary, then a stale
        // lightweight summary, then legacy extraction, and finally a count of photos that have a
        // non-blank summary.
        var genericAnalyzed = StyleLightweightPresentation.Current(style) is not null
            ? "已完成整组摘要"
            : StyleLightweightPresentation.Applies(style)
                ? "整组摘要待更新"
                : LegacyAnalysis(style)
                    ? "旧版提取 · 建议重新提取"
                    : $"已分析 {style.Photos.Count(p => !string.IsNullOrWhiteSpace(p.Summary))} 张";
        // The background suffix appears only when at least one background exists. "已选当前" is added
        // when an active background is set.
        var backgroundCount = style.Backgrounds is { Count: > 0 } backgrounds
            ? $" · 背景 {backgrounds.Count} 张" + (style.Background is null ? "" : " · 已选当前")
            : "";
        // The extracted-item count includes only photos with status SUCCEEDED, so it can be lower
        // than the photo count.
        title.Children.Add(Text($"{style.Photos.Count} 张参考照片 · {genericAnalyzed} · 已提取搭配品 {style.Photos.Count(p => p.Status == "SUCCEEDED")} 张{backgroundCount}", 12));
        _detailHeader.Children.Add(title);
        // The main photo is the first one with status SUCCEEDED, or else the first photo of any
        // status. It is null only when the style has no photos at all.
        var photo = style.Photos.FirstOrDefault(p => p.Status == "SUCCEEDED") ?? style.Photos.FirstOrDefault();
        // The detail's menu entries act on this render's style and main photo.
        var scope = new PhotoActionScope(this, style, photo, Client, version, ct);
        var actions = _detailActions = new StyleToolbarPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
        var styles = new Button { Content = StyleToolContent("我的风格", Symbol.Back), Style = (Style)Application.Current.Resources["GlassButtonStyle"] };
        styles.Click += OnStylesTab;
        actions.Children.Add(styles);
        _analysisButton = StyleToolButton("提取风格", Symbol.Favorite, () => _ = RunAnalysisAsync(_lifetime.Token), true);
        actions.Children.Add(_analysisButton);
        _applyStyleButton = StyleToolButton("批量搭配", Symbol.Pictures, () => _ = CreateBatchOutfitsAsync(_lifetime.Token));
        actions.Children.Add(_applyStyleButton);
        _matchStyleButton = StyleToolButton("商品匹配分析", Symbol.Find, scope.AnalyzeMatchesRequested);
        actions.Children.Add(_matchStyleButton);
        actions.Children.Add(StyleToolButton("商品匹配报告", Symbol.Document, scope.ShowMatchesRequested));
        actions.Children.Add(StyleToolButton("背景管理", Symbol.Pictures, scope.ShowBackgroundManagementRequested));
        actions.Children.Add(StyleToolButton("固定妆发", Symbol.Contact, scope.ShowMakeupFixRequested));
        actions.Children.Add(StyleToolButton("搭配品设置", Symbol.Setting, () => _ = OpenPoolSettingsAsync()));
        actions.Children.Add(CreateBatchProgressButton(style));
        var actionMenu = new MenuFlyout();
        var editStyle = new MenuFlyoutItem { Text = "编辑风格", Icon = new SymbolIcon(Symbol.Edit) };
        editStyle.Click += async (_, _) =>
        {
            var snapshot = _client;
            var payload = _detailUpdate;
            if (snapshot is null || payload is null) return;
            // The dialog edits payload in place. On Primary the same object becomes the update,
            // and any other result leaves edited null.
            var edited = await new EditStyleDialog(payload) { XamlRoot = XamlRoot }.ShowAsync() == ContentDialogResult.Primary
                ? payload : null;
            // SafeAction checks the session first and shows a failure as 保存风格失败：….
            await SafeAction(async () =>
            {
                if (edited is null) return;
                // The propagation mark is set before the server call. When no result comes back, the
                // mark is cleared again, so it only stays set for an update that returned a result.
                MatchProductPropagationJournal.Mark(EffectiveUserId, payload.Id);
                var updated = await AnalysisRunConflictHandler.ExecuteAsync(client =>
                    client.UpdateStyleLibraryAsync(payload.Id, edited), _client, _selected, ct);
                AnalysisRunConflictHandler.ThrowIfNotCompleted(updated.Outcome);
                if (updated.Result is null) _ = MatchProductPropagationJournal.ClearAsync(EffectiveUserId, payload.Id);
                var result = updated.Result;
                ApplyDetailUpdate(result);
                CheckSession();
                // Any outcome other than Updated means the conflict handler returned newer server data
                // instead of applying this edit. The message says so rather than confirming a save.
                if (updated.Outcome != AnalysisRunConflictOutcome.Updated)
                    ErrorBanner.Success("已返回新结果", "搭配品正在分析，AI 生成期间不会变更风格内容。");
                else
                    ErrorBanner.Success("风格已更新", result?.ProductMatchWarning ?? "名称、描述、类型和顺序已保存。");
            }, "保存风格");
        };
        actionMenu.Items.Add(editStyle);
        var editPhotos = new MenuFlyoutItem { Text = "编辑参考照片", Icon = new SymbolIcon(Symbol.Camera) };
        editPhotos.Click += async (_, _) => await Create(_selected);
        actionMenu.Items.Add(editPhotos);
        // The visibility and cover entry appears only for a signed-in cloud admin. This is checked
        // once per render.
        if (CloudAdmin.IsSignedInAsAdmin(Services.Settings))
        {
            var visibility = new MenuFlyoutItem { Text = "封面与公共风格", Icon = new SymbolIcon(Symbol.Pictures) };
            visibility.Click += async (_, _) => await OpenVisibilityAsync(_lifetime.Token);
            actionMenu.Items.Add(visibility);
        }
        var addAccessories = new MenuFlyoutItem { Text = "上传搭配品", Icon = new SymbolIcon(Symbol.Upload) };
        addAccessories.Click += async (_, _) => await AddAccessoriesAsync(_lifetime.Token);
        actionMenu.Items.Add(addAccessories);
        var orderAccessories = new MenuFlyoutItem { Text = "从公共风格库添加搭配品", Icon = new SymbolIcon(Symbol.Library) };
        orderAccessories.Click += async (_, _) => await OpenPublicAccessoriesAsync();
        actionMenu.Items.Add(orderAccessories);
        var reanalyze = new MenuFlyoutItem { Text = "提取搭配品", Icon = new SymbolIcon(Symbol.Download) };
        reanalyze.Click += async (_, _) => await ReanalyzeAccessoriesAsync();
        actionMenu.Items.Add(reanalyze);
        // The V4 migration entry is offered only when the style's target depth version is exactly
        // 4.
        if (style.AnalysisTargetDepthVersion == 4)
        {
            var migrateLegacy = new MenuFlyoutItem { Text = "旧版详细提取（V4）", Icon = new SymbolIcon(Symbol.Document) };
            migrateLegacy.Click += (_, _) => scope.ExtractFourWithFlag();
            actionMenu.Items.Add(migrateLegacy);
        }
        var legacyJob = new MenuFlyoutItem { Text = "旧批量生成记录", Icon = new SymbolIcon(Symbol.Document) };
        legacyJob.Click += (_, _) => scope.ShowBatchRecordsRequested();
        actionMenu.Items.Add(legacyJob);
        actionMenu.Items.Add(new MenuFlyoutSeparator());
        var delete = new MenuFlyoutItem { Text = "删除风格", Icon = new SymbolIcon(Symbol.Delete), Foreground = (Brush)Application.Current.Resources["DangerOnGlassBrush"] };
        delete.Click += (_, _) => scope.ChangeTrashRequested();
#if false // second copy of 删除风格: the scope's ChangeTrashRequested (StyleLibraryPage.xaml.Runtime.cs) asks before moving the style to the trash
        delete.Click += async (_, _) => await Act(() => Client.DeleteAsync(_selected.StyleId, _lifetime.Token));
#endif
        actionMenu.Items.Add(delete);
        actions.Children.Add(new DropDownButton { Content = StyleToolContent("更多", Symbol.More), Flyout = actionMenu, Style = (Style)Application.Current.Resources["GlassButtonStyle"] });
        // DropDownButton derives from Button, so the "More" menu gets the same 36 px height and
        // padding as the toolbar buttons.
        foreach (var item in actions.Children.OfType<Button>())
        {
            item.MinHeight = item.Height = 36;
            item.FontSize = 14;
            item.Padding = new Thickness(12, 6, 12, 6);
        }
        UpdateAnalysisButton();
        _detailHeader.Children.Add(actions);
        DetailContent.Children.Add(_detailHeader);
        _detailGrid = new Grid { ColumnSpacing = 24, RowSpacing = 20 };
        _detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
        _detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var original = new StackPanel { Spacing = 12 };
        _photoId = photo?.PhotoId;
        _detailOriginal = new Image { Height = 400, Stretch = Stretch.Uniform };
        ToolTipService.SetToolTip(_detailOriginal, "双击查看大图，可拖动和滚轮缩放");
        var viewerOpening = false;
        _detailOriginal.DoubleTapped += scope.OpenOriginal;
        original.Children.Add(new Border
        {
            Child = _detailOriginal,
            Background = (Brush)Application.Current.Resources["SurfaceAccentSoftBrush"],
            CornerRadius = new CornerRadius(10)
        });
        original.Children.Add(Text("参考照片", 12));
        var references = new GridView { SelectionMode = ListViewSelectionMode.None, IsItemClickEnabled = false };
        var detailTasks = new List<Task>();
        foreach (var reference in style.Photos)
        {
            // This is the 1-based position shown to the user. If two entries share a PhotoId, both
            // show the position of the first one.
            var number = style.Photos.ToList().FindIndex(p => p.PhotoId == reference.PhotoId) + 1;
            var preview = new Image { Width = 60, Height = 76, Stretch = Stretch.Uniform };
            var outline = new Button
            {
                Content = preview,
                Padding = new Thickness(4), Margin = new Thickness(0, 0, 8, 8), BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(6),
                BorderBrush = reference.PhotoId == photo?.PhotoId ? (Brush)Application.Current.Resources["BrandAccentBrush"] : new SolidColorBrush(Microsoft.UI.Colors.Transparent)
            };
            var photoNumber = StyleLightweightPresentation.Number(style, reference.PhotoId);
            var label = photoNumber is null
                ? $"照片 {number} · {PhotoStatus(reference)}"
                : $"{photoNumber} · 参考照片 {number}";
            // The hero match is an ordinal, case-sensitive comparison of photo ids.
            if (string.Equals(style.HeroPhotoId, reference.PhotoId, StringComparison.Ordinal)) label = "Hero · " + label;
            AutomationProperties.SetName(outline, label);
            ToolTipService.SetToolTip(outline, label);
            outline.Click += (_, _) => SelectReference(reference);
            references.Items.Add(outline);
            // Each thumbnail load gets this render's version and token. The lambda reads _selected
            // when it runs, not when the card is built.
            detailTasks.Add(LoadDetailImage(preview, () => Client.CardPreviewPathAsync(_selected.StyleId, _selected.CardUploadedAt, reference.PhotoId, reference.Thumb, ct), version, ct));
        }
        original.Children.Add(references);
        var activeBackground = style.Background;
        if (activeBackground is not null)
        {
            var backgroundPreview = new Image { Height = 160, Stretch = Stretch.Uniform };
            // This is the 1-based index of the first photo marked Discarded. When no photo is
            // discarded the result is 0 and the "来源照片" suffix is left out.
            var backgroundNumber = style.Photos.ToList().FindIndex(p => p.Discarded) + 1;
            original.Children.Add(new Border
            {
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(10),
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderBrush = (Brush)Application.Current.Resources["StrokeAccentBrush"],
                BorderThickness = new Thickness(1),
                Child = new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        backgroundPreview,
                        Text($"当前背景 · 已抽取 {style.Backgrounds?.Count ?? 1} 张" + (backgroundNumber > 0 ? $" · 来源照片 {backgroundNumber}" : ""), 12),
                        Button("管理背景", (Action)scope.OpenBackgroundManagementRequested)
                    }
                }
            });
            _ = LoadDetailImage(backgroundPreview, () => Client.CardBackgroundPreviewPathAsync(_selected.StyleId, _selected.CardUploadedAt, ct), version, ct);
        }
        // This is 0 when there is no photo, so the label reads "照片 0 / 0".
        var referenceIndex = photo is null ? 0 : style.Photos.ToList().FindIndex(scope.IsSamePhoto) + 1;
        var referenceLabel = photo is null ? null : StyleLightweightPresentation.Number(style, photo.PhotoId);
        original.Children.Add(Text(referenceLabel is null
            ? $"{(photo is null ? "没有照片" : PhotoStatus(photo))} · 照片 {referenceIndex} / {style.Photos.Count}"
            : $"参考原图 · {referenceLabel} · 照片 {referenceIndex} / {style.Photos.Count}", 12));
        if (photo is not null)
        {
            var reference = photo;
            original.Children.Add(Text("图片用途：" + string.Join("、", reference.EffectiveReferenceRoles.Select(ReferenceRoleLabel)), 12));
            original.Children.Add(Button("设置图片用途", (Action)(async () =>
            {
                var dialog = new ReferenceRoleDialog(reference.EffectiveReferenceRoles, reference.IgnoredReferenceRoles) { XamlRoot = XamlRoot };
                // The update is skipped on cancel and also when no roles are ticked, so a photo is
                // never saved with an empty role list.
                if (await dialog.ShowAsync() != ContentDialogResult.Primary || dialog.Roles.Count == 0) return;
                try
                {
                    // The photo may have been removed after this view was built. In that case the
                    // click does nothing instead of sending an update for a missing id.
                    var index = _selected.Photos.ToList().FindIndex(p => p.PhotoId == reference.PhotoId); if (index < 0) return;
                    MatchProductPropagationJournal.Mark(EffectiveUserId, _selected.StyleId);
                    // The update resends every style field from _selected. Only this photo's roles are
                    // replaced with the dialog result; every other photo keeps its stored
                    // ReferenceRoles, not the effective ones.
                    var update = new StyleLibraryUpdate(_selected.StyleId, _selected.Name, _selected.Description, _selected.Style, _selected.StyleSubcategory, _selected.OutfitCount, _selected.UncertainTolerance, _selected.Mode, _selected.PreferNanoBanana, _selected.NanoPreferred, _selected.NanoApproved, _selected.GlobalReferences, _selected.DescriptionMode, _selected.StyleSpecificity, _selected.GarmentExpression, _selected.ShowSummary, _selected.ShowPoolOnCard, SyncCardPreview, _selected.CardPreviewPhotoId, _selected.Excluded, _selected.TextExcluded, _selected.PhotoOrder, _selected.Photos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.PhotoId == reference.PhotoId ? dialog.Roles : p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(), _selected.InheritedPhotos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(), _selected.InscriptionExcludedItemIds, _selected.CardBackgroundSource, _selected.SelectedBackgroundId, _selected.Backgrounds?.Select(b => b.BackgroundId).ToArray() ?? []);
                    var updated = await AnalysisRunConflictHandler.ExecuteAsync(
                        client => client.UpdateStyleLibraryAsync(_selected.StyleId, update), _client, _selected, ct);
                    AnalysisRunConflictHandler.ThrowIfNotCompleted(updated.Outcome);
                    if (updated.Result is null) _ = MatchProductPropagationJournal.ClearAsync(EffectiveUserId, _selected.StyleId);
                    ApplyDetailUpdate(updated.Result);
                    ErrorBanner.Success(updated.Outcome == AnalysisRunConflictOutcome.Updated ? "用途已保存" : "已返回新结果",
                        updated.Result?.ProductMatchWarning ?? "原照片未修改；生成时按用途借鉴。");
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Status.Text = "保存图片用途失败：" + ex.Message; }
            })));
            var isHero = string.Equals(style.HeroPhotoId, reference.PhotoId, StringComparison.Ordinal);
            original.Children.Add(Text(isHero
                ? "全身 Hero · 当前这张用于风格参考、头身比和全身"
                : "全身 Hero · 未指定时使用系统分析选出的代表图", 12));
            original.Children.Add(Button(isHero ? "取消全身 Hero" : "设为全身 Hero", (Action)(async () =>
                await SetHeroPhoto(style, isHero ? "" : reference.PhotoId, "full"))));
#if false // second copy of the full-body Hero: the button calls SetHeroPhoto (StyleLibraryPage.DetailOutfits.cs), which sets and clears it
            original.Children.Add(Button(isHero ? "取消全身 Hero" : "设为全身 Hero", (Action)(async () =>
            {
                var index = _selected.Photos.ToList().FindIndex(p => p.PhotoId == reference.PhotoId); if (index < 0) return;
                MatchProductPropagationJournal.Mark(EffectiveUserId, _selected.StyleId);
                // This photo's effective roles are resent without "style_reference" and
                // "full_body_hero". Other photos keep their stored roles.
                var update = new StyleLibraryUpdate(_selected.StyleId, _selected.Name, _selected.Description, _selected.Style, _selected.StyleSubcategory, _selected.OutfitCount, _selected.UncertainTolerance, _selected.Mode, _selected.PreferNanoBanana, _selected.NanoPreferred, _selected.NanoApproved, _selected.GlobalReferences, _selected.DescriptionMode, _selected.StyleSpecificity, _selected.GarmentExpression, _selected.ShowSummary, _selected.ShowPoolOnCard, SyncCardPreview, _selected.CardPreviewPhotoId, _selected.Excluded, _selected.TextExcluded, _selected.PhotoOrder, _selected.Photos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.PhotoId == reference.PhotoId ? reference.EffectiveReferenceRoles.Where(role => role is not ("style_reference" or "full_body_hero")).ToArray() : p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(), _selected.InheritedPhotos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(), _selected.InscriptionExcludedItemIds, _selected.CardBackgroundSource, _selected.SelectedBackgroundId, _selected.Backgrounds?.Select(b => b.BackgroundId).ToArray() ?? []);
                var updated = await AnalysisRunConflictHandler.ExecuteAsync(
                    client => client.UpdateStyleLibraryAsync(_selected.StyleId, update), _client, _selected, ct);
                AnalysisRunConflictHandler.ThrowIfNotCompleted(updated.Outcome);
                if (updated.Result is null) _ = MatchProductPropagationJournal.ClearAsync(EffectiveUserId, _selected.StyleId);
                ApplyDetailUpdate(updated.Result);
                ErrorBanner.Success(updated.Outcome == AnalysisRunConflictOutcome.Updated ? "全身 Hero 已设定" : "已返回新结果",
                    updated.Result?.ProductMatchWarning ?? "整组只有一张主参考图；其他图仅补充材质和色彩。");
            })));
#endif
            var isHalfHero = string.Equals(style.HalfBodyHeroPhotoId, reference.PhotoId, StringComparison.Ordinal);
            original.Children.Add(Text(isHalfHero
                ? "半身 Hero · 当前这张只决定半身裁切、头占比和头顶留白，不替换风格参考"
                : "半身 Hero · 未指定时半身使用固定兜底（到大腿中部）", 12));
            original.Children.Add(Button(isHalfHero ? "取消半身 Hero" : "设为半身 Hero", (Action)(async () =>
            {
                try
                {
                    // The photo may be gone after this view was built. If so, the click does nothing.
                    var index = _selected.Photos.ToList().FindIndex(p => p.PhotoId == reference.PhotoId);
                    if (index < 0) return;
                    var update = new StyleLibraryUpdate(
                        _selected.StyleId, _selected.Name, _selected.Description, _selected.Style,
                        _selected.StyleSubcategory, _selected.OutfitCount, _selected.UncertainTolerance,
                        _selected.Mode, _selected.PreferNanoBanana, _selected.NanoPreferred, _selected.NanoApproved, _selected.GlobalReferences,
                        DescriptionMode: _selected.DescriptionMode,
                        ShowSummary: _selected.ShowSummary,
                        ShowPoolOnCard: _selected.ShowPoolOnCard,
                        CardPreview: SyncCardPreview, CardPreviewPhotoId: _selected.CardPreviewPhotoId,
                        Excluded: _selected.Excluded,
                        TextExcluded: _selected.TextExcluded,
                        PhotoOrder: _selected.PhotoOrder,
                        Photos: _selected.Photos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(),
                        InheritedPhotos: _selected.InheritedPhotos.Select(p => new StylePhotoUpdate(p.PhotoId, p.Summary, p.ReferenceRoles, p.AllowedBackgroundIds)).ToArray(),
                        InscriptionExcludedItemIds: _selected.InscriptionExcludedItemIds,
                        CardBackgroundSource: _selected.CardBackgroundSource,
                        SelectedBackgroundId: _selected.SelectedBackgroundId,
                        BackgroundOrder: _selected.Backgrounds?.Select(x => x.BackgroundId).ToArray() ?? [],
                        HalfBodyHeroPhotoId: isHalfHero ? "" : reference.PhotoId);
                    // This update goes straight to the client rather than through the conflict
                    // handler, so no conflict outcome or propagation mark applies here.
                    var updated = await Client.UpdateStyleLibraryAsync(_selected.StyleId, update);
                    ApplyDetailUpdate(updated);
                    ErrorBanner.Success(isHalfHero ? "已跟随全身 Hero" : "半身 Hero 已设定",
                        "原照片未修改；半身裁切、头占比和头顶留白以此图推导。");
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Status.Text = "保存 Hero 图失败：" + ex.Message; }
            })));
            original.Children.Add(Text("原图保留；生成时只借鉴选定用途，不继承广告文字、Logo 或人物身份。", 12));
        }
        // This lists every linked item, including ones that also appear among the uploaded
        // accessories below.
        if (style.LinkedItems.Count > 0)
            original.Children.Add(Text("已复用：" + string.Join("、", style.LinkedItems.Select(i => i.Name))));
        AddGeneratedOutfits(original, style, version, ct);
        _detailResults = new StackPanel { Spacing = 16 };
        _detailGrid.Children.Add(original);
        _detailGrid.Children.Add(_detailResults);
        DetailContent.Children.Add(_detailGrid);
        ArrangeDetail();
        if (photo is null)
            _detailResults.Children.Add(Text("还没有照片。点击“更多 → 编辑参考照片”添加穿搭参考图。"));
        else
        {
            ShowAnalysisProgress(style);
            // The overview is shown whenever there is anything to summarise. That means a refresh
            // is pending, the lightweight presentation applies, the stored analysis is a JSON
            // object, or the main photo has a summary.
            if (style.AnalysisNeedsRefresh || StyleLightweightPresentation.Applies(style) || style.Analysis.ValueKind == JsonValueKind.Object || !string.IsNullOrWhiteSpace(photo.Summary))
                AddAnalysisOverview(style, photo, version, ct);
            // Elapsed time is shown only after analysis has finished for this photo, never while
            // it is still pending.
            if (!AnalysisPending(photo) && photo.AnalysisElapsedSeconds is { } compareDuration)
                _detailResults.Children.Add(Text((photo.AnalysisStage ?? "分析结束") + " · 用时 " + AnalysisDuration(compareDuration), 12));
            if (!string.IsNullOrWhiteSpace(photo.AnalysisError))
                _detailResults.Children.Add(Text(photo.AnalysisError));
            // The price prompt appears only when nothing is summarised yet and no analysis is
            // running. LightweightAnalysisPriceCent is in cents; null means the service offers no
            // price, and a different message is shown.
            if (!StyleLightweightPresentation.Applies(style) && string.IsNullOrWhiteSpace(photo.Summary) && !AnalysisPending(photo))
                _detailResults.Children.Add(Text(style.LightweightAnalysisPriceCent is int price
                    ? $"点击“提取风格”，确认整组轻量分析费用 {price} 分；按实际张数疏拼，一次分析。"
                    : "轻量分析服务尚未启用，请更新服务后确认；历史详细提取保留在更多操作中。"));
            _detailResults.Children.Add(Button("编辑风格描述", (Action)scope.EditSummaryRequested));
            if (photo.Status != "SUCCEEDED")
                _detailResults.Children.Add(Text("搭配品 · " + PhotoStatus(photo), 18));
            if (!string.IsNullOrWhiteSpace(photo.Error))
                _detailResults.Children.Add(Text(photo.Error));
            // A job id is used only while the photo is pending. A null or empty id falls through
            // to the generic hint below.
            var jobId = Pending(photo) ? photo.JobId : null;
            if (jobId is not null and not "")
            {
                _detailResults.Children.Add(Text("原任务会继续处理。查询进度不会重新提交图片，也不会再次扣费。"));
                _detailResults.Children.Add(Button("查询原任务", (Action)(() => _ = Recover(style.StyleId, jobId)), true));
            }
            else if (photo.Status != "SUCCEEDED")
                _detailResults.Children.Add(Text("照片已保存。选择需要的照片提取，提交前确认张数和费用。"));
            if (photo.Status == "SUCCEEDED")
            {
                // Candidates come from the whole style, narrowed for this photo. Zero candidates
                // still shows an empty grid and a disabled save button.
                var candidates = StyleAccessoryCandidates.ForPhoto(style, photo);
                var results = _detailResults;
                results.Children.Add(Text($"整组搭配品候选 · {candidates.Count} 件 · 请勾选保存", 20));
                var selections = new List<(CheckBox Check, StyleLibraryItem Item)>();
                var box = new GridView { SelectionMode = ListViewSelectionMode.None, IsItemClickEnabled = false };
                var saveSelected = Button("保存到我的搭配品", (Action)(() => _ = SaveFromPhotoAsync(selections, version, ct)), true);
                saveSelected.IsEnabled = false;
                // Saved candidates stay disabled until at least one unsaved candidate is checked;
                // then every box is enabled. Save is enabled only while some unsaved candidate is
                // checked.
                void SyncSelection()
                {
                    var enabled = selections.Any(selection => selection.Check.IsChecked == true && !selection.Item.Saved);
                    foreach (var (check, candidate) in selections) check.IsEnabled = enabled || !candidate.Saved;
                    saveSelected.IsEnabled = enabled;
                }
                foreach (var item in candidates)
                {
                    var image = new Image { Width = 148, Height = 148, Stretch = Stretch.Uniform };
                    var itemName = string.IsNullOrWhiteSpace(item.NameEnglish) ? item.Name : item.Name + " · " + item.NameEnglish;
                    // Already saved candidates start disabled, so only unsaved ones can start a
                    // selection.
                    var check = new CheckBox { Content = itemName, IsEnabled = !item.Saved, MaxWidth = 170 };
                    selections.Add((check, item));
                    check.Checked += (_, _) => SyncSelection(); check.Unchecked += (_, _) => SyncSelection();
                    var card = new StackPanel { Width = 170, Spacing = 6, Margin = new Thickness(0, 0, 8, 12) };
                    card.Children.Add(new Border { Child = image, Background = new SolidColorBrush(UiColor.FromArgb(255, 255, 255, 255)), CornerRadius = new CornerRadius(8) });
                    card.Children.Add(check);
                    card.Children.Add(Text(item.Saved ? "已在我的搭配品" : CategoryLabel(item.Category), 12));
                    var sourceIndex = style.Photos.ToList().FindIndex(p => p.PhotoId == item.PhotoId);
                    // A negative index means the candidate's source photo is no longer in Photos.
                    // Then the source label and the view button are left out.
                    if (sourceIndex >= 0)
                    {
                        card.Children.Add(Text($"来源参考照片 {sourceIndex + 1}", 12));
                        card.Children.Add(Button("查看来源照片", (Action)(() => _ = ViewSourceReferencePhotoAsync(item, version, ct))));
                    }
                    card.Children.Add(Button("删除此搭配品", (Action)(() => _ = DeleteExtractedAccessoryAsync(item, version, ct))));
                    box.Items.Add(card);
                    // The lambda reads _selected when it runs, so a load that starts late asks for
                    // the currently selected style.
                    _ = LoadDetailImage(image, AccessoryPhotoLoader(Client, item, ct), version, ct);
                }
                if (candidates.Count == 0) results.Children.Add(Text("未找到可信完整配饰。"));
                results.Children.Add(box);
                results.Children.Add(saveSelected);
                results.Children.Add(Text("保存已有提取结果不额外收费，可在其他风格中复用。", 12));
            }
            // The large original is the card's preview photo when one is set, else the main photo
            // chosen above.
            detailTasks.Add(LoadDetailImage(_detailOriginal, () => Client.OriginalPathAsync(_selected.StyleId, _selected.CardUploadedAt, null, _selected.CardPreviewPhotoId ?? photo.PhotoId, ct), version, ct));
        }
        // Uploaded accessories are the linked items that have no PhotoId. Duplicates are removed
        // by ItemId using an ordinal comparison, so each item gets one card.
        var linkedAccessories = style.LinkedItems.Where(item => string.IsNullOrWhiteSpace(item.PhotoId))
            .DistinctBy(item => item.ItemId, StringComparer.Ordinal).ToArray();
        if (linkedAccessories.Length > 0)
        {
            var linked = _detailResults;
            linked.Children.Add(Text($"已上传搭配品 · {linkedAccessories.Length} 件", 20));
            var linkedBox = new GridView { SelectionMode = ListViewSelectionMode.None, IsItemClickEnabled = false };
            foreach (var linkedItem in linkedAccessories)
            {
                var linkedImage = new Image { Width = 148, Height = 148, Stretch = Stretch.Uniform };
                var itemName = string.IsNullOrWhiteSpace(linkedItem.NameEnglish) ? linkedItem.Name : linkedItem.Name + " · " + linkedItem.NameEnglish;
                var linkedCard = new StackPanel { Width = 170, Spacing = 6, Margin = new Thickness(0, 0, 8, 12) };
                linkedCard.Children.Add(new Border { Child = linkedImage, Background = new SolidColorBrush(UiColor.FromArgb(255, 255, 255, 255)), CornerRadius = new CornerRadius(8) });
                linkedCard.Children.Add(Text(itemName, 13));
                linkedCard.Children.Add(Text(CategoryLabel(linkedItem.Category) + " · 已关联此风格", 12));
                linkedCard.Children.Add(Button("删除此搭配品", (Action)(() => _ = DeleteExtractedAccessoryAsync(linkedItem, version, ct))));
                linkedBox.Items.Add(linkedCard);
                _ = LoadDetailImage(linkedImage, AccessoryPhotoLoader(Client, linkedItem, ct), version, ct);
            }
            linked.Children.Add(linkedBox);
        }
        // Only the reference thumbnails and the large original are awaited here. The background
        // preview and the accessory images are started without awaiting, so this method can return
        // before they appear.
        await Task.WhenAll(detailTasks);
    }
}
