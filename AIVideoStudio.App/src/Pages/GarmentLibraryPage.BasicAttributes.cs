/*
 * Builds and shows a modal dialog for reviewing and editing a garment's basic attributes:
 * category, colours each tied to a reference picture, fit, length, features and summary. The
 * dialog also offers a paged review of the garment's original pictures. Local functions and
 * lambdas inside ShowBasicAttributesAsync share captured state: the colour rows, the set of
 * selected picture ids, the review objects, a working flag and a linked cancellation source.
 * Recognition sends the selected ids to the attribute client and feeds the returned draft through
 * ApplyReport. Save validates the colours, writes the picture reviews and then the attributes.
 * Closing the dialog cancels pending requests, and the bulk button hides the dialog so supplier
 * import can open after it.
 */
using static AIVideoStudio.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Returns at once unless no attribute dialog is open, the garment is not archived, basic
    /// attributes are loaded, and both a garment and an attribute client exist.
    /// </summary>
    private async Task ShowBasicAttributesAsync()
    {
        var basicAttributesAvailable = _basicAttributesLoaded;
        // Only an exact true for the loaded flag passes this guard.
        if (_attributeDialogOpen || _archived || basicAttributesAvailable != true) return;
        var garment = _garment; if (garment == null) return;
        var client = AttributeClient(); if (client == null) return;
        // Set before the first await so a second call stops at the guard. It is cleared in the
        // finally block after the dialog closes, or earlier by a successful save.
        _attributeDialogOpen = true;
        // 关闭弹窗须终止尚未完成的保存/识别请求。
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // Snapshot taken at open time. Save reads request_category, product_type and
        // measurement_source from this snapshot, falling back to the stored attributes when a
        // value is empty. A later recognition result does not change these three fields.
        var draftReport = _basicAttributeReport;
        // Cloned JsonElements stay readable independently of the document that holds
        // _basicAttributes.
        var colorReferences = AttributeArray(_basicAttributes, "colors").Select(x => x.Clone()).ToArray();
        // Keeps top-level product-material assets that are not flagged deleted: no parent_id and
        // no source_ids, so derived pictures are excluded.
        var originals = _records.Where(r => Text(r, "kind") == "ASSET" && Text(r, "deleted") is not ("1" or "True" or "true" or "2") && GarmentMaterialPresentation.IsProductMaterial(Text(Payload(r), "asset_type"), Text(Payload(r), "reference_role")) && Text(r, "parent_id").Length == 0 && AttributeArray(r, "source_ids").Count() == 0).ToList();
        var secondary = (Style)Resources["GarmentSecondaryButton"]; var inputStyle = (Style)Resources["GarmentAttributeInput"]; var choiceStyle = (Style)Resources["GarmentAttributeChoice"];
        var fields = new StackPanel { Spacing = 16, MaxWidth = 600, HorizontalAlignment = HorizontalAlignment.Stretch };
        fields.Children.Add(new TextBlock { Text = Heading.Text, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        fields.Children.Add(new TextBlock { Text = "结合商品图、上身图、尺寸表和细节资料识别。结果先核对，保存后才更新商品。", TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        var category = Input("品类", Text(_basicAttributes, "category"), 80);
        fields.Children.Add(new TextBlock { Text = "颜色及对应图片", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        var colorPanel = new StackPanel { Spacing = 8 };
        fields.Children.Add(colorPanel);
        // The TextBox reference is each row's identity. Both removal and picker selection look a
        // row up by ReferenceEquals on it, and the HashSet is mutated in place by the picker.
        var colorFields = new List<(TextBox Name, HashSet<string> SourceIds)>();
        // 弹窗内的临时参考图面板；null 表示当前编辑器不提供该能力。
        Action<FrameworkElement, Action>? showPicturePicker = null;
        Action? closePicturePicker = null;
        // Called with default to add a blank row. Rows built before showPicturePicker is assigned
        // would get the plain TextBox only.
        void AddColor(JsonElement value)
        {
            // Ids are compared ordinally, and blank or whitespace ids are dropped.
            var name = new TextBox { Text = Text(value, "name"), Width = 150, Style = inputStyle, VerticalAlignment = VerticalAlignment.Center }; var ids = AttributeArray(value, "source_ids").Select(x => x.GetString()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!).ToHashSet(StringComparer.Ordinal); colorFields.Add((name, ids));
            var remove = IconButton(Symbol.Delete, "从当前弹窗移除；未保存前不影响商品");
            var row = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) } } };
            // Removing the last row immediately adds a blank one, so the editor always shows at
            // least one colour row.
            remove.Click += (_, _) => { colorFields.RemoveAll(c => ReferenceEquals(c.Name, name)); colorPanel.Children.Remove(row); if (colorFields.Count == 0) AddColor(default); };
            // 没有图片预览时保留原来的编辑框与删除按钮，可视化选择器只增强桥面板。
            FrameworkElement editor = name;
            // The starting rows are built only once showPicturePicker is assigned below, so every
            // row of this dialog gets the visual reference editor; a null picker keeps the plain TextBox.
            if (showPicturePicker != null)
            {
                editor = AttributePicture.ReferenceEditor(_records, name, colorReferences, showPicturePicker, closePicturePicker);
            }
            Grid.SetColumn(editor, 0); Grid.SetColumn(remove, 1); row.Children.Add(editor); row.Children.Add(remove); colorPanel.Children.Add(row);
        }
        var add = Action("添加颜色", Symbol.Add); add.Click += (_, _) => AddColor(default); fields.Children.Add(add);
        // TokenComboBox preselects the stored value only if it is in the list; otherwise it
        // selects the first item, "未填写".
        var fit = TokenComboBox("宽松程度（尺码表自动判断，可修改）", "fit", ["未填写", "待确认", "紧身", "修身", "合体", "宽松", "廓形"]);
        var length = TokenComboBox("衣长 / 裤长（尺码表自动判断，可修改）", "length", ["未填写", "待确认", "短款", "常规", "中长", "长款"]);
        var features = Input("关键特征", Text(_basicAttributes, "features"), 1000, true);
        var summary = Input("版型简述", Text(_basicAttributes, "summary"), 1500, true);
        const int maxSupportingSources = 26;
        // 图片资料可以独立修正错误类型或方向；勾选只决定这张图是否参加本次识别。
        var selectedSources = originals.Select(Id).Take(maxSupportingSources).ToHashSet(StringComparer.Ordinal); GridView? materialGrid = null;
        // Each review is built once here, with ActualSize computed against the initial selection.
        // The same objects are edited by the grid and later sent by Save.
        var sourceReviews = originals.Select(record => new GarmentSourceReview(record, GarmentMaterialPresentation.ActualSize(record, selectedSources))).ToArray();
        var materialPanel = new StackPanel { Spacing = 8 };
        materialPanel.Children.Add(new TextBlock { Text = "直接核对图片并修改用途、方向和颜色；勾选只决定是否参加 AI 识别。点击保存属性才保存人工修改。", FontSize = 13, TextWrapping = TextWrapping.Wrap });
        materialGrid = new GridView { SelectionMode = ListViewSelectionMode.None, HorizontalAlignment = HorizontalAlignment.Stretch };
        materialPanel.Children.Add(materialGrid);
        var materialPager = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var materialPrevious = Action("上一页"); var materialNext = Action("下一页"); var materialPageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        materialPager.Children.Add(materialPrevious); materialPager.Children.Add(materialNext); materialPager.Children.Add(materialPageLabel); materialPanel.Children.Add(materialPager);
        var materialPage = 0;
        // Parallel arrays: index i of reviewLabels is the label for reviewKinds[i]. A review kind
        // missing from the list gives index -1, so no item is selected.
        var reviewKinds = new[] { "PRODUCT_SOURCE", "COLOR_COLLECTION", "DETAIL", "DETAIL_COLLECTION", "SIZE_CHART", "COMPOSITION_LABEL", "WORN", "OTHER" };
        var reviewLabels = new[] { "单色商品图", "颜色合集", "细节图", "细节合集", "尺码表", "成分图", "上身图", "其他资料" };
        // Each picture's review: whether it joins the recognition, its use, view and colours, edited in place.
        FrameworkElement ReviewEditor(GarmentSourceReview review)
        {
            // The thumbnail load is not awaited, so the editor appears before its image does.
            var image = new Image { Height = 120 }; _ = LoadSourceThumbnailAsync(image, review.Record);
            var select = new CheckBox { Content = "参加识别", IsChecked = selectedSources.Contains(review.Id) };
            select.Checked += (_, _) => selectedSources.Add(review.Id); select.Unchecked += (_, _) => selectedSources.Remove(review.Id);
            var kind = new ComboBox { ItemsSource = reviewLabels, SelectedIndex = Array.IndexOf(reviewKinds, review.Kind), Style = choiceStyle };
            // The -1 guard skips the event raised when the selection is cleared.
            kind.SelectionChanged += (_, _) => { if (kind.SelectedIndex >= 0) review.Kind = reviewKinds[kind.SelectedIndex]; };
            var view = new ComboBox { ItemsSource = new[] { "正面", "背面", "多面", "未知" }, SelectedIndex = Array.IndexOf(new[] { "FRONT", "BACK", "MULTI", "UNKNOWN" }, review.View), Style = choiceStyle };
            // Index 3 and a cleared selection (-1) both map to UNKNOWN.
            view.SelectionChanged += (_, _) => review.View = view.SelectedIndex switch { 0 => "FRONT", 1 => "BACK", 2 => "MULTI", _ => "UNKNOWN" };
            var color = new TextBox { Text = review.ColorText, PlaceholderText = "颜色，多个用 / 分隔", Style = inputStyle };
            color.TextChanged += (_, _) => review.ColorText = color.Text;
            return new StackPanel { Width = 180, Spacing = 6, Children = { image, select, kind, view, color } };
        }
        void RenderMaterials()
        {
            // Pages hold 6 items. Each render rebuilds the editors, so they read the current
            // review state. For example, with 13 reviews on page index 2, Skip(12) shows only the
            // 13th review.
            materialGrid.ItemsSource = sourceReviews.Skip(materialPage * 6).Take(6).Select(ReviewEditor).ToArray();
            // With 13 reviews, pages = ceil(13/6.0) = 3. Max keeps at least one page, so an empty
            // list reads "第 1 / 1 页" with both buttons disabled.
            var pages = Math.Max(1, (int)Math.Ceiling(sourceReviews.Length / 6.0));
            materialPrevious.IsEnabled = materialPage > 0; materialNext.IsEnabled = materialPage < pages - 1; materialPageLabel.Text = $"第 {materialPage + 1} / {pages} 页";
        }
        materialPrevious.Click += (_, _) => { materialPage = Math.Max(0, materialPage - 1); RenderMaterials(); };
        // Pages are recomputed here and clamped, so Next never moves past the last page.
        materialNext.Click += (_, _) => { var pages = Math.Max(1, (int)Math.Ceiling(sourceReviews.Length / 6.0)); materialPage = Math.Min(pages - 1, materialPage + 1); RenderMaterials(); };
        RenderMaterials();
        fields.Children.Add(new Expander { Header = $"图片资料 · 可视化修改（{originals.Count} 张，识别最多选 {maxSupportingSources} 张）", Content = materialPanel, HorizontalAlignment = HorizontalAlignment.Stretch });
        // 自动识别与采用草稿按业务顺序放在图片资料操作之后，避免先选参考图却看不到后续按钮。
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Recognition needs at least one original picture and is off in demo mode.
        var recognize = Action("综合识别资料", Symbol.Find); recognize.IsEnabled = originals.Count > 0 && !_demo;
        var apply = Action("采用识别草稿", Symbol.Accept); apply.Visibility = Visibility.Collapsed;
        var progress = new ProgressRing { Width = 20, Height = 20, IsActive = false, Visibility = Visibility.Collapsed };
        // 支持新生成商品，也支持为当前已加载的商品补入缺失图片，匹配线下单独存放的资料。
        var bulk = Action("从文件夹批量补充资料", Symbol.Add); bulk.IsEnabled = !_demo;
        foreach (var actionButton in new[] { recognize, apply, bulk }) { actionButton.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["PrimaryActionButtonStyle"]; actionButton.MinHeight = 40; actionButton.Padding = new Thickness(12, 8, 12, 8); actionButton.FontSize = 14; actionButton.HorizontalAlignment = HorizontalAlignment.Left; }
        actions.Children.Add(recognize); actions.Children.Add(apply); actions.Children.Add(progress); actions.Children.Add(bulk); fields.Children.Add(actions);
        var notice = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 13 }; fields.Children.Add(notice);
        var reportPanel = new StackPanel { Spacing = 8 };
        // 识别草稿随弹窗生命周期绑定；关闭弹窗后丢弃，避免旧草稿应用到下一个商品任务。
        JsonElement? currentDraftReport = draftReport;
        fields.Children.Add(new Expander { Header = "资料类型、尺寸与识别依据", Content = reportPanel, HorizontalAlignment = HorizontalAlignment.Stretch });
        // For a 760-pixel-high window, 760 - 230 = 530 fits inside the 200–620 clamp. A 1000-pixel
        // window gives 770, which is clamped to 620.
        var formScroll = new ScrollViewer { Content = fields, MaxHeight = Math.Clamp(XamlRoot.Size.Height - 230, 200, 620), VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Disabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(0, 0, 12, 0) };
        var pickerHost = new Border { Visibility = Visibility.Collapsed };
        // The form and the picker share one grid cell; only one of them is visible at a time.
        var content = new Grid { MaxWidth = 600, HorizontalAlignment = HorizontalAlignment.Stretch }; content.Children.Add(formScroll); content.Children.Add(pickerHost);
        // The primary button is Cancel and the secondary is Save. In demo mode the secondary
        // button is disabled.
        var dialog = new ContentDialog { Title="商品基础属性", XamlRoot=XamlRoot, RequestedTheme=ElementTheme.Dark, Content=content, PrimaryButtonText="取消", SecondaryButtonText=_demo ? "只读预览" : "保存属性", IsSecondaryButtonEnabled = !_demo, DefaultButton=ContentDialogButton.None, PrimaryButtonStyle=secondary, SecondaryButtonStyle=(Style)Microsoft.UI.Xaml.Application.Current.Resources["PrimaryActionButtonStyle"] };
        // Assigned after AddColor is defined but before the rows are built below, so every initial
        // row gets the visual editor.
        closePicturePicker = () => { pickerHost.Visibility = Visibility.Collapsed; fields.Visibility = Visibility.Visible; };
        showPicturePicker = (owner, callback) =>
        {
            void select(JsonElement record)
            {
                // owner is the row's TextBox. If that row was removed, FirstOrDefault returns a
                // default tuple whose SourceIds is null, and the check below stops.
                var color = colorFields.FirstOrDefault(c => ReferenceEquals(c.Name, owner));
                if (color.SourceIds == null || !GarmentSourceReview.CanUseAsReference(record)) return;
                // The pick replaces the colour's earlier ids, so the save step keeps this picture.
                var id = Text(record, "id"); color.SourceIds.Clear(); color.SourceIds.Add(id); closePicturePicker?.Invoke(); callback();
            }
            var overlay = new StackPanel { Spacing = 12, MaxWidth = 600, HorizontalAlignment = HorizontalAlignment.Stretch };
            overlay.Children.Add(new TextBlock { Text="选择颜色参考图", FontWeight=Microsoft.UI.Text.FontWeights.SemiBold });
            overlay.Children.Add(new TextBlock { Text="只有已确认的商品图与细节图可作为自动识别依据；成分图或上身图需要先通过「图片资料」改为商品图。尺码表和类型不清的图片不提供选择入口。", TextWrapping=TextWrapping.Wrap, FontSize=13 });
            AttributePicture.ReferencePicker(_records, owner, select, true, overlay);
            var back = new Button { Content="返回属性", Style=secondary }; back.Click += (_,_) => closePicturePicker?.Invoke(); overlay.Children.Add(back);
            pickerHost.Child = new ScrollViewer { Content=overlay, MaxHeight = Math.Clamp((XamlRoot?.Size.Height ?? 760) - 230, 200, 620), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            fields.Visibility = Visibility.Collapsed; pickerHost.Visibility = Visibility.Visible;
        };
        // Rows are created here, once both picker delegates exist. An empty colour list still
        // yields one blank row.
        foreach (var value in colorReferences) AddColor(value); if (colorFields.Count == 0) AddColor(default);
        dialog.PrimaryButtonClick += (_, _) => closePicturePicker?.Invoke();
        // For an 800-pixel-wide window, the max width is min(720, 768) = 720.
        var sub=new SolidColorBrush(Windows.UI.Color.FromArgb(255,183,166,249)); foreach(var key in new[]{"TextControlBorderBrushFocused","ComboBoxBorderBrushFocused","AccentFillColorDefaultBrush","AccentFillColorSecondaryBrush","CheckBoxCheckBackgroundFillChecked","CheckBoxCheckBackgroundStrokeChecked"}) dialog.Resources[key]=sub; dialog.Resources["ContentDialogMaxWidth"]=Math.Min(720, XamlRoot.Size.Width-32);
        // Cancelling either the page lifetime or the dialog's own source closes the picker on the
        // UI thread. The registration is disposed when the method returns.
        using var closeRegistration = lifetime.Token.Register(() => DispatcherQueue.TryEnqueue(() => closePicturePicker?.Invoke()));
        // working is shared by recognize and Save, so only one request runs at a time.
        // UpdateReport stores the draft before applying it to the form.
        var working = false; var supplementAfterSave = false; void UpdateReport(JsonElement value) { ApplyReport(currentDraftReport = value, category, fit, length, features, summary, colorFields, reportPanel, apply, notice, formScroll, dialog.HorizontalAlignment); }
        if (draftReport is { } initialDraft) UpdateReport(initialDraft);
        if (_demo) { notice.Text = "这是本地只读预览，不能识别或保存线上商品。请在正常版本登录主号后编辑。"; }

        recognize.Click += async (_, _) =>
        {
            if (working) return; working = true; notice.Text = ""; recognize.IsEnabled = false; apply.Visibility = Visibility.Collapsed; progress.Visibility = Visibility.Visible; progress.IsActive = true;
            // Ids are sorted ordinally so the request lists them in a stable order regardless of
            // the order they were checked in.
            try { var result = await client.RecognizeAsync(garment, 26, selectedSources.Order(StringComparer.Ordinal).ToArray(), lifetime.Token); currentDraftReport = result; apply.Visibility = Visibility.Visible; UpdateReport(result); }
            catch (OperationCanceledException) { } catch (AIVideoStudio.Core.AIPortalAuthenticationRequiredException ex) { AIVideoStudio.Platform.Windows.ShellSession.ClearCredential(); ShowNotice("AI 服务登录已失效：" + (ex.ServiceMessage ?? ex.Message)); } catch (Exception ex) { ShowNotice("识别失败：" + ex.Message); } finally { progress.IsActive = false; progress.Visibility = Visibility.Collapsed; recognize.IsEnabled = true; working = false; }
        };
        // Reapplies the current draft, overwriting any manual edits made since the last apply.
        apply.Click += (_, _) => { if (currentDraftReport is { } draft) UpdateReport(draft); };
        dialog.SecondaryButtonClick += Save;
        // The import itself runs only after ShowAsync returns, and only if the page is alive and
        // the same garment is still loaded.
        bulk.Click += (_, _) => { supplementAfterSave = true; dialog.Hide(); };
        try {
        await dialog.ShowAsync();
        }
        finally
        {
            // Cancels any recognize or save still pending once the dialog has closed, whatever the
            // reason it closed.
            lifetime.Cancel();
            _attributeDialogOpen = false;
        }
        if (supplementAfterSave && !_lifetime.IsCancellationRequested && _garment == garment) await ShowSupplierImportAsync(garment);
        return;
        void ShowNotice(string text) => notice.Text = text;
        TextBox Input(string header, string text, int maxLength, bool multiline = false)
        {
            var box = new TextBox { Header = header, Text = text, MaxLength = maxLength, AcceptsReturn = multiline, TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap, MinHeight = multiline ? 72 : 0, Style = inputStyle };
            fields.Children.Add(box); return box;
        }
        ComboBox TokenComboBox(string header, string field, string[] items)
        {
            var current = Text(_basicAttributes, field);
            var box = new ComboBox { Header = header, ItemsSource = items, SelectedItem = items.Contains(current) ? current : items[0], Style = choiceStyle, HorizontalAlignment = HorizontalAlignment.Stretch };
            fields.Children.Add(box); return box;
        }
        // async void is needed for the event handler. The deferral keeps the dialog open until the
        // outcome is known, and args.Cancel decides whether it closes.
        async void Save(object? sender, ContentDialogButtonClickEventArgs args)
        {
            // Ignored while a recognize or save is running, or once the page is shutting down, so
            // requests never overlap on the shared working flag. While one is running the dialog
            // stays open, so the edits are not lost.
            if (working || _lifetime.IsCancellationRequested) { args.Cancel = working; return; }
            // args.Cancel must be set before deferral.Complete, which is why every path reaches
            // the finally block.
            var deferral = args.GetDeferral();
            working = true; notice.Text = "保存中…"; progress.Visibility = Visibility.Visible; progress.IsActive = true;
            try
            {
                // Each non-blank row uses the first reviewed original whose id is in its set, and
                // that review supplies role and status. A row whose ids match no original gets no
                // source and role 2, and then fails the check below.
                var colors = colorFields.Where(c => !string.IsNullOrWhiteSpace(c.Name.Text)).Select(c => { var image = sourceReviews.FirstOrDefault(x => c.SourceIds.Contains(Text(x.Record, "id"))); return new { name = c.Name.Text.Trim(), source_ids = image == null ? Array.Empty<string>() : new[] { Text(image.Record, "id") }, role = image?.Role ?? 2, review_status = image?.Status ?? GarmentMaterialReview.NeedsReview, review_note = image?.ReviewNote }; }).ToArray();
                // Checks run in order: at least one colour, no worn picture as a source, no
                // composition picture as a source, and finally every colour must have a source.
                if (colors.Length == 0) throw new InvalidOperationException("请至少填写一个颜色。");
                if (colors.Any(c => c.source_ids.Length > 0 && c.role == GarmentMaterialRoles.Style)) throw new InvalidOperationException("上身图不能作为颜色表达依据，请为颜色选择单色商品图或细节材质图。");
                if (colors.Any(c => c.source_ids.Length > 0 && c.role == GarmentMaterialRoles.Composition)) throw new InvalidOperationException("成分图不能作为颜色依据，请为颜色选择衣物本身的商品图或细节材质图。");
                if (colors.Any(c => c.source_ids.Length == 0)) throw new InvalidOperationException("每个颜色必须显式关联真实的表达参考图。");
                // Text fields are trimmed, and the evidence and assessment arrays are sent empty.
                // When neither the snapshot nor the stored attributes has measurement_source, a
                // placeholder with kind "none" and status "missing" is sent.
                var attributes = new { category = category.Text.Trim(), request_category = Text(draftReport, "request_category").Length==0?Text(_basicAttributes,"request_category"):Text(draftReport,"request_category"), product_type = Text(draftReport, "product_type").Length==0?Text(_basicAttributes,"product_type"):Text(draftReport,"product_type"), colors, fit = SupplierOptionText(fit), length = SupplierOptionText(length), features = features.Text.Trim(), summary = summary.Text.Trim(), evidence = new string[0], assessment = new string[0], uncertainty = Array.Empty<string>(), measurement_source = Element(draftReport, "measurement_source") ?? Element(_basicAttributes, "measurement_source") ?? new { kind = "none", status = "missing", values = new { }, source_ids = Array.Empty<string>(), size_labels = Array.Empty<string>(), uncertainty = Array.Empty<string>() }, evidence_summary = Element(_basicAttributes, "evidence_summary") ?? new { image_count = 0, basis = Array.Empty<string>() } };
                // Reviews are saved before the attributes, so a failing review save leaves the
                // attributes unchanged and keeps the dialog open.
                await client.SaveSourceReviewsAsync(garment, sourceReviews, lifetime.Token);
                // On success the dialog hides itself and clears supplementAfterSave, so a
                // completed save does not go on to open supplier import.
                var detail=await client.SaveAsync(garment,attributes,false,lifetime.Token); FinishSave(detail,notice); closePicturePicker?.Invoke(); dialog.Hide(); _attributeDialogOpen=false; supplementAfterSave = false;
            }
            catch(Exception ex) when(ex is not OperationCanceledException) { notice.Text="保存属性失败："+ex.Message; args.Cancel=true; }
            finally { progress.IsActive=false; progress.Visibility=Visibility.Collapsed; working=false; deferral.Complete(); }
        }
    }
}
