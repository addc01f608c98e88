using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.IO;
using System.Text.Json;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private static DetailProductionFacts BuildEditedFacts(
        DetailProductionFacts facts,
        DetailProductionFolderInput input,
        IReadOnlyDictionary<string, TextBox> textBoxes,
        string sizeText,
        IReadOnlyDictionary<string, ComboBox> roleCombos)
    {
        // This is an ordinal copy, so the incoming facts are never mutated. Fields without a text
        // box carry over unchanged.
        var fields = new Dictionary<string, DetailProductionValue>(facts.Fields, StringComparer.Ordinal);
        foreach (var entry in textBoxes)
        {
            var value = entry.Value.Text.Trim();
            var original = facts.Field(entry.Key);
            // Trimmed text that matches the stored value ordinally leaves the field and its
            // original evidence untouched. Only real edits become manual values, and an emptied
            // box removes the field.
            if (string.Equals(value, original, StringComparison.Ordinal)) continue;
            if (value.Length == 0) fields.Remove(entry.Key);
            else fields[entry.Key] = ManualValue(value);
        }

        // The size table is reparsed only when its text differs from the formatted original after
        // line-ending, trimming and blank-line normalization. An untouched table keeps its
        // original rows and evidence, even rows with missing cells that ParseSizeTable would
        // reject. If the original was empty and the box is still blank, the table stays empty.
        // Clearing a non-empty table goes to ParseSizeTable and throws, because it needs a header
        // and at least one row.
        var sizeRows = string.Equals(NormalizeText(sizeText), NormalizeText(FormatSizeTable(facts)), StringComparison.Ordinal)
            ? facts.SizeTable
            : ParseSizeTable(sizeText);
        var originalRoles = facts.ImageRoles.ToDictionary(item => item.ImageId, StringComparer.Ordinal);
        var roles = new List<DetailProductionImageRole>();
        for (var index = 0; index < input.Images.Count; index++)
        {
            var image = input.Images[index];
            originalRoles.TryGetValue(image.ImageId, out var original);
            // Every image in the current input must have a combo whose tag is a known role option.
            // One invalid image aborts the whole edit, so partial facts are never produced.
            if (!roleCombos.TryGetValue(image.ImageId, out var combo) ||
                combo.SelectedItem is not ComboBoxItem { Tag: string role } ||
                !ImageRoleOptions.Any(option => option.Item1 == role))
                throw new InvalidOperationException($"图片 {image.ImageId} 的角色无效。");
            // Order comes from the earlier role when there is one, otherwise from the 1-based
            // position in the input. Evidence falls back to the manual marker when the old one is
            // blank.
            roles.Add(new DetailProductionImageRole(image.ImageId, role,
                DetailProductionImageRole.ResolveEditorOrder(original, index + 1),
                original?.ColorName, string.IsNullOrWhiteSpace(original?.Evidence) ? "手动填写" : original.Evidence,
                true));
        }
        // Duplicate image IDs in the input would give two roles for one image, so they are
        // rejected here.
        if (roles.Select(item => item.ImageId).Distinct(StringComparer.Ordinal).Count() != roles.Count)
            throw new InvalidOperationException("图片角色必须覆盖当前商品全部原图，且不能重复。");
        // At least one hero is required. This also rejects an input with no images, because then
        // no roles are built.
        if (!roles.Any(item => item.Role == "hero"))
            throw new InvalidOperationException("请把一张商品主体图设为 hero。");

        // Conflicts and the string list are reset, and the document and image ID lists are rebuilt
        // from the current input, so the saved facts describe exactly this input. Colors,
        // attributes, sale sizes and main-image orders are carried over as they were.
        return new DetailProductionFacts(fields, sizeRows, facts.Colors, roles,
            Array.Empty<string>(), Array.Empty<DetailProductionConflict>(),
            input.Documents.Select(document => document.FileId).ToArray(),
            input.Images.Select(image => image.ImageId).ToArray(),
            facts.Attributes, facts.SaleSizes, facts.MainImageOrders);
    }

    private async Task SaveManualFactsAsync(
        ProductState state, DetailProductionFacts facts, bool skipAnalysisQuote = false)
    {
        if (state.Input is null) return;
        // Saving happens before any in-memory change. If the store throws, state still holds the
        // previous facts and fingerprint.
        await DetailProductionFactsStore.SaveAsync(state.FactsPath, state.Input, facts, _lifetime.Token);
        state.Facts = facts;
        // Recording the input fingerprint marks these facts as matching the current folder
        // contents.
        state.FactsInputFingerprint = state.Input.Fingerprint;
        try
        {
            // A failure while checking requirements counts as nothing missing, so saving still
            // completes and the status is not stuck waiting.
            state.MissingRequirements = DetailProductionAutomaticRecipeBuilder
                .FindMissingRequiredInformation(TemplateFor(state.TemplateId), state.Input, facts);
        }
        catch (Exception)
        {
            state.MissingRequirements = Array.Empty<DetailProductionAutomaticMissingRequirement>();
        }
        state.LastRunFailed = false;
        if (!skipAnalysisQuote)
        {
            state.ClearPreparation("资料已手动更新，正在获取最新分析报价…");
            await BeginQuotePreparationAsync([state], "资料已手动更新，正在获取最新分析报价…");
        }
        else state.ClearPreparation("资料已手动填写；不调用分析模型。");
        UpdateActions();
        // The missing-requirements message takes precedence over both the manual and the quote
        // status texts.
        state.Status.Text = state.MissingRequirements.Count > 0
            ? FormatWaitingStatus(state, "资料已保存，仍待补充")
            : skipAnalysisQuote
                ? "资料已手动填写；不调用分析模型，可直接生成详情。"
                : state.Preparation is null ? "资料已保存，分析报价获取中…" : "已就绪 · 详情 ¥1.00";
        state.RefreshVisuals();
    }

    private static DetailProductionFacts CreateBlankFacts(DetailProductionFolderInput input)
    {
        // Defaults are first image hero, second detail, the rest other, with 1-based order. An
        // input with no images gets no roles, and BuildEditedFacts later refuses that for lack of
        // a hero.
        var roles = input.Images.Select((image, index) => new DetailProductionImageRole(
            image.ImageId,
            index == 0 ? "hero" : index == 1 ? "detail" : "other",
            index + 1, null,
            index == 0 ? "手动指定主图" : index == 1 ? "手动指定细节" : "手动填写", true)).ToArray();
        return new DetailProductionFacts(
            new Dictionary<string, DetailProductionValue>(),
            Array.Empty<DetailProductionSizeRow>(), Array.Empty<DetailProductionColor>(), roles,
            Array.Empty<string>(), Array.Empty<DetailProductionConflict>(),
            input.Documents.Select(document => document.FileId).ToArray(),
            input.Images.Select(image => image.ImageId).ToArray(),
            null, null, null);
    }
    private static DetailProductionValue ManualValue(string value) => new(value,
        new[] { new DetailProductionEvidence("USER", "手动填写") }, true);
    private static string FormatSizeTable(DetailProductionFacts facts)
    {
        if (facts.SizeTable.Count == 0) return string.Empty;
        // The columns are the union of measurement keys in first-seen order. Rows with different
        // keys still line up under one header.
        var keys = facts.SizeTable.SelectMany(row => row.Measurements.Keys).Distinct(StringComparer.Ordinal).ToArray();
        if (keys.Length == 0) return string.Empty;
        // The header starts with "尺码", the same first cell ParseSizeTable accepts, so the output
        // parses back. A row missing a measurement gets an empty cell, which the parser rejects if
        // the table is edited.
        var rows = new List<string> { string.Join(",", new[] { "尺码" }.Concat(keys)) };
        foreach (var row in facts.SizeTable)
            rows.Add(string.Join(",", new[] { row.Size.Value }.Concat(keys.Select(key =>
                row.Measurements.TryGetValue(key, out var value) ? value.Value : string.Empty))));
        return string.Join("\r\n", rows);
    }

    private static IReadOnlyList<DetailProductionSizeRow> ParseSizeTable(string text)
    {
        // CR, LF and CRLF are all treated as line breaks, and blank lines are dropped before the
        // header check.
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n')
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (lines.Length < 2) throw new InvalidOperationException("尺码表至少需要一行表头和一行尺码。");
        // The delimiter is chosen once from the header: tab if present, which covers tables pasted
        // from a spreadsheet, otherwise comma. Data rows must use the same one. There is no
        // quoting, so a comma inside a value shifts the columns.
        var delimiter = lines[0].Contains('\t') ? '\t' : ',';
        var headers = lines[0].Split(delimiter, StringSplitOptions.TrimEntries);
        if (headers.Length < 2 || headers[0] is not ("尺码" or "size" or "SIZE"))
            throw new InvalidOperationException("尺码表第一行必须以「尺码」开头，后面跟测量项目，例如：尺码,衣长,胸围。");
        var keys = headers.Skip(1).ToArray();
        if (keys.Any(string.IsNullOrWhiteSpace) || keys.Distinct(StringComparer.Ordinal).Count() != keys.Length)
            throw new InvalidOperationException("尺码表测量项目不能为空或重复。");
        // At most 8 measurement columns are allowed, and the row count is capped by the template's
        // MaxSizeRows.
        if (keys.Length > 8) throw new InvalidOperationException("尺码表最多支持 8 个测量项目。");
        var rows = new List<DetailProductionSizeRow>();
        foreach (var line in lines.Skip(1))
        {
            var values = line.Split(delimiter, StringSplitOptions.TrimEntries);
            // Each row must have exactly as many cells as the header. For example, with the header
            // "尺码,衣长,胸围", the row "M,70" fails.
            if (values.Length != headers.Length) throw new InvalidOperationException($"尺码行「{line}」的列数与表头不一致。");
            var size = values[0].Trim();
            if (size.Length == 0) throw new InvalidOperationException("尺码不能为空。");
            var measurements = new Dictionary<string, DetailProductionValue>(StringComparer.Ordinal);
            for (var index = 0; index < keys.Length; index++)
            {
                var value = values[index + 1].Trim();
                if (value.Length == 0) throw new InvalidOperationException($"尺码 {size} 的「{keys[index]}」为空。");
                measurements[keys[index]] = ManualValue(value);
            }
            rows.Add(new DetailProductionSizeRow(ManualValue(size), measurements));
        }
        if (rows.Count == 0) throw new InvalidOperationException("尺码表没有有效尺码。");
        if (rows.Count > DetailProductionTemplateCatalog.Yep.MaxSizeRows)
            throw new InvalidOperationException($"尺码表最多支持 {DetailProductionTemplateCatalog.Yep.MaxSizeRows} 行。");
        return rows;
    }
    /// <summary>
    /// Lines are trimmed and empty lines removed, so only content differences count as an edit of
    /// the size table.
    /// </summary>
    private static string NormalizeText(string value) => string.Join("\n",
        value.Replace("\r\n", "\n").Replace('\r', '\n')
            .Split('\n', StringSplitOptions.TrimEntries)
            .Where(line => line.Length > 0));
#if false // an earlier per-product order kept on the card (MainImageOrder), which composition never read; EditMainImageOrderAsync (.MainOrderDialog) is built and, with composition, starts from the list order through ResolveMainImageOrder
    private async Task ShowMainImageOrderAsync(ProductState state)
    {
        if (state.Input is null) return;
        var sources = state.Input.Images.Where(image => MainImageExtensions.Contains(Path.GetExtension(image.SourcePath))).ToArray();
        // Reordering needs at least two source images with a main-image extension.
        if (sources.Length < 2)
        {
            await ShowMessageAsync("不能调整", "当前商品至少需要两张原始主图才能调整顺序。");
            return;
        }
        if (!await ConfirmMainImageOrderAsync(state, sources)) return;
        var fallbackOrder = sources.Select((image, index) => index).ToArray();
        var savedOrder = DetailProductionMediaSettingsStore.ResolveMainImageOrder(
            _mediaSettings, state.Input.Fingerprint, sources.Length);
        // The saved order is used only if its length matches the current source count. Otherwise
        // the sources keep their list order, 0..n-1.
        state.MainImageOrder = savedOrder.Length == sources.Length ? savedOrder : fallbackOrder;
        state.MainButton!.Content = "重新生成主图";
        state.Status.Text = "主图顺序已按新的原图清单保存。";
        state.RefreshVisuals();
        PageStatus.Text = $"主图顺序已记录：{state.TaskName}。";
    }
#endif
    private void LoadMediaSettings()
    {
        _mediaSettings = DetailProductionMediaSettingsStore.Load(MediaSettingsPath);
    }
    private async void BrandSettingsClick(object sender, RoutedEventArgs e) => await ShowBrandSettingsAsync();
    private async void MainImageSettingsClick(object sender, RoutedEventArgs e) => await ShowMainImageSettingsAsync();

    private async Task ShowBrandSettingsAsync()
    {
        var background = UiColor(_mediaSettings.MainBackground);
        var logoToggle = new ToggleSwitch { Header = "显示 Logo", IsOn = _mediaSettings.LogoEnabled, OnContent = "开启", OffContent = "隐藏" };
        var backgroundToggle = new ToggleSwitch { Header = "纯色背景", IsOn = _mediaSettings.BackgroundEnabled, OnContent = "开启", OffContent = "关闭" };
        var hex = new TextBox { Header = "背景色", Text = _mediaSettings.MainBackground, Width = 180, PlaceholderText = "#FFFFFF" };
        // The offsets are pixels from the centre of the 768-pixel preview asset; the settings keep
        // the logo's centre as fractions of the image, so 0.5 shows as 0.
        var x = new NumberBox { Header = "横向偏移 px（负左正右）", Value = LogoOffset(_mediaSettings.LogoX), Minimum = -3000, Maximum = 3000, SmallChange = 1 };
        var y = new NumberBox { Header = "纵向偏移 px（负上正下）", Value = LogoOffset(_mediaSettings.LogoY), Minimum = -3000, Maximum = 3000, SmallChange = 1 };
        var height = new NumberBox { Header = "Logo 高度 px", Value = _mediaSettings.LogoHeight, Minimum = 12, Maximum = 500, SmallChange = 1 };
        // The quote is entered as a double and stored as decimal, within 0.01–1.
        var quote = new NumberBox { Header = "分析报价 元（M4，≤ ¥1.00）", Value = (double)_mediaSettings.AnalysisQuote, Minimum = 0.01, Maximum = 1, SmallChange = 0.01, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline, NumberFormatter = new Windows.Globalization.NumberFormatting.DecimalFormatter() };
        var uploadHint = new TextBlock
        {
            Text = "编辑或新增任务文件夹时可直接拖入图片。主图无透明通道，正文切片可用透明。",
            Opacity = .72,
            TextWrapping = TextWrapping.Wrap,
            Width = 500
        };
        var colorPicker = new ColorPicker { Width = 500, IsAlphaEnabled = false, IsAlphaSliderVisible = false, Color = background };
        var preview = new Border { Width = 500, Height = 250, BorderBrush = ThemeBorder(), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12), Background = new SolidColorBrush(background) };
        var image = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        var sample = SettingsSampleImage();
        if (File.Exists(_mediaSettings.LogoPath)) image.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(_mediaSettings.LogoPath));
        if (sample != null)
        {
            image.Margin = new Thickness(110);
            preview.Child = new Grid { Children = { new Image { Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(sample)), Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill }, image } };
        }
        else
        {
            preview.Child = image;
        }
        void refreshPreview()
        {
            var chosen = UiColor(hex.Text);
            colorPicker.Color = chosen;
            // With the background toggle off, the preview shows white, not transparency.
            preview.Background = backgroundToggle.IsOn
                ? new SolidColorBrush(chosen)
                : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255));
            // Offsets and height are scaled by 250/768 for the 250 px preview. For example, an
            // offset of 300 moves the logo about 97.7 px, and LogoHeight = 40 gives 13 px, which is raised
            // to the 18 px minimum.
            var asset = 250d / 768;
            image.Opacity = logoToggle.IsOn ? 1 : 0;
            image.RenderTransform = new Microsoft.UI.Xaml.Media.TranslateTransform { X = x.Value * asset, Y = y.Value * asset };
            image.Height = Math.Max(18, height.Value * asset);
        }
        // Picker changes are written back as #RRGGBB text. The preview then re-reads that text, so
        // the hex box stays the single source of the color.
        colorPicker.ColorChanged += (_, _) => { hex.Text = $"#{colorPicker.Color.R:X2}{colorPicker.Color.G:X2}{colorPicker.Color.B:X2}"; refreshPreview(); };
        hex.TextChanged += (_, _) => refreshPreview();
        logoToggle.Toggled += (_, _) => refreshPreview();
        backgroundToggle.Toggled += (_, _) => refreshPreview();
        x.ValueChanged += (_, _) => refreshPreview();
        y.ValueChanged += (_, _) => refreshPreview();
        height.ValueChanged += (_, _) => refreshPreview();
        refreshPreview();
        var panel = new StackPanel { Width = 500, Spacing = 12, Children =
        {
            new TextBlock { Text = "主图默认显示 Logo（去掉 Logo 可关左上角开关）；无纯色背景开关时输出透明 PNG。预览按 1024×1024 资源比例缩放。" },
            logoToggle, backgroundToggle, hex, colorPicker,
            new Grid { ColumnSpacing = 12, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() }, Children = { new StackPanel { Spacing = 4, Children = { new TextBlock { Text = "Logo 文件：" + (File.Exists(_mediaSettings.LogoPath) ? Path.GetFileName(_mediaSettings.LogoPath) : "未选择，也可直接把 SVG/PNG 拖到这里") }, uploadHint } } } },
            new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 12, Children = { x, y, height } },
            quote,
            new TextBlock { Text = "分析报价用于解析图片角色与尺码表；无尺码表时只需少量输入费（默认 ¥0.01）。", Opacity = .72, TextWrapping = TextWrapping.Wrap, Width = 500 },
            preview
        } };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "基础设置",
            Content = panel,
            PrimaryButtonText = "保存",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await ShowDialogAsync(dialog) != ContentDialogResult.Primary) return;
        _mediaSettings = await DetailProductionMediaSettingsStore.SaveAsync(
            MediaSettingsPath, _mediaSettings with
        {
            LogoEnabled = logoToggle.IsOn,
            BackgroundEnabled = backgroundToggle.IsOn,
            MainBackground = hex.Text,
            LogoX = LogoCentre(x.Value),
            LogoY = LogoCentre(y.Value),
            LogoHeight = (int)height.Value,
            AnalysisQuote = (decimal)quote.Value
        });
        PageStatus.Text = SettlementTitle;
    }
    /// <summary>基础设置's logo offset: pixels from the centre of the 768-pixel preview asset, and back to the centre's fraction.</summary>
    private static double LogoOffset(double centre) => (centre - 0.5) * 768;
    private static double LogoCentre(double offset) => 0.5 + offset / 768;

    private async Task ShowMainImageSettingsAsync()
    {
        var order = new ComboBox
        {
            Header = "主图列表顺序",
            HorizontalAlignment = HorizontalAlignment.Left,
            ItemsSource = new[] { "默认", "原图意图由后向前 · 1:1 与 3:4 主图优先", "完全反向 · 1:1 与 3:4 主图优先" },
            SelectedIndex = _mediaSettings.MainCarouselOrder switch
            {
                DetailProductionMediaSettings.MainCarouselReversed => 2,
                DetailProductionMediaSettings.MainCarouselIntentOrdered => 1,
                _ => 0
            }
        };
        var grid = new Grid { ColumnSpacing = 8, Width = 380 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var picker = new NumberBox { Header = "回溯起始位置（1=最后一张）", Value = _mediaSettings.MainReversePickerValue, Minimum = 1, Maximum = 5, SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline, Margin = new Thickness(0, 8, 0, 0) };
        Grid.SetColumn(picker, 0);
        grid.Children.Add(picker);
        var skip = new NumberBox { Header = "跳过张数（按添加顺序）", Value = _mediaSettings.MainReverseSkip, Minimum = 0, Maximum = 5, SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline, Margin = new Thickness(0, 8, 0, 0) };
        Grid.SetColumn(skip, 1);
        grid.Children.Add(skip);
        var panel = new StackPanel { Width = 380, Spacing = 10, Children =
        {
            new TextBlock { Text = "仅影响 1:1 与 3:4 主图尺寸，不改变详情切片与图片提示词顺序。上一次确认的模特/商品顺序会普通继承到新商品；新增图片是空白状态。排序后会立即切回「重新生成主图」。", TextWrapping = TextWrapping.Wrap },
            order,
            grid
        } };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "主图顺序",
            Content = panel,
            PrimaryButtonText = "保存",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary
        };
        if (await ShowDialogAsync(dialog) != ContentDialogResult.Primary) return;
        _mediaSettings = await DetailProductionMediaSettingsStore.SaveAsync(MediaSettingsPath, _mediaSettings with
        {
            MainCarouselOrder = order.SelectedIndex switch
            {
                2 => DetailProductionMediaSettings.MainCarouselReversed,
                1 => DetailProductionMediaSettings.MainCarouselIntentOrdered,
                _ => DetailProductionMediaSettings.MainCarouselManual
            },
            MainReversePickerValue = (int)picker.Value,
            MainReverseSkip = (int)skip.Value
        });
        PageStatus.Text = $"主图顺序设置已保存；排序后请重新生成主图应用。{SettlementTitle}";
    }

    private static Windows.UI.Color UiColor(string value)
    {
        // Offsets 1, 3 and 5 read R, G and B from the normalized "#RRGGBB" string. For example,
        // "#1A2B3C" gives 26, 43, 60.
        var normalized = DetailProductionMediaSettings.NormalizeMainBackground(value);
        return Windows.UI.Color.FromArgb(255,
            Convert.ToByte(normalized.Substring(1, 2), 16),
            Convert.ToByte(normalized.Substring(3, 2), 16),
            Convert.ToByte(normalized.Substring(5, 2), 16));
    }

    private string? SettingsSampleImage()
    {
        foreach (var state in _products)
        {
            // The sample prefers the first resolved main source. Otherwise it takes the first
            // existing image, using the source file for main-image extensions and the analysis
            // copy for others.
            var main = MainImageSources(state).FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(main) && File.Exists(main)) return main;
            if (state.Input is not null)
            {
                foreach (var image in state.Input.Images)
                {
                    var candidate = MainImageExtensions.Contains(Path.GetExtension(image.SourcePath))
                        ? image.SourcePath
                        : image.AnalysisPath;
                    if (File.Exists(candidate)) return candidate;
                }
            }
        }
        return null;
    }

    private static IReadOnlyList<string> MainImageSources(ProductState state)
    {
        if (state.Input is null) return Array.Empty<string>();
        return DetailProductionMainImageSources.Resolve(state.Input, state.Facts);
    }

    private async Task MakeMainImagesAsync(ProductState state)
    {
        // _busy stops overlapping runs. The finally block always clears it and refreshes the
        // actions, even on failure or cancellation.
        if (_busy || state.Input is null) return;
        if (!TemplateFor(state.TemplateId).SupportsMainImages)
        {
            state.Status.Text = "当前模板只做详情页，没有 1:1 / 3:4 主图。";
            return;
        }
        _busy = true;
        UpdateActions();
        try { await ComposeMainImagesCoreAsync(state); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            state.Status.Text = "主图制作失败：" + ex.Message;
            PageStatus.Text = "主图制作失败：" + ex.Message;
            Services.Logger.Write("详情页主图制作失败：" + ex);
        }
        finally
        {
            _busy = false;
            UpdateActions();
        }
    }

    /// <summary>显示 Logo off leaves the logo out; 纯色背景 off puts the photos on white, as its preview shows.</summary>
    private static (string? Logo, string Background) MainImageBrand(DetailProductionMediaSettings settings) =>
        (settings.LogoEnabled && File.Exists(settings.LogoPath) ? settings.LogoPath : null, settings.BackgroundEnabled ? settings.MainBackground : "#FFFFFF");

    private async Task<bool> ComposeMainImagesCoreAsync(ProductState state)
    {
        if (state.Input is null) return false;
        var sources = MainImageSources(state);
        if (sources.Count == 0)
        {
            state.Status.Text = state.LastOutput is not null ? "详情页已完成；目录里没有主图原图，主图未生成。" : "目录里没有找到主图原图（根目录的商品/模特主图照片）。";
            return false;
        }
        var destination = OutputDirectoryFor(state.Folder);
        var mainDirectory = Path.Combine(destination, "主图");
        var (logo, background) = MainImageBrand(_mediaSettings);

        state.Status.Text = "正在按云端 1:1/3:4 逻辑制作主图…";
        PageStatus.Text = $"正在制作主图：{state.TaskName}（{sources.Count} 张原图 × 2 个尺寸）…";
        // Without facts no order plan is passed, and the composer uses its own default order; a
        // format with no order of its own follows 主图设置's list order.
        var orders = state.Facts is not null
            ? DetailProductionMainImagePlan.ComposeOrders(state.Facts, state.Input, sources,
                DetailProductionMediaSettingsStore.ResolveMainImageOrder(_mediaSettings, state.Input.Fingerprint, sources.Count))
            : null;
        // Composition runs off the UI thread. The token only stops the task if cancelled before it
        // starts.
        var result = await Task.Run(() => MainImageComposer.Compose(
            sources, mainDirectory, logo, _mediaSettings.LogoX, _mediaSettings.LogoY,
            _mediaSettings.LogoHeight, background, orders), _lifetime.Token);
        state.MainImages = result.Files;
        state.MainDirectory = mainDirectory;
        state.MainArchive = result.Archive;
        // An existing output directory from an earlier detail run is kept.
        state.OutputDirectory ??= destination;
        if (state.Facts is not null)
        {
            var factsPath = state.FactsExportPath;
            if (string.IsNullOrWhiteSpace(factsPath) && !string.IsNullOrWhiteSpace(state.OutputDirectory))
                factsPath = DetailProductionFactsExporter.FactsPathFor(
                    state.OutputDirectory, state.Facts, state.TaskName);
            // The facts JSON is rewritten only if it already exists on disk. A failed rewrite is
            // logged, and the main images still count as done.
            if (!string.IsNullOrWhiteSpace(factsPath) && File.Exists(factsPath))
            {
                try
                {
                    await DetailProductionFactsExporter.RewriteAfterMainImagesAsync(
                        factsPath, state.Input, state.Facts, result.Files, _lifetime.Token);
                    state.FactsExportPath = factsPath;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Services.Logger.Write("详情商品事实 JSON 更新主图清单失败：" + ex);
                }
            }
        }
        state.Output.Text = $"详情切片：{state.LastOutput?.DetailImages.Count ?? 0}；主图：{result.Files.Count}";
        state.MainButton.Content = "重新生成主图";
        state.Status.Text = state.LastOutput is not null
            ? "详情页和主图已完成。"
            : logo == null ? "主图已完成（未设置 Logo）。" : "主图已完成，Logo 位置已应用。";
        state.SetPhase(state.LastOutput is not null ? "已完成" : "主图完成", Windows.UI.Color.FromArgb(255, 98, 218, 126));
        state.RefreshVisuals();
        PageStatus.Text = $"主图完成：{result.Files.Count} 张 · {mainDirectory}{(logo == null ? "（未设置 Logo，可在「基础设置」上传）" : "（已应用自定义 Logo）")}";
        return true;
    }
    private async Task OpenPreviewAsync(ProductState state)
    {
        if (state.LastOutput is null)
        {
            await ShowMessageAsync("还没有预览", "请先完成这个商品的详情页和主图。");
            return;
        }

        var image = new Image
        {
            Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(state.LastOutput.DetailImages[0])),
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        var zoomHost = new Grid { MinWidth = 320, MinHeight = 220, Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), Children = { image } };
        var zoom = 1d;
        var panX = 0d;
        var panY = 0d;
        var pointerX = 0d;
        var pointerY = 0d;
        var dragging = false;
        void applyZoom()
        {
            image.RenderTransformOrigin = new Windows.Foundation.Point(.5, .5);
            image.RenderTransform = new CompositeTransform { ScaleX = zoom, ScaleY = zoom, TranslateX = panX, TranslateY = panY };
        }
        void changeZoom(double amount)
        {
            // Zoom stays within 0.5–6 in steps of 0.2. At 1 or below, pan is reset so the image
            // recenters.
            zoom = Math.Clamp(zoom + amount, .5, 6);
            if (zoom <= 1) { panX = 0; panY = 0; }
            applyZoom();
        }
        void step(int direction)
        {
            // Adding the count before the modulo makes stepping wrap around. For example, with 5
            // slices, going back from 0 gives 4.
            var index = (state.PreviewIndex + direction + state.LastOutput.DetailImages.Count)
                % state.LastOutput.DetailImages.Count;
            state.PreviewIndex = index;
            image.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(state.LastOutput.DetailImages[index]));
            // Each new slice starts unzoomed and centered.
            zoom = 1; panX = 0; panY = 0; applyZoom();
        }
        zoomHost.PointerWheelChanged += (_, e) => changeZoom(e.GetCurrentPoint(zoomHost).Properties.MouseWheelDelta > 0 ? .2 : -.2);
        // Dragging pans only while zoomed in. The pointer is captured so moves outside the host
        // still track.
        zoomHost.PointerPressed += (_, e) => { dragging = zoom > 1; pointerX = e.GetCurrentPoint(zoomHost).Position.X; pointerY = e.GetCurrentPoint(zoomHost).Position.Y; zoomHost.CapturePointer(e.Pointer); };
        zoomHost.PointerMoved += (_, e) =>
        {
            if (!dragging) return;
            var point = e.GetCurrentPoint(zoomHost).Position;
            panX += point.X - pointerX; panY += point.Y - pointerY; pointerX = point.X; pointerY = point.Y;
            applyZoom();
        };
        zoomHost.PointerReleased += (_, e) => { dragging = false; zoomHost.ReleasePointerCapture(e.Pointer); };

        var previous = new Button
        {
            Content = new FontIcon { Glyph = "\uE72B", FontSize = 15 },
            MinWidth = 40,
            Height = 40,
            CornerRadius = new CornerRadius(10),
            Background = ThemePanel(),
            BorderBrush = ThemeBorder(),
            Foreground = ThemeText()
        };
        ToolTipService.SetToolTip(previous, "上一张预览图");
        var next = new Button
        {
            Content = new FontIcon { Glyph = "\uE72A", FontSize = 15 },
            MinWidth = 40,
            Height = 40,
            CornerRadius = new CornerRadius(10),
            Background = ThemePanel(),
            BorderBrush = ThemeBorder(),
            Foreground = ThemeText()
        };
        ToolTipService.SetToolTip(next, "下一张预览图");
        previous.Click += (_, _) => step(-1);
        next.Click += (_, _) => step(1);

        var toolbar = new Border
        {
            Background = ThemePanel(),
            BorderBrush = ThemeBorder(),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(16, 12, 16, 12),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = "预览", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = ThemeText(), VerticalAlignment = VerticalAlignment.Center },
                    previous,
                    next
                }
            }
        };
        toolbar.SetValue(Grid.RowProperty, 0);
        var shell = new Grid
        {
            Width = 1120,
            Height = 700,
            Background = ThemeWindow(),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition()
            }
        };
        zoomHost.SetValue(Grid.RowProperty, 1);
        zoomHost.Margin = new Thickness(12);
        zoomHost.Background = ThemeWindow();
        zoomHost.BorderBrush = ThemeBorder();
        zoomHost.BorderThickness = new Thickness(1);
        zoomHost.CornerRadius = new CornerRadius(12);
        shell.Children.Add(toolbar);
        shell.Children.Add(zoomHost);
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = $"预览 · {state.TaskName}",
            Content = shell,
            CloseButtonText = "关闭"
        };
        dialog.KeyDown += (_, e) =>
        {
            if (e.Key == Windows.System.VirtualKey.Left) step(-1);
            else if (e.Key == Windows.System.VirtualKey.Right) step(1);
        };
        applyZoom();
        await ShowDialogAsync(dialog);
    }

    private AutomaticModelFixture? AutomaticFixture => _automaticFixture;

    /// <summary>
    /// True when the fixture variable is set but enabling was refused, so callers can tell this
    /// apart from normal mode.
    /// </summary>
    private bool AutomaticFixtureConfiguredButUnavailable() =>
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(AutomaticModelFixtureVariable)) &&
        _automaticFixture is null;

    private void InitializeAutomaticFixtureIfRequested()
    {
        var fixturePath = Environment.GetEnvironmentVariable(AutomaticModelFixtureVariable);
        // Already-enabled fixtures are not rebuilt.
        if (string.IsNullOrWhiteSpace(fixturePath) || _automaticFixture is not null) return;
        try
        {
            var dataRoot = Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT");
            // The fixture is enabled only when the data root is set explicitly, is absolute,
            // exists and equals the app's root directory. Any failed check leaves the fixture off
            // and shows the reason.
            if (string.IsNullOrWhiteSpace(dataRoot) || !Path.IsPathFullyQualified(dataRoot))
                throw new InvalidOperationException("确定性模型fixture只允许在显式AIVIDEO_DATA_ROOT隔离目录中使用。");
            var fullRoot = Path.GetFullPath(dataRoot);
            if (!Directory.Exists(fullRoot) ||
                !string.Equals(fullRoot, Path.GetFullPath(AppPaths.RootDirectory), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("隔离数据根目录尚未建立或与应用数据根不一致。");
            if (!Path.IsPathFullyQualified(fixturePath) || !File.Exists(fixturePath))
                throw new FileNotFoundException("确定性模型fixture文件不存在或不是绝对路径。", fixturePath);
            _automaticFixture = new AutomaticModelFixture(Path.GetFullPath(fixturePath),
                Path.Combine(fullRoot, "detail-production", "automatic-model-fixture-evidence.json"));
            // Evidence of the fixture run is written under the isolated root as soon as it is
            // enabled.
            _automaticFixture.WriteEvidence();
            PageStatus.Text = "隔离模拟模式已启用：模型回复来自JSON fixture，费用为模拟值；可点顶部批量生成详情或行内生成详情。";
            FeeCapText.Text = "详情页本机排版 · 免费（隔离模拟，不计费）";
        }
        catch (Exception ex)
        {
            PageStatus.Text = "模拟fixture未启用：" + ex.Message;
            Services.Logger.Write("详情自动模拟fixture拒绝启用：" + ex.GetType().Name + " " + ex.Message);
        }
    }

    private static string DemoDirectory =>
        Path.Combine(AppContext.BaseDirectory, "Assets", "DetailTemplateDemo", "hu-original-v1");
}
