/*
 * Builds and drives the private-template editor. Factory helpers create limit boxes, choice combos
 * and reorderable section rows, each leading to ScheduleEditorPreview, and all register in one
 * TemplateEditorState. LoadTemplateForm fills the controls from the current template's layout
 * while Loading is set, so previews requested during the fill return early. SaveTemplateForm
 * writes the form back to template.json and layout.json, copies the picked files and reloads the
 * template lists. Every key of DefaultSectionOrder needs a row from AddSectionRow before
 * LoadTemplateForm runs, since that method indexes SectionRows by those keys.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

/// <summary>The template editor's form: its controls, and the layout settings it keeps beside template.json.</summary>
public sealed partial class DetailProductionPage
{
    /// <summary>
    /// The preview skips the portrait file so it is never taken for the pack image.
    /// </summary>
    private const string EditorLogoFile = DetailProductionTemplateLayout.LogoFileName, EditorPortraitFile = DetailProductionTemplateLayout.PortraitFileName;

    /// <summary>
    /// Holds every control and flag of one editor instance for the helpers below. PreviewCts and
    /// PreviewVersion together let only the latest scheduled preview run.
    /// </summary>
    private sealed class TemplateEditorState
    {
        public string Email = "";
        public DetailProductionTemplate? Current;
        public ComboBox Picker = null!;
        public TextBox Name = null!, Brand = null!;
        public NumberBox Zoom = null!;
        public ComboBox Focus = null!, DetailsFit = null!, GalleryModelFit = null!;
        public readonly Dictionary<string, NumberBox> Limits = new(StringComparer.Ordinal);
        public readonly List<(TextBox Tag, TextBox Value)> ModelLines = [];
        public Image PortraitPreview = null!, Preview = null!;
        public TextBlock PortraitStatus = null!, Status = null!, PreviewHint = null!;
        /// <summary>
        /// Files picked but not yet copied. SaveTemplateForm copies them into the template
        /// directory; LoadTemplateForm clears only the portrait path and the removal flag.
        /// </summary>
        public string? PendingPortraitPath, PendingLogoPath;
        public bool RemovePortrait, Loading;
        public ListView SectionList = null!;
        public List<string> SectionOrder = [];
        public readonly Dictionary<string, Expander> SectionRows = new(StringComparer.Ordinal);
        public CheckBox ConfirmDelete = null!;
        public CancellationTokenSource? PreviewCts;
        public int PreviewVersion;
    }

    /// <summary>
    /// The box starts at its maximum and is registered in Limits under key so that load and save
    /// can find it. LoadTemplateForm also falls back to this maximum when a layout lacks the key.
    /// </summary>
    private NumberBox LimitBox(TemplateEditorState state, string key, string header, int minimum, int maximum)
    {
        var box = new NumberBox { Header = header, Minimum = minimum, Maximum = maximum, Value = maximum, SmallChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, Width = 250 };
        box.ValueChanged += (_, _) => ScheduleEditorPreview(state);
        state.Limits[key] = box;
        return box;
    }

    /// <summary>
    /// Each item carries its value in Tag, and load and save match choices by Tag rather than by
    /// label. The first choice is preselected.
    /// </summary>
    private ComboBox ChoiceCombo(TemplateEditorState state, string header, params (string Label, string Tag)[] choices)
    {
        var combo = new ComboBox { Header = header, MinWidth = 200 };
        foreach (var (label, tag) in choices) combo.Items.Add(new ComboBoxItem { Content = label, Tag = tag });
        combo.SelectedIndex = 0;
        combo.SelectionChanged += (_, _) => ScheduleEditorPreview(state);
        return combo;
    }

    private static StackPanel SectionContent(params UIElement[] children)
    {
        var panel = new StackPanel { Spacing = 8 };
        foreach (var child in children) panel.Children.Add(child);
        return panel;
    }

    /// <summary>One reorderable section row: the title with ↑↓ buttons, the section's settings inside.</summary>
    private void AddSectionRow(TemplateEditorState state, string key, string title, string subtitle, UIElement content)
    {
        // Swaps the key with its neighbour in SectionOrder and moves the same Expander in the
        // list, so the saved order matches the shown one. A move past either end, or for a key not
        // in the order, does nothing. Example: [a,b,c] with Move(-1) on b gives [b,a,c], and b's
        // row is reinserted at index 0.
        void Move(int step)
        {
            var index = state.SectionOrder.IndexOf(key);
            var target = index + step;
            if (index < 0 || target < 0 || target >= state.SectionOrder.Count) return;
            (state.SectionOrder[index], state.SectionOrder[target]) = (state.SectionOrder[target], state.SectionOrder[index]);
            state.SectionList.Items.Remove(state.SectionRows[key]);
            state.SectionList.Items.Insert(target, state.SectionRows[key]);
            ScheduleEditorPreview(state);
        }
        var up = new Button { Content = "↑", FontSize = 11 };
        var down = new Button { Content = "↓", FontSize = 11 };
        up.Click += (_, _) => Move(-1);
        down.Click += (_, _) => Move(1);
        var header = new Grid { ColumnSpacing = 6 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // ScheduleEditorPreview reads the title back from this first child by trimming ≡ and
        // spaces and splitting at " · ", so this format and child order must stay.
        header.Children.Add(new TextBlock { Text = $"≡  {title} · {subtitle}", VerticalAlignment = VerticalAlignment.Center });
        header.Children.Add(up); header.Children.Add(down);
        Grid.SetColumn(up, 1); Grid.SetColumn(down, 2);
        // The row is only registered here; LoadTemplateForm adds it to SectionList in the restored
        // order.
        state.SectionRows[key] = new Expander { Header = header, Content = content, Tag = key, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
    }

    private void RefreshEditorPicker(TemplateEditorState state)
    {
        // While Loading is true, ScheduleEditorPreview ignores any call made during the refill.
        state.Loading = true;
        try
        {
            state.Picker.Items.Clear();
            state.Picker.Items.Add(new ComboBoxItem { Content = "（新模板：请先导入模板包）", Tag = null });
            foreach (var template in _privateTemplates) state.Picker.Items.Add(new ComboBoxItem { Content = template.Name, Tag = template.Id });
            var selection = new TemplateSelection { state = state };
            // Selects the entry that TemplateSelection matches as current; with no match,
            // SelectedItem becomes null.
            state.Picker.SelectedItem = state.Picker.Items.OfType<ComboBoxItem>().FirstOrDefault(selection.IsCurrent);
        }
        finally { state.Loading = false; }
    }

    /// <summary>Fills the form from the current template and its layout.json; a template without one shows the defaults.</summary>
    private void LoadTemplateForm(TemplateEditorState state)
    {
        state.Loading = true;
        try
        {
            var directory = state.Current?.TemplateDirectory;
            // When the layout is null, every field below takes its default: zoom 1.55, each limit
            // at its box's maximum, focus top, details fit mixed, gallery fit contain.
            var layout = DetailProductionTemplateLayout.Read(directory);
            state.Name.Text = state.Current?.Name ?? "";
            state.Brand.Text = state.Current?.Brand ?? "";
            state.Zoom.Value = layout?.Zoom ?? 1.55;
            foreach (var (key, box) in state.Limits) box.Value = layout?.Limits.GetValueOrDefault(key, (int)box.Maximum) ?? box.Maximum;
            var safety = new SafetySelection { focus = layout?.Focus ?? "top", detailsFit = layout?.DetailsFit ?? "mixed", galleryFit = layout?.GalleryModelFit ?? "contain" };
            state.Focus.SelectedItem = state.Focus.Items.OfType<ComboBoxItem>().FirstOrDefault(safety.IsFocus);
            state.DetailsFit.SelectedItem = state.DetailsFit.Items.OfType<ComboBoxItem>().FirstOrDefault(safety.IsDetailsFit);
            state.GalleryModelFit.SelectedItem = state.GalleryModelFit.Items.OfType<ComboBoxItem>().FirstOrDefault(safety.IsGalleryFit);
            // Only as many model lines as the form has are filled. Extra saved lines are ignored,
            // and missing lines or cells clear their boxes.
            for (var index = 0; index < state.ModelLines.Count; index++)
            {
                var line = layout?.ModelLines.ElementAtOrDefault(index);
                state.ModelLines[index].Tag.Text = line?.ElementAtOrDefault(0) ?? "";
                state.ModelLines[index].Value.Text = line?.ElementAtOrDefault(1) ?? "";
            }
            // Keeps saved keys that still have a row, drops duplicates, then appends the default
            // keys the saved order lacks; an empty result falls back to the defaults. Example:
            // saved [b,x,b] with defaults [a,b,c] filters to [b] and ends as [b,a,c].
            state.SectionOrder = layout?.SectionOrder.Where(state.SectionRows.ContainsKey).Distinct().ToList() is { Count: > 0 } order
                ? order.Concat(DefaultSectionOrder.Except(order)).ToList() : DefaultSectionOrder.ToList();
            state.SectionList.Items.Clear();
            foreach (var key in state.SectionOrder) state.SectionList.Items.Add(state.SectionRows[key]);
            // The portrait choice and removal flag are reset on each load, while PendingLogoPath
            // is kept.
            state.PendingPortraitPath = null;
            state.RemovePortrait = false;
            state.ConfirmDelete.IsChecked = false;
            state.Status.Text = state.Current is null ? "还没有私有模板：请先导入模板包。" : "";
        }
        finally { state.Loading = false; }
        // These run after Loading is cleared, because ScheduleEditorPreview returns at once while
        // it is set.
        UpdatePortraitThumbnail(state);
        ScheduleEditorPreview(state);
    }

    /// <summary>Saves name and brand into template.json, the form into layout.json, and the picked logo and portrait beside them.</summary>
    private void SaveTemplateForm(TemplateEditorState state)
    {
        // Both checks throw before anything is written, so a rejected save changes no file.
        if (state.Current?.TemplateDirectory is not { } directory) throw new InvalidOperationException("请先导入模板包，再保存模板设置。");
        var name = state.Name.Text.Trim();
        if (name.Length == 0) throw new InvalidOperationException("模板名称不能为空。");
        // The with expression keeps every other field of the current record; only the trimmed name
        // and brand change.
        var template = state.Current with { Name = name, Brand = state.Brand.Text.Trim() };
        PrivateDetailTemplateStore.Save(template);
        // Combos without a selection fall back to the same defaults LoadTemplateForm uses, and
        // limits are truncated to int. Model lines are stored as trimmed tag and value pairs,
        // empty ones included.
        new DetailProductionTemplateLayout(state.Zoom.Value, Tag(state.Focus) ?? "top",
            state.Limits.ToDictionary(pair => pair.Key, pair => (int)pair.Value.Value), Tag(state.DetailsFit) ?? "mixed", Tag(state.GalleryModelFit) ?? "contain",
            state.SectionOrder.ToList(), state.ModelLines.Select(line => new[] { line.Tag.Text.Trim(), line.Value.Text.Trim() }).ToList()).Write(directory);
        if (state.PendingLogoPath is { } logo) File.Copy(logo, Path.Combine(directory, EditorLogoFile), overwrite: true);
        var portrait = Path.Combine(directory, EditorPortraitFile);
        // A newly picked portrait wins over a removal request; the saved file is deleted only when
        // nothing was picked and removal was asked for.
        if (state.PendingPortraitPath is { } picked) File.Copy(picked, portrait, overwrite: true);
        else if (state.RemovePortrait && File.Exists(portrait)) File.Delete(portrait);
        LoadPrivateTemplates();
        RefreshTemplatePickers();
        PageStatus.Text = "详情模板已保存：" + name;

        // Returns null when nothing is selected or the Tag is not a string.
        static string? Tag(ComboBox combo) => (combo.SelectedItem as ComboBoxItem)?.Tag as string;
    }

    private void DeleteTemplate(TemplateEditorState state)
    {
        if (state.Current is null) { state.Status.Text = "没有可删除的模板。"; return; }
        var name = state.Current.Name;
        PrivateDetailTemplateStore.Delete(state.Current);
        LoadPrivateTemplates();
        RefreshTemplatePickers();
        // Moves to the first remaining template, or to none. The picker is rebuilt before the form
        // is loaded for that template.
        state.Current = _privateTemplates.FirstOrDefault();
        RefreshEditorPicker(state);
        LoadTemplateForm(state);
        // Set last because LoadTemplateForm overwrites Status.
        state.Status.Text = "已删除模板：" + name;
    }

    /// <summary>Shows the pending portrait, else the saved one unless it is being removed.</summary>
    private static void UpdatePortraitThumbnail(TemplateEditorState state)
    {
        var saved = state.Current?.TemplateDirectory is { } directory ? Path.Combine(directory, EditorPortraitFile) : null;
        // Example: with RemovePortrait set and no pending file, the saved portrait is hidden
        // although it stays on disk until a save.
        var path = state.PendingPortraitPath ?? (!state.RemovePortrait && saved is not null && File.Exists(saved) ? saved : null);
        state.PortraitPreview.Source = path is null ? null : new BitmapImage(new Uri(Path.GetFullPath(path)));
    }

    /// <summary>
    /// Debounced preview: the template's pack image (its header) with the logo that would replace the brand text,
    /// and the section order as the page will lay it out.
    /// </summary>
    private async void ScheduleEditorPreview(TemplateEditorState state)
    {
        // Returns during form fills and before the hint control exists.
        if (state.Loading || state.PreviewHint is null) return;
        // Cancelling the previous delay drops superseded requests. The version check after the
        // delay also drops a run that a newer call overtook.
        state.PreviewCts?.Cancel();
        state.PreviewCts?.Dispose();
        var cts = state.PreviewCts = new CancellationTokenSource();
        var version = ++state.PreviewVersion;
        // Three spin clicks within 250 ms produce a single preview.
        try { await Task.Delay(250, cts.Token); }
        catch (OperationCanceledException) { return; }
        if (version != state.PreviewVersion) return;
        // The pack image is the first png, jpg or jpeg in the template directory by
        // case-insensitive name, excluding the portrait file.
        var pack = state.Current?.TemplateDirectory is { } directory && Directory.Exists(directory)
            ? Directory.EnumerateFiles(directory).Where(file => Path.GetExtension(file) is ".png" or ".jpg" or ".jpeg")
                .Where(file => !Path.GetFileName(file).Equals(EditorPortraitFile, StringComparison.OrdinalIgnoreCase)).Order(StringComparer.OrdinalIgnoreCase).FirstOrDefault()
            : null;
        // A pending logo takes the pack image's place in the preview.
        var image = state.PendingLogoPath ?? pack;
        state.Preview.Source = image is null ? null : new BitmapImage(new Uri(Path.GetFullPath(image)));
        // A key without a row, or whose header is not in the expected form, is shown as the key
        // itself.
        var titles = state.SectionOrder.Select(key => state.SectionRows.TryGetValue(key, out var row) && row.Header is Grid grid
            && grid.Children.FirstOrDefault() is TextBlock text ? text.Text.TrimStart('≡', ' ').Split(" · ")[0] : key);
        state.PreviewHint.Text = (image is null ? "导入模板包后显示模板图。" : "") + "区块顺序：" + string.Join(" → ", titles);
    }
}
