/*
 * Builds the supplier import dialog's view of one style. ShowPage fills the attributes pane with
 * fields for the current style, then fills the gallery with one card per image for the current
 * page of 16. Each render creates a new StyleDetailScope, and the chart, adjust and card scopes
 * point back to it, so the event handlers act on that render's objects. Batch mode, switched by
 * ToggleBatchMode, takes gallery entries from BatchEntries, allows multiple selection and hides
 * the attribute and source panes. ShowPage and ShowBatchEditor both finish by calling UpdateBatch.
 */
using System;
using System.IO;
using System.Linq;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    private sealed partial class ImportDialogScope
    {
        /// <summary>
        /// Rebuilds the attributes pane and the gallery page from current, page, the filter and
        /// batchToggle. It resets the pager controls and calls UpdateResults on both the empty path
        /// and the normal path.
        /// </summary>
        internal void ShowPage()
        {
            // This check sits before the try block, so a closed dialog returns without setting
            // batch.Rendering and without calling UpdateBatch.
            if (closed)
                return;
            // The flag stays true while the gallery is rebuilt and batch selections are restored
            // into gallery.SelectedItems, and the finally block clears it even on failure.
            batch.Rendering = true;
            try
            {
                // A new scope per render holds this render's style, editability, field panel,
                // conflicts and charts, and every handler wired below is bound to it.
                StyleDetailScope detail = new StyleDetailScope();
                detail.dialogScope = this;
                // The gallery is emptied first, so both the empty-style branch and the card loop
                // start from a blank list.
                gallery.Items.Clear();
                // With no current style, the attributes pane is cleared, a placeholder is shown,
                // both pager buttons are disabled and the label reads zero styles, then rendering
                // stops.
                if (current == null)
                {
                    attributes.Content = null;
                    gallery.Items.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = "当前筛选下没有款式或资料。",
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                    previous.IsEnabled = next.IsEnabled = false;
                    pageLabel.Text = "0 款";
                    UpdateResults();
                    return;
                }
                detail.detailStyle = current;
                // A completed style is shown read-only: detailEditable is passed to the conflict
                // checkbox and chart chooser and is combined into the style number and name
                // checks, while each card works out its own editability from its own style.
                detail.detailEditable = !detail.detailStyle.Completed;
                detail.fields = new Microsoft.UI.Xaml.Controls.StackPanel() { Spacing = 6 };
                // The conflict tuple's second item supplies the message lines. Its first item is
                // the key checked against acceptedConflicts to set the checkbox's initial state.
                if (conflictPreviews.TryGetValue(detail.detailStyle, out detail.conflicts))
                {
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = string.Join('\n', detail.conflicts.Item2),
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                    var conflictAccepted = new Microsoft.UI.Xaml.Controls.CheckBox
                    {
                        Content = "保留已有资料，继续补充图片",
                        IsChecked = acceptedConflicts.Contains(detail.conflicts.Item1),
                        IsEnabled = detail.detailEditable,
                    };
                    conflictAccepted.Checked += detail.OnConflictAcceptedChecked;
                    conflictAccepted.Unchecked += detail.OnConflictAcceptedUnchecked;
                    detail.fields.Children.Add(conflictAccepted);
                }
                // With no fixed target product, the note depends on whether the style already has
                // a ProductId: an empty id means a new product will be created. With a fixed
                // target, the note shows the style number instead.
                if (importScope.targetProductId == null)
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = detail.detailStyle.ProductId.Length == 0
                            ? "将新建商品"
                            : "继续保存到本次已确认的商品",
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                else
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = "保存目标：" + detail.detailStyle.StyleNo,
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                // Style number, name and the import target choice are offered only when no target
                // product is fixed for the whole import.
                if (importScope.targetProductId == null)
                {
                    // Style number and name stay editable only if the style is not completed and
                    // also passes CanRestructureStyle.
                    detail.AddTextField("款号", detail.detailStyle.StyleNo, 100, detail.SetStyleNo).IsEnabled =
                        detail.detailEditable && CanRestructureStyle(detail.detailStyle);
                    detail.AddTextField(
                        "商品名称（可留空，使用前缀和款号）",
                        detail.detailStyle.Name,
                        200,
                        detail.SetName
                    ).IsEnabled = detail.detailEditable && CanRestructureStyle(detail.detailStyle);
                    detail.AddImportTargetChoice();
                }
                detail.AddTextField("品类", detail.detailStyle.Category, 80, detail.SetCategory);
                detail.AddTextField("商品表成分（按原文导入）", detail.detailStyle.Composition, 2000, detail.SetComposition);
                if (detail.detailStyle.DocumentSource.Length > 0)
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = "商品表来源：" + detail.detailStyle.DocumentSource,
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                // The chart chooser appears only when a style has two or more chart images. If
                // IsSelectedChart matches none of them, FindIndex returns -1 and the ComboBox
                // starts with no selection.
                detail.charts = detail.detailStyle.Images.Where(image => image.IsChart).ToArray();
                if (detail.charts.Length > 1)
                {
                    var chart = new ChartChoiceScope();
                    chart.detail = detail;
                    chart.chartChoice = new Microsoft.UI.Xaml.Controls.ComboBox
                    {
                        Header = "详情页使用的尺码表（其他原图保留）",
                        ItemsSource = detail.charts.Select(image => image.FileName).ToArray(),
                        SelectedIndex = Array.FindIndex(detail.charts, detail.IsSelectedChart),
                        IsEnabled = detail.detailEditable,
                    };
                    chart.chartChoice.SelectionChanged += chart.OnChartChoiceChanged;
                    detail.fields.Children.Add(chart.chartChoice);
                }
                detail.AddChoiceField("宽松程度", detail.detailStyle.Fit,
                    ["待确认", "紧身", "修身", "合体", "宽松", "廓形"],
                    detail.SetFit);
                detail.AddChoiceField("衣长 / 裤长", detail.detailStyle.Length,
                    ["待确认", "短款", "常规", "中长", "长款"],
                    detail.SetLength);
                detail.AddTextField("关键特征", detail.detailStyle.Features, 1000, detail.SetFeatures);
                detail.AddTextField("尺码、成分与识别依据", detail.detailStyle.Summary, 1500, detail.SetSummary);
                if (detail.detailStyle.Warnings.Count > 0)
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = string.Join('\n', detail.detailStyle.Warnings),
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                // Moving or splitting images is offered only with no fixed target product and when
                // CanRestructureStyle allows it for this style.
                if (importScope.targetProductId == null && CanRestructureStyle(detail.detailStyle))
                {
                    var adjust = new StyleAdjustScope();
                    adjust.detail = detail;
                    var split = new Microsoft.UI.Xaml.Controls.StackPanel() { Spacing = 8 };
                    adjust.destination = new Microsoft.UI.Xaml.Controls.ComboBox
                    {
                        Header = "移动勾选图片到其他款",
                        ItemsSource = plan.Styles.Where(detail.IsMoveTarget).ToArray(),
                        DisplayMemberPath = "StyleNo",
                        HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                    };
                    var move = new Microsoft.UI.Xaml.Controls.Button
                    {
                        Content = "移动勾选图片",
                        IsEnabled = adjust.destination.Items.Count > 0,
                    };
                    adjust.splitName = new Microsoft.UI.Xaml.Controls.TextBox
                    {
                        Header = "拆为新款的款号",
                        MaxLength = 100,
                    };
                    var createFromSelection = new Microsoft.UI.Xaml.Controls.Button
                    {
                        Content = "将勾选图片拆为新款",
                    };
                    move.Click += adjust.OnMoveClick;
                    createFromSelection.Click += adjust.OnSplitClick;
                    split.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = "先清空本款图片勾选，再勾选需要移动或拆分的图片。",
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                    var clearLocalSelection = new Microsoft.UI.Xaml.Controls.Button
                    {
                        Content = "清空本款图片勾选",
                    };
                    clearLocalSelection.Click += detail.OnClearLocalSelectionClick;
                    split.Children.Add(clearLocalSelection);
                    split.Children.Add(adjust.destination);
                    split.Children.Add(move);
                    split.Children.Add(adjust.splitName);
                    split.Children.Add(createFromSelection);
                    detail.fields.Children.Add(
                        new Microsoft.UI.Xaml.Controls.Expander
                        {
                            Header = "调整款式归属",
                            Content = split,
                            HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                        }
                    );
                }
                // The field pane height follows the panel: panel.Height minus 360, limited to 100
                // through 260. For example, a panel height of 500 gives 140, and one of 800 gives
                // 260.
                attributes.Content = new Microsoft.UI.Xaml.Controls.ScrollViewer
                {
                    Content = detail.fields,
                    MaxHeight = Math.Max(100, Math.Min(260, panel.Height - 360)),
                };
                // Outside batch mode the gallery lists the current style's images passing MatchesFilter. In
                // batch mode it lists entries from BatchEntries, which can span styles.
                AIVideoStudio.Core.Services.SupplierImportBatchEntry[] entries = (
                    batchToggle.IsChecked != true
                    ? current.Images.Where(MatchesFilter)
                    .Select(image => new AIVideoStudio.Core.Services.SupplierImportBatchEntry(current, image))
                    : BatchEntries()
                ).ToArray();
                // Page is clamped to the last page that exists. With 33 entries, (33-1)/16 = 2, so
                // page runs 0 to 2. With no entries, (-1)/16 is 0 under integer division, so page
                // becomes 0.
                page = Math.Clamp(page, 0, Math.Max(0, (entries.Length - 1) / 16));
                // Each page shows at most 16 entries, starting at page * 16.
                foreach (var entry in entries.Skip(page * 16).Take(16))
                {
                    // Each card gets its own scope holding the entry's style and image. In batch
                    // mode that style can differ from current, so editability and labels are taken
                    // from item.style.
                    var item = new ImageCardScope();
                    item.detail = detail;
                    item.style = entry.Style;
                    item.image = entry.Image;
                    bool itemEditable = !item.style.Completed;
                    var card = new Microsoft.UI.Xaml.Controls.StackPanel
                    {
                        Width = 170,
                        Spacing = 5,
                        Margin = new Microsoft.UI.Xaml.Thickness(4),
                        Tag = entry,
                    };
                    card.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text =
                            $"{item.style.StyleNo} · 第 {item.style.Images.IndexOf(item.image) + 1} 张 · {Path.GetFileName(item.image.Path)}",
                            FontSize = 12,
                            TextTrimming = Microsoft.UI.Xaml.TextTrimming.CharacterEllipsis,
                        }
                    );
                    item.reviewHint = new Microsoft.UI.Xaml.Controls.TextBlock()
                    {
                        TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        FontSize = 12,
                        Foreground = errorBrush,
                    };
                    // Pick, storage and kind are editable only when the card's style is not
                    // completed, the image has no UploadedId and no Error. View and color drop the
                    // Error condition.
                    bool itemReviewScope =
                        itemEditable
                        && item.image.UploadedId.Length == 0
                        && item.image.Error.Length == 0;
                    item.preview = new Microsoft.UI.Xaml.Controls.Image
                    {
                        Height = 130,
                        Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                    };
                    card.Children.Add(item.preview);
                    item.preview.DoubleTapped += item.OnPreviewDoubleTapped;
                    item.storageLabel = new Microsoft.UI.Xaml.Controls.TextBlock
                    {
                        Text = AIVideoStudio.Core.Services.SupplierImportPolicy.Label(item.image),
                        TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        FontSize = 12,
                    };
                    card.Children.Add(item.storageLabel);
                    item.pick = new Microsoft.UI.Xaml.Controls.CheckBox
                    {
                        Content = batchToggle.IsChecked == true ? "参与导入（独立勾选）" : "勾选此文件",
                        IsChecked = item.image.Selected,
                        IsEnabled = itemReviewScope,
                    };
                    item.pick.Checked += item.OnPickChecked;
                    item.pick.Unchecked += item.OnPickUnchecked;
                    card.Children.Add(item.pick);
                    item.storage = new Microsoft.UI.Xaml.Controls.ComboBox
                    {
                        ItemsSource = new[] { "按资料用途判断", "明确作为原始资料上传", "仅保留本地" },
                        SelectedIndex = item.image.StorageDisposition switch
                        {
                            "CLOUD" => 1,
                            "LOCAL" => 2,
                            _ => 0
                        },
                        HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                        IsEnabled = itemReviewScope,
                    };
                    Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(item.storage, "文件保存位置");
                    item.storage.SelectionChanged += item.OnStorageChanged;
                    card.Children.Add(item.storage);
                    // The handler is created once, stored in the field and reused for every card
                    // and every later render. It calls RenderStyles(current) only when the filter
                    // is not at index 0.
                    item.storage.DropDownClosed += storageDropDownClosed ??= (sender, args) =>
                    {
                        if (filter.SelectedIndex != 0)
                            RenderStyles(current);
                    };
                    item.kind = new Microsoft.UI.Xaml.Controls.ComboBox
                    {
                        ItemsSource = kindLabels,
                        SelectedIndex = Array.IndexOf(kinds, item.image.Kind),
                        HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                        IsEnabled = itemReviewScope,
                    };
                    Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(item.kind, "图片用途");
                    item.kind.SelectionChanged += item.OnKindChanged;
                    card.Children.Add(item.kind);
                    item.kind.DropDownClosed += kindDropDownClosed ??= (sender, args) =>
                    {
                        if (filter.SelectedIndex != 0)
                            RenderStyles(current);
                    };
                    item.preview.Loaded += item.OnPreviewLoaded;
                    item.view = new Microsoft.UI.Xaml.Controls.ComboBox
                    {
                        ItemsSource = new[] { "正面", "背面", "合集 / 多图", "待确认" },
                        SelectedIndex = item.image.View switch
                        {
                            "FRONT" => 0,
                            "BACK" => 1,
                            "MULTI" => 2,
                            _ => 3
                        },
                        HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                        IsEnabled = itemEditable && item.image.UploadedId.Length == 0,
                    };
                    item.view.SelectionChanged += item.OnViewChanged;
                    card.Children.Add(item.view);
                    item.color = new Microsoft.UI.Xaml.Controls.TextBox
                    {
                        Text = item.image.Color,
                        PlaceholderText = "单色填一个颜色；合集用 / 分隔",
                        MaxLength = 200,
                        IsEnabled = itemEditable && item.image.UploadedId.Length == 0,
                    };
                    item.color.TextChanged += item.OnColorTextChanged;
                    card.Children.Add(item.color);
                    // The hint is filled only for a selected image that
                    // SupplierImportPolicy.IsCloud accepts, using ReviewError with null turned
                    // into an empty string. An empty hint is collapsed rather than left as a blank
                    // line.
                    item.reviewHint.Text =
                        item.image.Selected && AIVideoStudio.Core.Services.SupplierImportPolicy.IsCloud(item.image)
                        ? AIVideoStudio.Core.Services.SupplierImportPlan.ReviewError(item.image) ?? ""
                        : "";
                    item.reviewHint.Visibility =
                        item.reviewHint.Text.Length > 0
                        ? Microsoft.UI.Xaml.Visibility.Visible
                        : Microsoft.UI.Xaml.Visibility.Collapsed;
                    card.Children.Add(item.reviewHint);
                    card.Children.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = item.image.Description,
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                            MaxLines = 2,
                            FontSize = 12,
                        }
                    );
                    gallery.Items.Add(card);
                    // In batch mode, cards whose image is in batch.Selected are put back into the
                    // gallery selection, so a selection survives paging and re-renders.
                    if (batchToggle.IsChecked == true && batch.Selected.Contains(item.image))
                        gallery.SelectedItems.Add(card);
                }
                // This placeholder is added only when no entries match. A style with images that
                // are all filtered out still shows its attribute fields above it.
                if (entries.Length == 0)
                    gallery.Items.Add(
                        new Microsoft.UI.Xaml.Controls.TextBlock
                        {
                            Text = "当前筛选下没有资料。",
                            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
                        }
                    );
                previous.IsEnabled = page > 0;
                // Next is enabled only when a later page holds entries. With 33 entries on page 2,
                // 3 * 16 = 48 is not below 33, so next is disabled.
                next.IsEnabled = (page + 1) * 16 < entries.Length;
                pageLabel.Text =
                    $"{page + 1}/{Math.Max(1, (entries.Length + 15) / 16)} 页 · "
                    + (
                        batchToggle.IsChecked == true
                            ? "点击卡片批量选择；双击查看"
                            : "双击查看文件"
                    );
                UpdateResults();
            }
            finally
            {
                batch.Rendering = false;
                // UpdateBatch runs after every render, early return and failure included.
                UpdateBatch();
            }
        }

        /// <summary>
        /// Both the Checked and Unchecked handlers call this, and it reads batchToggle.IsChecked to
        /// decide which mode to set up.
        /// </summary>
        internal void ToggleBatchMode()
        {
            // Batch selections and the page number are reset on every switch, so neither carries
            // over between modes.
            batch.Selected.Clear();
            page = 0;
            // Multiple selection is enabled only in batch mode. Outside it the gallery allows no
            // selection, and cards are changed through their own controls.
            gallery.SelectionMode = batchToggle.IsChecked == true
                ? Microsoft.UI.Xaml.Controls.ListViewSelectionMode.Multiple
                : Microsoft.UI.Xaml.Controls.ListViewSelectionMode.None;
            attributes.Visibility = batchToggle.IsChecked == true
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
            sourceSettings.Visibility = batchToggle.IsChecked == true
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
            // The batch editor is closed before re-rendering, so the new mode opens on the gallery
            // and pager.
            ShowBatchEditor(false);
            ShowPage();
        }

        /// <summary>
        /// The batch editor and the gallery with its pager are never visible together: opening one
        /// collapses the other. UpdateBatch then runs for the new layout.
        /// </summary>
        internal void ShowBatchEditor(bool open)
        {
            batchEditor.Visibility = open
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;
            gallery.Visibility = open
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
            pages.Visibility = open
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
            UpdateBatch();
        }

        internal void BatchSettings_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The editor is opened when it is not currently Visible and closed otherwise.
            ShowBatchEditor(batchEditor.Visibility != Microsoft.UI.Xaml.Visibility.Visible);
        }

        internal void BatchToggle_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ToggleBatchMode();
        }

        internal void BatchToggle_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ToggleBatchMode();
        }
    }
}
