using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.System;
using Microsoft.UI.Input;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Returns the newest draft for the current garment by creation time, or null when that garment
    /// has none.
    /// </summary>
    private DirectorSessionDraft? LatestDirectorDraft()
        => _directorDrafts.Where(x => x.Garment == _garment).OrderByDescending(x => x.CreatedAt).FirstOrDefault();

    private void SaveDirectorDraft(DirectorSessionDraft draft)
    {
        // Drafts are replaced by key, not appended, so saving the same session twice keeps one
        // journal entry. The journal is written before the field is swapped, so memory and storage
        // agree once the write succeeds.
        var all = _directorDrafts.ToList();
        var index = all.FindIndex(x => x.Key == draft.Key);
        if (index < 0) all.Add(draft); else all[index] = draft;
        DirectorJournal.Write(all);
        _directorDrafts = all;
        SetEnabled();
    }

#if false // second copy: DirectorPlanning locks the plan's items through ChooseGarmentAccessoriesAsync (.AccessoryLock)
    private async Task<string[]> SelectDirectorItemsAsync()
    {
        var used = UsedRoles();
        // Offers only active, non-model-photo items whose role is not already taken, so one role
        // cannot be assigned twice.
        var rows = await FilterLockedSavedItemsAsync(_records.Where(RecordActive)
            .Where(x => !AIVideoStudio.Core.Services.GarmentModelPhotoExport.IsModelPhoto(x))
            .Where(x => !used.Contains(Role(x))));
        if (rows.Count == 0) { Message("当前没有其他已选安全库物品，无法指定主体换装。", InfoBarSeverity.Warning); return []; }
        var panel = new StackPanel { Spacing = 8 };
        var checks = new List<CheckBox>();
        foreach (var item in rows)
        {
            var check = new CheckBox { Tag = Id(item), Content = $"{Role(item)} · {ReferenceSummary(Role(item), Text(item, "type") == "outfit" ? "OUTFIT" : "PRODUCT_BASE")}" };
            checks.Add(check);
            panel.Children.Add(check);
        }
        // Role joins the non-blank entries of the item's label array. A missing or non-array label
        // shows a fixed placeholder instead.
        static string Role(JsonElement item) => item.TryGetProperty("label", out var role) && role.ValueKind is JsonValueKind.Array ? string.Join("、", role.EnumerateArray().Select(x => x.GetString()).Where(x => !string.IsNullOrWhiteSpace(x))) : "未标明角色";
        var ok = new ContentDialog { XamlRoot = XamlRoot, Title = "指定其他主体原样换装", PrimaryButtonText = "提交最终出图", CloseButtonText = "取消", Content = new ScrollViewer { Height = 360, Content = panel } };
        // Cancel or close returns an empty array, the same result as when nothing is ticked.
        return await ok.ShowAsync() == ContentDialogResult.Primary ? checks.Where(x => x.IsChecked == true).Select(x => (string)x.Tag).ToArray() : [];
    }
#endif

    private async void DirectorPlanClick(object sender, RoutedEventArgs e)
    {
        if (!_directorAvailable || _busy || _demo || _archived || _garment is null || _client is null) return;
        var styles = SelectedBoardStyles();
        if (styles.Length != 1) { Message("请先选择一个风格，再规划搭配。", InfoBarSeverity.Warning); return; }
        var count = OutfitCount;
        var styleId = styles[0];
        await StartFullLookPlanAsync(styleId, count);
    }

    private async Task StartFullLookPlanAsync(string styleId, int count, string[]? frozenSources = null, CloudGarmentClient.BoardModelReference? frozenModel = null)
    {
        if (!_directorAvailable) { Message("后台尚未启用完整Flash搭配流程，请更新后台后再规划；本次未提交或收费。", InfoBarSeverity.Warning); return; }
        if (_busy || _demo || _archived || _garment is null || _client is null) return;
        const DirectorPlanMode planMode = DirectorPlanMode.DirectorFull;
        DirectorSessionDraft? draft = null;
        await RunAsync(async () =>
        {
            // DirectorPlanning (.CatalogPickers) plans and journals the draft in the shape DirectorSessionDraft is built with.
            var planning = new DirectorPlanning { page = this, styleId = styleId, count = count, frozenSources = frozenSources!, frozenModel = frozenModel! };
            await planning.PlanAsync();
            draft = planning.draft;
        }, true);
        // RunAsync may skip or abort the body, leaving draft null. Submission only runs once a
        // draft has been journaled.
        if (draft is null) return;
        try { await SubmitAndOpenDirectorAsync(draft); }
        catch (OperationCanceledException) { Message("方案查询中断，原编号已保存，可稍后查看。", InfoBarSeverity.Warning); }
        catch (Exception ex) { Message("方案暂时无法显示：" + ex.Message, InfoBarSeverity.Error); }
    }

    private async void OpenDirectorPlanClick(object sender, RoutedEventArgs e)
    {
        if (_busy || _demo || _garment is null || _client is null) return;
        var draft = LatestDirectorDraft();
        if (draft is not null) try { await SubmitAndOpenDirectorAsync(draft); } catch (OperationCanceledException) { Message("方案查询中断，原编号已保存，可稍后查看。", InfoBarSeverity.Warning); } catch (Exception ex) { Message("方案暂时无法显示：" + ex.Message, InfoBarSeverity.Error); }
    }

    private async Task SubmitAndOpenDirectorAsync(DirectorSessionDraft draft)
    {
        JsonElement? response = null;
        await RunSubmissionAsync(async () =>
        {
            var client = _client!;
            try
            {
                if (!string.IsNullOrWhiteSpace(draft.Operation))
                    response = await client.GetDirectorSessionAsync(draft.Garment, draft.Operation!, _lifetime.Token);
                else
                {
                    // A draft with no operation id may still have reached the cloud, so it is
                    // looked up by its request key before anything new is created.
                    response = await client.FindOperationAsync(draft.Garment, draft.Key, _lifetime.Token);
                    if (response is null)
                    {
                        // Recreating the session is allowed only once, and only for
                        // workflow-version-2 drafts that were never marked submitted. Any other
                        // draft whose key the cloud cannot find is kept and reported rather than
                        // resubmitted, so a lost response cannot cause a second charged run.
                        if (draft.WorkflowVersion != 2 || draft.RequestSubmitted)
                            throw new InvalidOperationException("云端尚未确认原规划编号，原记录已保留。请继续查询原任务；不会自动重做或扣费。");
                        // The submitted flag is persisted before the create call. If the call then
                        // throws or the app exits mid-request, the next open takes the lookup path
                        // and refuses to create again.
                        draft = draft with { RequestSubmitted = true };
                        SaveDirectorDraft(draft);
                        response = await client.CreateDirectorSessionAsync(draft.Garment, draft.Style, draft.Key, draft.Count, draft.Sources, draft.Gender, draft.ModelReference, draft.SavedItemIds, _lifetime.Token);
                    }
                }
                CheckIdentity();
                var product = response.Value;
                // Message and error are joined with a space and trimmed, so an empty pair stores
                // "" rather than a lone space.
                draft = draft with { Operation = Text(product, "operation_id"), State = Text(product, "state"), Error = (Text(product,"message") + " " + Text(product,"error")).Trim() };
                SaveDirectorDraft(draft);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            { SaveDirectorDraft(draft with { Error = ex.Message }); throw; }
        });
        // The plan is not shown if the user switched to another garment while the request ran. Its
        // draft is still saved.
        if (response is not JsonElement value || _garment != draft.Garment) return;
        // Only a PLANNED session has looks to show. Every other state is reported with the kept
        // operation id, and FAILED is shown as an error.
        if (Text(value, "state") != "PLANNED")
        {
            Message($"搭配方案状态：{Text(value, "state")}。{Text(value,"message")} {Text(value,"error")} 原任务编号已保留，可稍后查看。", Text(value, "state") == "FAILED" ? InfoBarSeverity.Error : InfoBarSeverity.Informational);
            return;
        }
        await ShowDirectorPlansAsync(draft);
    }

    private async Task ShowDirectorPlansAsync(DirectorSessionDraft draft)
    {
        var session = await _client!.GetDirectorSessionAsync(draft.Garment, draft.Operation!, _lifetime.Token);
        // A missing, non-array or empty looks list ends here with a warning, so no empty picker
        // dialog is opened.
        if (!session.TryGetProperty("looks", out var looks) || looks.ValueKind != JsonValueKind.Array || looks.GetArrayLength()==0)
        {
            Message("云端没有返回可直接下载的搭配图。", InfoBarSeverity.Warning);
            return;
        }
        var list = new ListView { SelectionMode = ListViewSelectionMode.None, MaxHeight=520 };
        foreach (var look in looks.EnumerateArray())
        {
            var panel = new StackPanel { Spacing = 7 };
            await AddSignedImageAsync(panel, Text(look,"watermarked_url"), 180);
            // Only a JSON true counts as featured. Strings or numbers such as "true" or 1 do not.
            var featured = look.TryGetProperty("featured", out var marked) && marked.ValueKind == JsonValueKind.True;
            if (featured) panel.Children.Add(new InfoBadge { Width=22, Height=22, Background=ThemeBrush("AccentFillColorDefaultBrush"), Foreground=new SolidColorBrush(Microsoft.UI.Colors.White), IconSource=new SymbolIconSource{Symbol=Symbol.Favorite}, Margin=new Thickness(0,-8,7,0), HorizontalAlignment=HorizontalAlignment.Right });
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { new TextBlock { Text = SelectorLabel(look) + (featured ? " · 本次选中" : "") } } });
            panel.Children.Add(new TextBlock { Text = Text(look, "design_rationale") ?? "" , TextWrapping=TextWrapping.Wrap, Opacity=.75 });
            panel.Children.Add(FullLookRoleDetails(look.TryGetProperty("roles",out var roles)?roles:default));
            var detailRows = new StackPanel { Spacing = 7 };
            // When a view object is present, only its values are listed. Otherwise every field of
            // the look is listed by name, except the ones already shown elsewhere in the card.
            if (look.TryGetProperty("view", out var viewValue) && viewValue.ValueKind == JsonValueKind.Object)
            {
                foreach (var pair in viewValue.EnumerateObject())
                {
                    detailRows.Children.Add(new TextBlock { Text = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() ?? "" : pair.Value.ToString(), TextWrapping=TextWrapping.Wrap, Opacity = .75 });
                }
            }
            else foreach (var view in look.EnumerateObject())
            {
                if (view.Name is "scheme_id" or "watermarked_url" or "record_id" or "featured" or "design_rationale" or "color_strategy") continue;
                detailRows.Children.Add(new TextBlock { Text = view.Name + "：" + (view.Value.ValueKind == JsonValueKind.String ? view.Value.GetString() : view.Value.ToString()), TextWrapping=TextWrapping.Wrap, Opacity = .75 });
            }
            if (look.TryGetProperty("reference_summary", out var usedValue) && usedValue.ValueKind == JsonValueKind.Object)
                foreach (var pair in usedValue.EnumerateObject())
                    if (pair.Name != "references")
                        detailRows.Children.Add(new TextBlock { Text = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() ?? "" : pair.Value.ToString(), TextWrapping=TextWrapping.Wrap, Opacity=.75 });
            var stylistNoteValue = draft.Notes;
            if (!string.IsNullOrWhiteSpace(stylistNoteValue)) detailRows.Children.Add(new TextBlock { Text = "补充要求：" + stylistNoteValue, TextWrapping=TextWrapping.Wrap, Opacity=.75 });
            if (!string.IsNullOrWhiteSpace(draft.ModelReference?.ModelId)) detailRows.Children.Add(new TextBlock { Text = "模特指定：" + draft.ModelReference?.ModelId, TextWrapping=TextWrapping.Wrap, Opacity=.75 });
            var schemeId = Text(look,"scheme_id");
            var lookId = Text(look,"appearance_plan_id");
            var currentState = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = .75 };
            if (!featured) currentState.Text = "这套搭配已离开当前推荐"; else currentState.Text = "这是本次选中的推荐搭配";
            detailRows.Children.Add(currentState);
            var actions = new StackPanel { Orientation=Orientation.Horizontal, Spacing=7 };
            var prepare = new Button { Content = "生成带模特图（消耗）" };
            prepare.Click += async (_, _) => await PrepareScheme(draft, schemeId, lookId);
            actions.Children.Add(prepare); panel.Children.Add(actions);
            panel.Children.Add(new Expander { Header="查看风格与搭配依据", Content=detailRows, HorizontalAlignment=HorizontalAlignment.Stretch, IsExpanded=featured});
            // The scan is shown inside this expander: the list is already in a dialog, and a second one cannot open over it.
            var feedback = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = .75 };
            var review = new Expander { Header = "评分与审查", HorizontalAlignment = HorizontalAlignment.Stretch, Content = new StackPanel { Spacing = 6, Children = { new TextBlock { Text = "审查者：" + Text(look, "score_provider") + "; 生图模型：" + Text(look, "model") + "; 风格：" + Text(look, "style_id") + "; 风格覆盖度：" + Text(look, "style_coverage") + "; 总分：" + Text(look, "quality_score"), TextWrapping = TextWrapping.Wrap, Opacity = .75 }, feedback } } };
            review.Expanding += async (_, _) => await ShowLookFeedbackAsync(lookId, feedback);
            panel.Children.Add(review);
            list.Items.Add(panel);
        }
        var result = await CreateDialog("AI 推荐搭配", list, look=>Text(look,"appearance_plan_id"), "选用此推荐").ShowAsync();
        if (result == ContentDialogResult.Primary) await ReviewDirectorLooksAsync(draft);
    }

    private static FrameworkElement FullLookRoleDetails(JsonElement roles)
    {
        var labels = new Dictionary<string, string>
        {
            ["style_analyst"] = "风格分析", ["creative_director"] = "创意总监", ["stylist"] = "服装搭配", ["body_fit"] = "体型与比例", ["grooming"] = "发型与妆容",
            ["art"] = "海报美术", ["photo_light"] = "摄影与灯光", ["color_post"] = "色彩与后期", ["compiler"] = "最终出图编排", ["director_qa"] = "总监审查"
        };
        var panel = new StackPanel { Spacing = 8 };
        // Roles may come as an object keyed by role name or as an array of entries. Array entries
        // without a role get a 1-based fallback name, so the third unnamed entry becomes "角色 3".
        // Missing, null or any other value lists no roles.
        var entries = roles.ValueKind == JsonValueKind.Array
            ? roles.EnumerateArray().Select((v, i) => { var role = Text(v, "role"); return (Name: role is { Length: > 0 } ? role : $"角色 {i + 1}", Value: v); })
            : roles.ValueKind == JsonValueKind.Object ? roles.EnumerateObject().Select(p => (Name: p.Name, Value: p.Value)) : [];
        foreach (var (name, value) in entries)
            panel.Children.Add(new Expander { Header = labels.GetValueOrDefault(name, name), HorizontalAlignment = HorizontalAlignment.Stretch, Content = new TextBlock { Text = ReadableLookValue(value), TextWrapping = TextWrapping.Wrap, MaxWidth = 450 } });
        return new Expander { Header = "查看原始十角色规划与审查", Content = panel, HorizontalAlignment = HorizontalAlignment.Stretch };
    }

    /// <summary>
    /// Converts the value to display text recursively, one line per element or property. A missing
    /// or null value shows "未指定".
    /// </summary>
    private static string ReadableLookValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString() ?? "",
        JsonValueKind.Array => string.Join("\n", value.EnumerateArray().Select(ReadableLookValue)),
        JsonValueKind.Object => string.Join("\n", value.EnumerateObject().Select(p => p.Name + "：" + ReadableLookValue(p.Value))),
        JsonValueKind.Undefined or JsonValueKind.Null => "未指定",
        _ => value.ToString()
    };

    private async Task ShowDirectorLookEditorAsync(DirectorSessionDraft draft, JsonElement look)
    {
        var designStrategy = look.TryGetProperty("design_strategy", out var strategy) ? strategy : default;
        var focus = designStrategy.ValueKind == JsonValueKind.Object && designStrategy.TryGetProperty("dress_focus", out var focusValue) && focusValue.ValueKind == JsonValueKind.Object ? focusValue : default;
        var content = new StackPanel { Spacing=6 };
        var qaScores = Model.QualityReview.ReviewObject(look);
        var economyThreshold = qaScores is null ? default(int?) : Model.QualityReview.LowFlashEconomyThreshold(qaScores, draft.Garment);
        if (economyThreshold is int threshold) content.Children.Add(new TextBlock { Text = $"Flash经济审查分数较低（{threshold}分以下），发布前建议至少做一轮精修。", TextWrapping = TextWrapping.Wrap, Foreground = ThemeBrush("AccentTextFillColorSecondaryBrush"), Opacity=.85});
        content.Children.Add(new TextBlock { Text="配色与饰物方向（可选）", FontWeight=FontWeights.SemiBold});
        var palette = new Grid { ColumnSpacing=8, RowSpacing=6};
        palette.RowDefinitions.Add(new RowDefinition { Height=new GridLength(34) }); palette.RowDefinitions.Add(new RowDefinition { Height=GridLength.Auto });
        palette.ColumnDefinitions.Add(new ColumnDefinition { Width=new GridLength(80) });
        palette.ColumnDefinitions.Add(new ColumnDefinition {Width=new GridLength(1,GridUnitType.Star)});
        palette.ColumnDefinitions.Add(new ColumnDefinition {Width=new GridLength(90)});
        var paletteValues = focus.ValueKind == JsonValueKind.Object && focus.TryGetProperty("palette", out var palettes) && palettes.ValueKind==JsonValueKind.Object
            ? new []{("衣摆底色","bottom"),("中间块面","middle"),("上部国际风",Text(look,"wardrobe_setting")=="school_uniform"?"emblem_patch":"upper"),("强调色","accent"),("点缀色","jewelry")}
            : new[]{("衣摆底色","bottom"),("中间块面","middle"),("上部国际风",Text(look,"wardrobe_setting")=="school_uniform"?"emblem_patch":"upper"),("强调色","accent"),("点缀色","jewelry")};
        for (var i=0;i<paletteValues.Length;i++)
        {
            palette.Children.Add(new TextBlock { Text = paletteValues[i].Item1 });
            // A missing palette or slot leaves value as default, and both the text box and the
            // texture start empty.
            var value = focus.ValueKind == JsonValueKind.Object && focus.TryGetProperty("palette", out var values) ? values.TryGetProperty(paletteValues[i].Item2, out var pair)?pair:default : default;
            // The first two slots share LARGE_MATERIAL, the third is UPPER_LARGE_AREA, the fourth
            // CONTRAST_MATERIAL and the fifth ACCENT_MATERIAL.
            var role = i < 2 ? "LARGE_MATERIAL" : i == 2 ? "UPPER_LARGE_AREA" : i== 3 ? "CONTRAST_MATERIAL" : "ACCENT_MATERIAL";
            var text = new TextBox { Text = value.ValueKind==JsonValueKind.Object?Text(value,"text")??"":"" };
            var texture = new ComboBox { ItemsSource = new[]{"自动","提花","缎面","哑光","丝绒","亮片","蝴蝶结缎带","亚麻","针织"}, Width=180, Tag=role+"_TEXTURE"};
            var current = value.ValueKind==JsonValueKind.Object?Text(value,"texture")??"":"";
            var selectedTexture = "自动";
            // Order matters here. 缎带 and the velvet checks come before the plain 缎 check, because
            // "缎带" also contains 缎 and would otherwise be read as satin.
            if (current.Contains("提花")) selectedTexture = "提花";
            else if (current.Contains("丝绒") || current.Contains("天鹅绒")) selectedTexture = "丝绒";
            else if (current.Contains("缎带")) selectedTexture = "蝴蝶结缎带";
            else if (current.Contains("亚麻")) selectedTexture = "亚麻";
            else if (current.Contains("针织")) selectedTexture = "针织";
            else if (current.Contains("缎")) selectedTexture = "缎面";
            else if (current.Contains("亮片")) selectedTexture = "亮片";
            else if (current.Contains("哑光")) selectedTexture = "哑光";
            else if (current.Contains("质感") || current.Contains("柔和")) selectedTexture = "缎面";
            texture.SelectedItem = selectedTexture;
            text.Tag = role+"_TEXT";
            content.Children.Add(new TextBlock { Text=paletteValues[i].Item1, FontWeight=FontWeights.SemiBold}); content.Children.Add(text); content.Children.Add(texture);
        }
        var currentView = look.TryGetProperty("view",out var currentViewValue)?currentViewValue:default;
        var outfit = new ComboBox { ItemsSource = new[]{"自动装配", "单件连衣裙", "专用上装 + 专用下装", "专用上装 + 保留原下装", "保留原上装 + 专用下装", "鞋袜按外观表达", "只出卡片可调装配"}, Width=220, Tag="OUTFIT" };
        var outfitValue = currentView.ValueKind==JsonValueKind.Object && currentView.TryGetProperty("outfit_plan",out var outfitPlan)?Text(outfitPlan,"wearing_method")??"":"";
        // Both 专用上装 and 专用下装 are checked together before either alone, because a value naming both
        // also contains each single term.
        outfit.SelectedItem = outfitValue.Contains("单件")?"单件连衣裙":outfitValue.Contains("专用上装") && outfitValue.Contains("专用下装")?"专用上装 + 专用下装":outfitValue.Contains("专用上装")?"专用上装 + 保留原下装":outfitValue.Contains("专用下装")?"保留原上装 + 专用下装":outfitValue.Contains("鞋袜")?"鞋袜按外观表达":outfitValue.Contains("仅生成商品卡片"
            )?"只出卡片可调装配":"自动装配";
        var piece1 = new TextBox { Text=currentView.ValueKind==JsonValueKind.Object&&currentView.TryGetProperty("outfit_plan",out var p1)?Text(p1,"upper_body")??"":"" , Tag="OUTFIT_PIECE1"};
        var piece2 = new TextBox { Text=currentView.ValueKind==JsonValueKind.Object&&currentView.TryGetProperty("outfit_plan",out var p2)?Text(p2,"lower_body")??"":"" , Tag="OUTFIT_PIECE2"};
        content.Children.Add(new TextBlock { Text="整体搭配方式", FontWeight=FontWeights.SemiBold}); content.Children.Add(outfit);
        content.Children.Add(piece1); content.Children.Add(piece2);
        if (focus.ValueKind==JsonValueKind.Object && focus.TryGetProperty("dress_focus",out var dressFocus) && dressFocus.ValueKind==JsonValueKind.Object)
        {
            foreach (var key in new[]{("primary_outfit_layer","第一主体专用衣层"),("secondary_outfit_layer","第二主体专用衣层"),("third_outfit_layer","第三主体专用衣层"),("fourth_outfit_layer","第四主体专用衣层"),("fifth_outfit_layer","第五主体专用衣层"),("sixth_outfit_layer","第六主体专用衣层")})
                if (dressFocus.TryGetProperty(key.Item1, out var layer) && layer.ValueKind==JsonValueKind.Object)
                {
                    var boxRow = new TextBox { Text=Text(layer,"text")??"" , Tag=key.Item1};
                    content.Children.Add(new TextBlock { Text = key.Item2, FontWeight=FontWeights.SemiBold}); content.Children.Add(boxRow);
                }
        }
        var result = await new ContentDialog { XamlRoot=XamlRoot, Title="按此方向继续微调造型", PrimaryButtonText="只生成文字方案", CloseButtonText="返回", Content=new ScrollViewer { MaxHeight=460, Content=content } }.ShowAsync();
        if (result != ContentDialogResult.Primary) return;
        // The tagged boxes are the look's changes; two palette slots share a tag, and the later one stands.
        var changes = new Dictionary<string, object?>();
        foreach (var control in content.Children.OfType<Control>().Where(c => c.Tag is string))
            changes[(string)control.Tag] = control is TextBox box ? box.Text.Trim() : ((ComboBox)control).SelectedItem;
        var edit = new DirectorLookEdit { page = this, draft = draft, index = look.GetProperty("index").GetInt32(), revision = look.GetProperty("plan_revision").GetInt32(), changes = changes };
        await RunAsync(async () =>
        {
            await edit.SaveChangesAsync();
            Message("已保存这套 Look 的调整，可在方案里生成带模特图。", InfoBarSeverity.Success);
        }, true);
    }

    private async Task ShowLookFeedbackAsync(string lookId, TextBlock feedback)
    {
        if (_demo || _garment is null || _client is null) return;
        await RunAsync(async () =>
        {
            var client = _client;
            var response = await client.GetDirectorFeedbackAsync(_garment, lookId, _lifetime.Token);
            CheckIdentity();
            if (!response.TryGetProperty("latest_event", out var item) || item.ValueKind is not JsonValueKind.Object)
            { Message("该方案暂无已完成的自动优化机会扫描。", InfoBarSeverity.Informational); return; }
            var text = new StringBuilder();
            if (item.TryGetProperty("score_summary", out var scores) && scores.ValueKind == JsonValueKind.Object)
            {
                // Only integer scores are listed. A missing or non-integer dimension is left out,
                // not shown as zero.
                var dimensions = new (string Field, string Name)[] { ("shape_score","可读性"),("style_score","风格匹配"),("design_score","穿搭合理性"),("engineering_score","执行完整性") };
                foreach (var dimension in dimensions)
                    if (scores.TryGetProperty(dimension.Field, out var score) && score.TryGetInt32(out var value))
                        text.AppendLine($"· {dimension.Name}：{value} 分");
                if (scores.TryGetProperty("score_factors", out var factors) && factors.ValueKind == JsonValueKind.Object)
                    foreach (var pair in factors.EnumerateObject())
                    {
                        if (pair.Name == "score_version") continue;
                        // Factor names with no matching dimension fall back to the raw name. This
                        // relies on FirstOrDefault on a value tuple returning a default whose Name
                        // is null.
                        var label = dimensions.FirstOrDefault(x => x.Field == pair.Name).Name ?? pair.Name;
                        text.AppendLine($"· {label}影响：{(pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : pair.Value.ToString())}");
                    }
            }
            text.AppendLine("结论：" + (Text(item, "conclusion") ?? ""));
            if (item.TryGetProperty("file", out var file) && file.ValueKind == JsonValueKind.Object)
            {
                text.AppendLine($"下载：{Text(file, "name")} {FormatSize(Text(file, "size"))}");
                text.AppendLine($"影响：{Text(file, "impact")}");
            }
            if (item.TryGetProperty("indirect_effects", out var effects) && effects.ValueKind == JsonValueKind.Array)
            {
                text.AppendLine("间接影响（按影响大小排序，需消耗确认）：");
                // At most the first five indirect effects are listed, in the order the cloud
                // returned them.
                foreach (var effect in effects.EnumerateArray().Take(5))
                    text.AppendLine($"{Text(effect, "scope")}：{Text(effect, "value")}；AI 消耗 {Text(effect, "ai_units")} 点；本地 {Text(effect, "local_computation_estimate")}；风险 {Text(effect, "risk")}");
            }
            if (item.TryGetProperty("human_options", out var options) && options.ValueKind == JsonValueKind.Array)
            {
                text.AppendLine("选择：");
                foreach (var option in options.EnumerateArray())
                    text.AppendLine($"{Text(option, "index")}. {Text(option, "value")}");
            }
            feedback.Text = text.ToString().Trim();
        }, true);
    }

    private async void DownloadModelPhotosClick(object sender, RoutedEventArgs e)
    {
        // The export runs only from the second tab, index 1, and not while the trash view is open.
        if (_busy || _demo || _garment is null || _lookTrash || ContentTabs.SelectedIndex != 1) return;
        await RunAsync(async () =>
        {
            CheckIdentity();
            var garment = _garment;
            var client = _client;
            var scope = _scope;
            var title = Heading.Text;
            // Records are requested with deleted ones included. The export selection decides which
            // of them go into the ZIP.
            var records = await client.ListAsync("garments/" + Uri.EscapeDataString(garment) + "/records?include_deleted=true", _lifetime.Token);
            CheckIdentity();
            var assets = AIVideoStudio.Core.Services.GarmentModelPhotoExport.Select(records);
            if (assets.Length == 0) { Message("没有可下载的未删除模特图。", InfoBarSeverity.Informational); return; }
            var folder = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
            CheckIdentity();
            if (folder is null) return;
            // Example file name: 标题_模特图_20240101_093000_ab12cd34.zip. Eight hex characters from a
            // new GUID keep two exports in the same second from colliding.
            var zip = Path.Combine(folder, AIVideoStudio.Core.Services.GarmentModelPhotoExport.SafeName(title) + "_模特图_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N")[..8] + ".zip");
            // Each photo is the record's original, cached by ModelPhotoDownload, which stops the export when the product changes.
            var download = new ModelPhotoDownload { page = this, garment = garment, client = client, scope = scope, assets = assets };
            var count = await AIVideoStudio.Core.Services.GarmentModelPhotoExport.WriteAsync(zip, assets, download.CacheAssetAsync, _lifetime.Token);
            CheckIdentity();
            Message($"已打包 {count} 张模特原图，删除的图片未包含。保存到：{zip}", InfoBarSeverity.Informational);
            OpenSystemFile(zip);
        }, checkIdentity: true);
    }

    private int OutfitCount
    {
        // A missing or NaN box gives 1. Other values are truncated and clamped to 1–5, so 7.9
        // gives 5 and 0.4 gives 1.
        get => OutfitsPerStyle is null || double.IsNaN(OutfitsPerStyle.Value) ? 1 : Math.Clamp((int)OutfitsPerStyle.Value, 1, 5);
    }

    private string SelectionStyleId(string selected) => selected;

    private Button FavoriteButton(string styleId, string? board)
    {
        // When no board id is given, the newest look board of this style is used. With no such
        // board the id stays empty and the button is disabled.
        var save = new StyleBoardSave { page = this, styleId = styleId };
        var photo = _records.LastOrDefault(save.IsStyleBoard);
        var boardId = board ?? (photo.ValueKind == JsonValueKind.Object ? Id(photo) : "");
        var button = new Button { Content = "☆ 收藏风格", FontSize = 12, Padding = new Thickness(7,4,7,4), HorizontalAlignment = HorizontalAlignment.Right, IsEnabled=!_demo && !string.IsNullOrEmpty(boardId)};
        ToolTipService.SetToolTip(button, string.IsNullOrEmpty(boardId) ? "生成搭配图后可收藏到风格库" : "保存当前搭配图到风格库");
        save.boardId = boardId; save.button = button;
#if false // a favourites store no file has; the board is saved to the style library by StyleBoardSave (.NestedHelpers.cs)
        button.Click += async (_,_)=>
        {
            if (_garment is null || _client is null) return;
            await RunAsync(async ()=>
            {
                var client = _client;
                var path = await client.DownloadAssetAsync("garments/"+Uri.EscapeDataString(_garment)+"/records/"+Uri.EscapeDataString(boardId)+"/model-photo", ".webp");
                CheckIdentity();
                // The record's created_at_ms time is used when it is present, otherwise the
                // current time. The style title falls back to the style id.
                await Favorites.SaveAsync(_scope, client, _garment, styleId, boardId, DateTimeOffset.FromUnixTimeMilliseconds(photo.TryGetProperty("created_at_ms", out var created) && created.TryGetInt64(out var ms)?ms:DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).LocalDateTime, Text(Style(styleId),"title")??styleId, path);
                CheckIdentity();
                button.Content="已收藏";
                if (styles.SelectedIndex == 3) await LoadFavorites();
            });
        };
#else
        button.Click += save.OnClick;
#endif
        return button;
    }

    // Combines locally-tracked and cloud-tracked requests.
    private IEnumerable<PendingRequest> VisibleGenerationRequests() =>
        _pending.Where(x => !x.Hidden).Concat(_groupActivity.Where(remote =>
            !_pending.Any(local => local.Garment == remote.Garment && (local.Key == remote.Key || (!string.IsNullOrEmpty(remote.Operation) && local.Operation == remote.Operation)))));

    private void ApplyGroupActivity(JsonElement response, string garment)
    {
        if (response.TryGetProperty("dismissed_operation_ids", out var dismissed))
        {
            var ids = dismissed.EnumerateArray().Select(x=>x.GetString()).ToHashSet();
            // Only placeholders that may be removed are dropped when the cloud reports them
            // dismissed. The pending file is saved only if something was removed.
            if (_pending.RemoveAll(x => x.Garment == garment && CanRemovePlaceholder(x) && ids.Contains(x.Operation)) > 0) SavePending();
        }
        // Cloud entries are rebuilt as BOARD requests and replace the whole list each time.
        // UNKNOWN is mapped to RESULT_UNKNOWN.
        _groupActivity = response.GetProperty("items").EnumerateArray().Select(item => new PendingRequest(garment, "BOARD", Text(item,"request_key")!, [], 1, Text(item,"style_id"), Text(item,"operation_id"), Text(item,"state") == "UNKNOWN" ? "RESULT_UNKNOWN" : Text(item,"state")!, "AUTO", Text(item,"error"), "FEMALE", 10, null, 1, 1, null, null, false, false, null, null, 0, null)).ToList();
        ReconcileArchivedBoards();
    }

    private void UpdateGroupActivityNotice()
    {
        if (GroupActivityNotice is null) return;
        var all = VisibleGenerationRequests().Where(x => x.Garment == _garment && x.Kind == "BOARD").ToArray();
        // Paused requests are counted apart from active ones, so each request lands in only one of
        // active, paused or failed.
        var active = all.Count(x => x.State != "FAILED" && !IsTaskPaused(x));
        var pausedGroup = all.Count(IsTaskPaused);
        var failed = all.Count(x => x.State == "FAILED");
        ClearFailedRecordsButton.Visibility = failed+pausedGroup > 0 ? Visibility.Visible : Visibility.Collapsed;
        ClearFailedRecordsButton.Content = pausedGroup>0 ? "清理异常占位" : "清理全部失败记录";
        GroupActivityNotice.Visibility = all.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        GroupActivityText.Text = $"本款搭配：{active} 张生成中" + (pausedGroup>0 ? $" · {pausedGroup} 张结果待确认" : "") + (failed > 0 ? $" · {failed} 张失败" : "") + "。完成后自动显示在搭配方案中。";
    }

    private async void ClearFailedRecordsClick(object sender, RoutedEventArgs e) =>
        await RunAsync(()=>RemoveFailedRecordsAsync(null), true);

    /// <summary>
    /// Failed requests of any kind can be cleared, but paused ones only when they are boards.
    /// </summary>
    private static bool CanRemovePlaceholder(PendingRequest request)
        => request.State == "FAILED" || (request.Kind == "BOARD" && IsTaskPaused(request));

    private async Task RemoveFailedRecordsAsync(string? key)
    {
        if (_garment is null) return;
        // A null key means a bulk clear. It is skipped once the page's lifetime is cancelled,
        // while a single-key clear still goes ahead.
        if (_lifetime.IsCancellationRequested && key is null) return;
        var client = _client ?? new CloudGarmentClient();
        var owned = _pending.Where(x=>x.Garment==_garment && CanRemovePlaceholder(x) && (key is null || x.Key==key)).ToArray();
        // The group lookup uses CancellationToken.None, so it does not stop when the page's
        // lifetime is cancelled.
        var cloud = await client.GetGroupActivityAsync(_garment, CancellationToken.None);
        var cloudTargets = cloud.TryGetProperty("items", out var items)
            ? items.EnumerateArray().Where(x =>
                (Text(x,"state") == "FAILED" || (Text(x,"kind") == "BOARD" && IsTaskPaused(x))) &&
                (key is null ? owned.Any(p => p.Operation == Text(x,"operation_id") || (string.IsNullOrEmpty(p.Operation) && p.Key == Text(x,"request_key") && p.Style == Text(x,"style_id")))
                                 : Text(x, "request_key") == key))
                .ToArray()
            : [];
        foreach (var target in cloudTargets)
            await client.DeleteAsync("garments/" + Uri.EscapeDataString(_garment) + "/auto-boards/" + Uri.EscapeDataString(Text(target, "operation_id") ?? ""), _lifetime.Token);
        foreach (var failure in owned) CleanupFailedPendingBoards(failure);
        // Only failed cloud entries are dropped from the local list here. Paused ones stay until a
        // refresh from the cloud.
        _groupActivity.RemoveAll(x=>x.State=="FAILED" && (key is null || x.Key==key));
        UpdateGroupActivityNotice();
        _ = RenderGalleryAsync();
        _ = LoadRecordsAsync(false);
    }

    private async Task LoadGroupCoverAsync(JsonElement product, Image cover, TextBlock placeholder, TextBlock counts, CancellationToken ct, SemaphoreSlim gate)
    {
        if (_demo) { await LoadProductCardAsync(product, cover, placeholder, counts, ct, gate); return; }
        var client = _client;
        var scope = _scope;
        var garment = Text(product, "garment_id");
        var dispatcher = DispatcherQueue;
        // ProductCardLoader (.NestedHelpers.cs) holds the gate, which limits how many product cards load at once,
        // and fills the card's counts and cover.
        await Task.Run(() => new ProductCardLoader
        {
            dispatcher = dispatcher, ct = ct, cover = cover, scope = scope, page = this, client = client, gate = gate,
            garment = garment, counts = counts, product = product, placeholder = placeholder,
        }.LoadAsync()).ConfigureAwait(false);
    }

    private void CancelGroupDownloadClick(object sender, RoutedEventArgs e) => _groupDownloadRequest?.Cancel();

    private async void LoadModelPhotoFilter()
    {
        // Only one filter pass runs at a time. A second call while one is loading returns at once.
        if (_modelPhotoFilterLoading || _client is null) return;
        _modelPhotoFilterLoading = true;
        var client = _client;
        var scope = _scope;
        var request = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            _modelPhotoFilterRequest = request;
            try
            {
                var ids = new HashSet<string>();
                // The set is published before it is filled, so the list can render partial matches
                // as each batch finishes.
                _modelPhotoProducts = ids;
                var products = _products.Where(p => !IsArchived(p)).ToArray();
                var completed = 0;
                var failed = 0;
                // Products are checked three at a time to limit parallel requests.
                foreach (var batch in products.Chunk(3))
                {
                    request.Token.ThrowIfCancellationRequested();
                    CheckIdentity();
                    // The pass stops quietly if the client or scope changed between batches, so
                    // results from an old account are not shown.
                    if (!ReferenceEquals(client, _client) || scope != _scope) return;
                    var results = await Task.WhenAll(batch.Select(async product =>
                    {
                        var garment = Text(product, "garment_id")!;
                        try
                        {
                            var records = await client.ListPagesAsync("garments/" + Uri.EscapeDataString(garment) + "/records", 100, ct: request.Token).ConfigureAwait(false);
                            return (AIVideoStudio.Core.Services.GarmentModelPhotoExport.Select(records).Length > 0 ? garment : null, false);
                        }
                        catch (OperationCanceledException) { throw; }
                        catch { return ((string?)null, true); }
                    }));
                    request.Token.ThrowIfCancellationRequested();
                    CheckIdentity();
                    if (!ReferenceEquals(client, _client) || scope != _scope) return;
                    foreach (var result in results)
                    {
                        if (result.Item1 is not null) ids.Add(result.Item1);
                        if (result.Item2) failed++;
                    }
                    completed += batch.Length;
                    // Progress is written only while the model-photo filter, index 2, is the
                    // selected product state.
                    if (ProductState?.SelectedIndex == 2)
                    {
                        RenderProducts(false);
                        ProductCount.Text += $" · 已检查 {completed}/{products.Length}";
                        LibraryEmpty.Visibility = Visibility.Collapsed;
                    }
                }
                CheckIdentity();
                if (!ReferenceEquals(client, _client) || scope != _scope) return;
                _modelPhotoProducts = ids;
                RenderProducts(false);
                if (failed > 0 && ProductState?.SelectedIndex == 2)
                {
                    ProductCount.Text += $" · {failed} 件读取失败";
                    Message($"已完成筛选，{failed} 件商品未能读取，请刷新重试。", InfoBarSeverity.Warning);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Message("模特图筛选失败：" + ex.Message, InfoBarSeverity.Error); ProductCount.Text = "筛选失败，请刷新重试"; }
            finally
            {
                // After a cancelled pass the filter is cleared, not left as a partial set. The
                // request field is cleared only if no newer pass has replaced it.
                _modelPhotoFilterLoading = false; if(ReferenceEquals(_modelPhotoFilterRequest,request)) _modelPhotoFilterRequest=null; if(request.IsCancellationRequested) _modelPhotoProducts=null;
            }
        }
        finally { request?.Dispose(); }
    }
}
