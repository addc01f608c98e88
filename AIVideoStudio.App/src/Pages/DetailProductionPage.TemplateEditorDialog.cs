/*
 * Builds the "my detail templates" editor dialog entirely in code and returns it unshown. Every
 * control that handlers or helpers read later is stored on one TemplateEditorState object, which
 * each lambda captures and reads at event time, so controls assigned further down (Status,
 * PortraitStatus) already exist when a click fires. Edits to zoom, focus, model lines, portrait,
 * logo and section order all call ScheduleEditorPreview so the right-hand preview follows the
 * form. Save, delete and close are handled on the dialog's buttons. The last steps fill the picker
 * and form from the first private template before the caller shows the dialog.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private ContentDialog BuildTemplateEditor(string email)
    {
        // Current starts as the first private template, or null when the account has none.
        var state = new TemplateEditorState
        {
            Email = email,
            Current = _privateTemplates.FirstOrDefault()
        };
        state.Picker = new ComboBox { Header = "模板", MinWidth = 540, Width = 540 };
        state.Name = new TextBox { Header = "模板名称", MaxLength = 100, Width = 540 };
        state.Brand = new TextBox { Header = "品牌", MaxLength = 100, Width = 540 };
        // The NumberBox bounds keep typed and spun values inside 1.0–2.5, stepping 0.05 per spin.
        // It starts at 1.55.
        state.Zoom = new NumberBox
        {
            Header = "首屏裁切（1.0–2.5）",
            Minimum = 1.0,
            Maximum = 2.5,
            SmallChange = 0.05,
            Value = 1.55,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
            Width = 250
        };
        state.Focus = new ComboBox { Header = "首屏焦点", MinWidth = 200, Width = 200 };
        // The Tag strings "top" and "center" are the focus values; Content is only the visible
        // label.
        state.Focus.Items.Add(new ComboBoxItem { Content = "顶部", Tag = "top" });
        state.Focus.Items.Add(new ComboBoxItem { Content = "居中", Tag = "center" });
        state.Zoom.ValueChanged += (_, _) => ScheduleEditorPreview(state);
        state.Focus.SelectionChanged += (_, _) => ScheduleEditorPreview(state);
        // Each limit box gets a key, a header and the inclusive minimum and maximum that the
        // header text repeats, for example 1 and 4 for detail images.
        var details = LimitBox(state, "details", "细节图片数（1–4）", 1, 4);
        var looks = LimitBox(state, "looks", "搭配图片数（1–2）", 1, 2);
        var sizeRows = LimitBox(state, "size_rows", "尺码行（1–6）", 1, 6);
        var measurements = LimitBox(state, "measurements", "测量列（1–8）", 1, 8);
        var models = LimitBox(state, "models", "模特图数（1–20）", 1, 20);
        state.DetailsFit = ChoiceCombo(state, "细节图裁切", ("中间两块完整（推荐）", "mixed"), ("全部铺满", "cover"), ("全部完整", "contain"));
        state.GalleryModelFit = ChoiceCombo(state, "模特图显示", ("完整显示（推荐）", "contain"), ("铺满", "cover"));
        var modelContent = new StackPanel { Spacing = 6 };
        // Exactly four tag/value rows are built, matching the four text lines named in the
        // model_info section description. ModelLines keeps them in creation order.
        for (var index = 0; index < 4; index++)
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var tag = new TextBox { PlaceholderText = "标签", MaxLength = 40 };
            var value = new TextBox { PlaceholderText = "内容", MaxLength = 80 };
            tag.TextChanged += (_, _) => ScheduleEditorPreview(state);
            value.TextChanged += (_, _) => ScheduleEditorPreview(state);
            row.Children.Add(tag);
            row.Children.Add(value);
            // Only the value box is moved to column 1; the tag box stays in the default column 0,
            // which is 110 px wide.
            Grid.SetColumn(value, 1);
            state.ModelLines.Add((tag, value));
            modelContent.Children.Add(row);
        }
        state.PortraitPreview = new Image { Width = 64, Height = 80, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        var portraitLayout = new Grid { ColumnSpacing = 10 };
        portraitLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        portraitLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var portraitButtons = new StackPanel { Spacing = 6 };
        var pickPortrait = new Button { Content = "选择模特头像（可选）", FontSize = 12 };
        // A portrait is accepted only with a .png, .jpg or .jpeg extension, compared
        // case-insensitively, and a size from 1 to 5,242,880 bytes (5 × 1024 × 1024). A
        // 6,000,000-byte JPG is rejected with the status message. A rejection returns before any
        // state changes.
        pickPortrait.Click += async (_, _) =>
        {
            try
            {
                var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
                if (string.IsNullOrWhiteSpace(path)) return;
                var extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension is not (".png" or ".jpg" or ".jpeg"))
                {
                    state.Status.Text = "模特头像只支持 PNG/JPG。";
                    return;
                }
                var info = new FileInfo(path);
                if (!info.Exists || info.Length is <= 0 or > 5_242_880)
                {
                    state.Status.Text = "模特头像必须是 1 字节–5 MiB 的 PNG/JPG。";
                    return;
                }
                // Only the path is kept as pending here. Clearing RemovePortrait keeps the pick
                // and remove flags from both being set.
                state.PendingPortraitPath = path;
                state.RemovePortrait = false;
                state.PortraitStatus.Text = $"已选择头像，保存后写入模板：{Path.GetFileName(path)}";
                UpdatePortraitThumbnail(state);
                ScheduleEditorPreview(state);
            }
            catch (Exception exception)
            {
                state.Status.Text = "选择模特头像失败：" + exception.Message;
            }
        };
        var removePortrait = new Button { Content = "清除头像", FontSize = 12 };
        removePortrait.Click += (_, _) =>
        {
            // This is the mirror of a successful pick: any pending path is dropped and
            // RemovePortrait is set, then the thumbnail and preview are refreshed.
            state.PendingPortraitPath = null;
            state.RemovePortrait = true;
            state.PortraitStatus.Text = "已清除头像；保存后模特资料将回退到首张模特图。";
            UpdatePortraitThumbnail(state);
            ScheduleEditorPreview(state);
        };
        portraitButtons.Children.Add(pickPortrait);
        portraitButtons.Children.Add(removePortrait);
        state.PortraitStatus = new TextBlock { Text = "未选择头像：渲染时使用首张模特图。", FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Opacity = .8 };
        var modelLayout = new StackPanel { Spacing = 6 };
        modelLayout.Children.Add(portraitButtons);
        modelLayout.Children.Add(state.PortraitStatus);
        portraitLayout.Children.Add(state.PortraitPreview);
        portraitLayout.Children.Add(modelLayout);
        Grid.SetColumn(modelLayout, 1);
        var sizeLimits = new Grid { ColumnSpacing = 10 };
        sizeLimits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        sizeLimits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        sizeLimits.Children.Add(sizeRows);
        sizeLimits.Children.Add(measurements);
        Grid.SetColumn(measurements, 1);
        // Zoom was assigned above, so the null-forgiving operator only silences the nullable
        // warning.
        var heroContent = SectionContent(state.Zoom!, state.Focus);
        var detailsContent = SectionContent(details, state.DetailsFit);
        var looksContent = SectionContent(looks);
        var infoContent = SectionContent(new TextBlock { Text = "颜色与面料成分取自识别结果，自动换行显示，不需要设置数量。", FontSize = 12, Opacity = .8, TextWrapping = TextWrapping.Wrap });
        var sizeContent = SectionContent(sizeLimits);
        var modelInfoContent = SectionContent(modelContent, portraitLayout);
        var galleryContent = SectionContent(models, state.GalleryModelFit);
        // The ListView is used only for drag reordering, with selection turned off. Each row is an
        // Expander whose Tag holds the section id, which the drag handler reads back.
        state.SectionList = new ListView
        {
            SelectionMode = ListViewSelectionMode.None,
            CanReorderItems = true,
            CanDragItems = true,
            AllowDrop = true,
            ReorderMode = ListViewReorderMode.Enabled,
            MaxHeight = 620,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        // The container style makes each row fill the list width, removes item padding and leaves
        // a 4 px gap below each row.
        var itemStyle = new Style(typeof(ListViewItem));
        itemStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        itemStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(0)));
        itemStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, 0, 4)));
        state.SectionList.ItemContainerStyle = itemStyle;
        AddSectionRow(state, "hero", "首屏", "高度、裁切倍率与焦点", heroContent);
        AddSectionRow(state, "details", "细节展示", "细节图片数与裁切方式", detailsContent);
        AddSectionRow(state, "looks", "推荐搭配", "搭配图片数", looksContent);
        AddSectionRow(state, "info", "产品信息", "颜色与面料成分（自动取识别结果）", infoContent);
        AddSectionRow(state, "size", "尺码信息", "尺码行数与测量列", sizeContent);
        AddSectionRow(state, "model_info", "模特资料", "头像与 4 行文案", modelInfoContent);
        AddSectionRow(state, "gallery", "模特展示", "模特图数与显示方式", galleryContent);
        // ToList copies the default order, so later reassignment of SectionOrder never touches
        // DefaultSectionOrder. Rows are looked up by id in SectionRows, so every id in
        // DefaultSectionOrder must have been added by AddSectionRow above, or the indexer throws
        // KeyNotFoundException.
        state.SectionOrder = DefaultSectionOrder.ToList();
        foreach (var id in DefaultSectionOrder) state.SectionList.Items.Add(state.SectionRows[id]);
        // After a drag, the new order is read from the Expander Tags in current list order and
        // blank tags are skipped. If no id is found, the previous SectionOrder is kept. Drags
        // while Loading is set are ignored.
        state.SectionList.DragItemsCompleted += (_, _) =>
        {
            if (state.Loading) return;
            var order = state.SectionList.Items.OfType<Expander>().Select(item => item.Tag as string)
                .Where(key => !string.IsNullOrWhiteSpace(key)).ToList();
            if (order.Count > 0) state.SectionOrder = order!;
            ScheduleEditorPreview(state);
        };

        var form = new StackPanel { Spacing = 10, Width = 540 };
        form.Children.Add(state.Picker);
        form.Children.Add(state.Name);
        form.Children.Add(state.Brand);
        form.Children.Add(new TextBlock { Text = "区块（拖动左侧 ≡ 或点 ↑↓ 调整顺序；点开行设置参数）", FontSize = 12, Opacity = .8, TextWrapping = TextWrapping.Wrap });
        form.Children.Add(state.SectionList);
        var pickLogo = new Button { Content = "选择品牌 Logo（可选）", FontSize = 12 };
        pickLogo.Click += async (_, _) =>
        {
            try
            {
                var path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
                if (string.IsNullOrWhiteSpace(path)) return;
                // The logo path is only recorded as pending and shown in the status; a newly
                // selected template clears it.
                state.PendingLogoPath = path;
                state.Status.Text = "已选择 Logo，保存后替换首屏品牌字：" + Path.GetFileName(path);
                ScheduleEditorPreview(state);
            }
            catch (Exception exception) { state.Status.Text = "选择 Logo 失败：" + exception.Message; }
        };
        form.Children.Add(pickLogo);
        var importPack = new Button { Content = "导入模板包（PSD 编译产物）", FontSize = 12 };
        importPack.Click += async (_, _) =>
        {
            try
            {
                var folder = await FilePickerHelpers.PickFolderAsync(App.MainWindowHandle);
                if (string.IsNullOrWhiteSpace(folder)) return;
                // The template name is the folder's last path segment. Trailing separators are
                // trimmed first, because Path.GetFileName of "D:\packs\summer\" would return an
                // empty string rather than "summer". The brand text is passed trimmed.
                var imported = PrivateDetailTemplateStore.ImportPack(_accountScope, state.Email, folder, "hu-original-v1", Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), state.Brand.Text.Trim());
                // The pending logo is cleared because it was chosen for the previous template.
                state.Current = imported;
                state.PendingLogoPath = null;
                // The order matters here: the private template list is reloaded first so the
                // imported template is present when the picker is rebuilt, and the form is then
                // filled from the new Current.
                LoadPrivateTemplates();
                RefreshEditorPicker(state);
                LoadTemplateForm(state);
                state.Status.Text = "已导入模板包；保存后会写入当前账号的私有模板。";
            }
            catch (Exception exception) { state.Status.Text = "导入失败：" + exception.Message; }
        };
        form.Children.Add(importPack);
        state.ConfirmDelete = new CheckBox { Content = "确认删除当前模板" };
        form.Children.Add(state.ConfirmDelete);
        state.Status = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = .8 };
        form.Children.Add(state.Status);
        state.Preview = new Image { Width = 340, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        var preview = new StackPanel { Spacing = 8, Width = 360 };
        preview.Children.Add(new TextBlock { Text = "模板整体预览（实时 · 默认演示）", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, FontSize = 13 });
        state.PreviewHint = new TextBlock { Text = "正在准备实时预览…", FontSize = 11.5, Opacity = .8, TextWrapping = TextWrapping.Wrap };
        preview.Children.Add(state.PreviewHint);
        preview.Children.Add(state.Preview);
        var previewScroll = new ScrollViewer
        {
            Width = 360,
            MaxHeight = 760,
            Content = preview,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        var formScroll = new ScrollViewer
        {
            Width = 580,
            MaxHeight = 760,
            Content = form,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        var content = new Grid { ColumnSpacing = 16 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.Children.Add(formScroll);
        content.Children.Add(previewScroll);
        Grid.SetColumn(previewScroll, 1);
        var dialog = new ContentDialog
        {
            Title = "我的详情模板",
            Content = content,
            PrimaryButtonText = "保存",
            SecondaryButtonText = "删除当前模板",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot,
            Resources =
            {
                ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16),
                ["ContentDialogMaxWidth"] = 1150.0
            }
        };
        // The handler returns early while Loading is set, so selection changes made while the form
        // is being filled do not reload it. An empty or missing Tag means no template is selected.
        // Otherwise Current is the template whose Id matches ordinally, or null if none matches.
        state.Picker.SelectionChanged += (_, _) =>
        {
            if (state.Loading) return;
            var id = (state.Picker.SelectedItem as ComboBoxItem)?.Tag as string;
            state.Current = string.IsNullOrEmpty(id) ? null : _privateTemplates.FirstOrDefault(item => string.Equals(item.Id, id, StringComparison.Ordinal));
            state.PendingLogoPath = null;
            LoadTemplateForm(state);
        };
        // If saving throws, the message is shown and args.Cancel keeps the dialog open with the
        // user's edits; a successful save lets the dialog close.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            try { SaveTemplateForm(state); }
            catch (Exception exception) { state.Status.Text = "保存失败：" + exception.Message; args.Cancel = true; }
        };
        // On close, any pending preview token is cancelled and disposed, PreviewVersion is
        // incremented, and the preview folder is deleted recursively. IO and access-denied errors
        // during that cleanup are ignored so closing does not fail.
        dialog.Closed += (_, _) =>
        {
            state.PreviewCts?.Cancel();
            state.PreviewCts?.Dispose();
            state.PreviewCts = null;
            state.PreviewVersion++;
            try { if (Directory.Exists(_editorPreviewRoot)) Directory.Delete(_editorPreviewRoot, recursive: true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        };
        // Deleting requires the confirmation checkbox. args.Cancel is set on every path, so the
        // dialog stays open after a delete attempt and any exception message stays visible.
        dialog.SecondaryButtonClick += (_, args) =>
        {
            if (state.ConfirmDelete.IsChecked != true)
            {
                state.Status.Text = "请先勾选「确认删除当前模板」，再点删除。";
                args.Cancel = true;
                return;
            }
            try { DeleteTemplate(state); }
            catch (Exception exception) { state.Status.Text = "删除失败：" + exception.Message; }
            args.Cancel = true;
        };
        // The picker is filled before the form is loaded, so the form reflects the initial
        // Current.
        RefreshEditorPicker(state);
        LoadTemplateForm(state);
        return dialog;
    }
}
