/*
 * Shows a dialog for reviewing, hand-filling or correcting a product's analyzed facts, saves the
 * edits, and can then re-run production for that product. It also opens the private template
 * editor. Before building the dialog, it checks the image roles against the detail and look
 * limits. If either is exceeded, the user can leave, save an automatic trim, or continue and
 * reassign roles by hand. The dialog's text boxes, size-table box and role pickers are collected
 * into dictionaries, and BuildEditedFacts reads them after the dialog closes. The _detailScroll
 * field is assigned while the dialog is built and is read later by its Opened handler.
 */
using System.Collections.Concurrent;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    /// <summary>
    /// Returns without doing anything while the page is busy or a quote is being prepared, or when
    /// the product has no input. Without facts it proceeds only for a manual seed, starting from
    /// blank facts.
    /// </summary>
    private async Task ShowMissingInformationAsync(
        ProductState state,
        bool manualSeed = false,
        bool reviewOnly = false)
    {
        if (_busy || _quotePreparing) return;
        if (state.Input is not { } input) return;
        if (state.Facts is null && !manualSeed) return;
        var facts = state.Facts ?? CreateBlankFacts(input);
        // True only when the dialog starts from blank facts. It selects the manual layout and also
        // feeds the flag passed to SaveManualFactsAsync.
        var fillingFacts = state.Facts is null;
        var template = TemplateFor(state.TemplateId);
        var maxLooks = DetailProductionAutomaticRecipeBuilder.TemplateLookLimit(template);
        // The detail limit is fixed at 4, while the look limit comes from the template. For
        // example, with a limit of 2 and three "look" roles, lookOver is true.
        var detailCount = facts.ImageRoles.Count(role => IsDetailRole(role.Role));
        var lookCount = facts.ImageRoles.Count(role => role.Role == "look");
        var detailOver = detailCount > 4;
        var lookOver = lookCount > maxLooks;
        var choseSave = false;
        DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult? trim = null;
        if (detailOver || lookOver)
        {
            // The automatic trim is computed before asking, so the choice dialog can present it
            // and a Primary answer can save it directly.
            trim = DetailProductionAutomaticRecipeBuilder.AutoTrimImageRoles(facts, maxLooks);
            var choice = await ShowOverLimitChoiceAsync(
                state,
                facts,
                trim,
                detailOver,
                lookOver,
                template,
                maxLooks);
            // None abandons the whole flow and Primary saves the trimmed roles without opening
            // this dialog. Any other result continues with choseSave set, so the first over-limit
            // picker gets focus later.
            if (choice == ContentDialogResult.None) return;
            if (choice == ContentDialogResult.Primary)
            {
                await SaveRoleOnlyFactsAsync(state, trim);
                return;
            }
            choseSave = true;
        }
        var panel = new StackPanel { Spacing = 10 };
        if (reviewOnly)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "识别完成。请先核对卖点和字段；保存后回到列表点「生成详情」。保存操作不会调用模型或扣费。",
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.SemiBold,
            });
        }
        // This pricing and instruction note appears only when the user is filling in facts from
        // scratch by hand.
        if (manualSeed && fillingFacts)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "手动填写：不调用分析模型。请填写商品名称、卖点、尺码和图片角色；保存后直接本机排版。详情页 ¥1.00/款，主图免费，分析费为 0。",
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.SemiBold,
                Foreground = UiBrush(255, 217, 166, 65),
            });
        }
        // A one-line summary of every missing requirement is followed by one line per requirement
        // with its material hint.
        if (state.MissingRequirements.Count > 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "还需要补充：" + string.Join("、", state.MissingRequirements.Select(item => item.Label)),
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.SemiBold,
            });
            foreach (var missing in state.MissingRequirements)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "· " + missing.Label + "：" + missing.MaterialHint,
                    TextWrapping = TextWrapping.Wrap,
                    Opacity = 0.75,
                    FontSize = 12,
                });
            }
        }
        var manual = manualSeed && fillingFacts;
        var textBoxes = new Dictionary<string, TextBox>(StringComparer.Ordinal);
        // Each box is also recorded in textBoxes, which BuildEditedFacts reads when the dialog
        // closes. FactsDialogScope.CreateFieldBox fills it from the facts and registers it by key, so both dictionaries hold the same
        // instance.
        var fieldBoxes = FactsTextFields.ToDictionary(
            field => field.Name,
            new FactsDialogScope { facts = facts, textBoxes = textBoxes }.CreateFieldBoxFor,
            StringComparer.Ordinal);
        // The size table is not registered in textBoxes; its raw text is passed to
        // BuildEditedFacts separately.
        var sizeTextBox = new TextBox
        {
            Header = "尺码表（第一行是表头，列用逗号或 Tab 分隔；至少一行真实尺码）",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 110,
            PlaceholderText = "例如：\n尺码,衣长,胸围\nM,68,100\nL,70,104",
            Text = FormatSizeTable(facts),
        };
        // The manual layout indexes fieldBoxes by fixed keys, which must all come from
        // FactsTextFields or the indexer throws. Fields not named here are still created and
        // registered in textBoxes, but they are not shown.
        if (manual)
        {
            fieldBoxes["product_name"].Header = "商品名称 *";
            fieldBoxes["product_name"].PlaceholderText = "例如：菱格拼接毛衣";
            fieldBoxes["selling_points"].Header = "卖点 *（每行一条，2–5 条）";
            fieldBoxes["selling_points"].PlaceholderText = "例如：\n菱形格拼接设计\n宽松落肩版型\n适合秋冬叠穿";
            fieldBoxes["selling_points"].MinHeight = 110;
            fieldBoxes["size_unit"].PlaceholderText = "例如：cm";
            panel.Children.Add(MissingSection("基本信息", "带 * 为必填；品类名称用于自动上架，匹配不到时可以手动填写。"));
            panel.Children.Add(fieldBoxes["product_name"]);
            panel.Children.Add(fieldBoxes["category"]);
            panel.Children.Add(fieldBoxes["selling_points"]);
            panel.Children.Add(MissingSection("尺码", $"{template.Name} 需要尺码表：第一行表头、至少一行真实测量值；没有尺码表请先补充资料，不能留空生成。"));
            panel.Children.Add(sizeTextBox);
            var optional = new StackPanel { Spacing = 10 };
            foreach (var field in new[] { "size_unit", "product_code", "composition", "filling_composition", "detail_features" })
            {
                optional.Children.Add(fieldBoxes[field]);
            }
            panel.Children.Add(new Expander { Header = "更多资料（可选）", IsExpanded = false, Content = optional });
            panel.Children.Add(new TextBlock
            {
                Text = "手动保存后，这些字段会标记为用户确认。图片角色至少需要一张主图、一张模特图和一张细节图。",
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                FontSize = 12,
            });
        }
        else
        {
            // In the non-manual layout, every field is shown in FactsTextFields order.
            foreach (var field in FactsTextFields)
            {
                panel.Children.Add(fieldBoxes[field.Name]);
            }
            panel.Children.Add(sizeTextBox);
            panel.Children.Add(new TextBlock
            {
                Text = "手动保存后，这些字段会标记为用户确认，并清除原有的字段冲突。品类名称会写入自动上架 JSON；图片角色里至少需要一张 hero；细节图使用 detail/fabric/hood/zipper/edge。",
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
                FontSize = 12,
            });
        }
        // BuildRoleEditor fills this dictionary, and it is looked up by image id. BuildEditedFacts
        // reads the chosen roles from it.
        var roleCombos = new Dictionary<string, ComboBox>(StringComparer.Ordinal);
        if (detailOver || lookOver)
        {
            // Only roles in an over-limit group are listed, sorted by Order.
            var rolesOrdered = facts.ImageRoles
                .Where(role => (detailOver && IsDetailRole(role.Role)) || (lookOver && role.Role == "look"))
                .OrderBy(role => role.Order)
                .ToArray();
            var overBits = new List<string>();
            if (detailOver)
            {
                overBits.Add($"细节 {detailCount}/4");
            }
            if (lookOver)
            {
                overBits.Add($"搭配 {lookCount}/{maxLooks}");
            }
            // This counts the images the user must move to other materials. For example, 6 detail
            // roles and 3 looks against a look limit of 2 gives 2 + 1 = 3.
            var overRolesPicked = (detailOver ? detailCount - 4 : 0) + (lookOver ? lookCount - maxLooks : 0);
            var plan = string.Join("\n", rolesOrdered.Select(role => $"· {role.ImageId}：{role.Evidence}"));
            panel.Children.Add(new TextBlock
            {
                Text =
                    $"超限：{string.Join("；", overBits)}。{template.Name} 最多展示 4 张细节、{maxLooks} 个搭配；请保留 4 张细节、{maxLooks} 个搭配，把其余 {overRolesPicked} 张改为「其他资料」——不是补新图。\n"
                    + plan
                    + "\n只改图片角色不需要重新分析；保存后直接排版，不会重复收分析费。",
                TextWrapping = TextWrapping.Wrap,
                Foreground = UiBrush(255, 217, 166, 65),
                FontSize = 12,
            });
        }
        // The last argument tells the editor whether any role group is over its limit.
        var rolePanel = BuildRoleEditor(state, facts, roleCombos, detailOver || lookOver);
        panel.Children.Add(rolePanel);
        // This applies the same filter and order as rolesOrdered, keeping only the image ids, so
        // the focused picker matches the first listed over-limit image.
        var factsOrder = facts.ImageRoles
            .Where(role => (detailOver && IsDetailRole(role.Role)) || (lookOver && role.Role == "look"))
            .OrderBy(role => role.Order)
            .Select(role => role.ImageId)
            .ToArray();
        // This is the first over-limit image that has a picker. It stays null unless the user
        // chose to edit the roles by hand.
        ComboBox? firstOverPicker = choseSave
            ? factsOrder
                .Select(id => roleCombos.TryGetValue(id, out var picker) ? picker : null)
                .FirstOrDefault(picker => picker is not null)
            : null;
        if (facts.Conflicts.Count > 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "分析冲突：" + string.Join("；", facts.Conflicts.Select(item => item.Message)),
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.75,
                FontSize = 12,
            });
        }
        // Review and manual-fill modes have one save button, because an empty SecondaryButtonText
        // hides the secondary button. Other modes offer "save and retry" plus "save only". The
        // scroll viewer is stored in _detailScroll for the Opened handler.
        var dialog = new ContentDialog
        {
            Title = reviewOnly
                ? "核对资料 · " + state.TaskName
                : ((manualSeed && fillingFacts) ? "手动填写资料 · " + state.TaskName : "补充 / 修改资料 · " + state.TaskName),
            Content = _detailScroll = new ScrollViewer { Content = panel, MaxHeight = 600, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryButtonText = (reviewOnly || (manualSeed && fillingFacts)) ? "保存资料" : "保存并重试",
            SecondaryButtonText = (reviewOnly || (manualSeed && fillingFacts)) ? string.Empty : "仅保存",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot,
        };
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = 880d;
        // The height is never below 560. Otherwise it leaves 80 pixels of the window free, so a
        // window 900 high gives 820.
        dialog.Resources["ContentDialogMaxHeight"] = Math.Max(560, XamlRoot.Size.Height - 80);
        // Only when the user chose to edit the over-limit roles by hand: once the dialog opens,
        // focus the first over-limit role picker and scroll it into view. The short delay lets the dialog
        // lay out first, so TransformToVisual and ActualHeight return real values.
        if (choseSave && firstOverPicker is not null)
        {
            dialog.Opened += async (_, _) =>
            {
                await System.Threading.Tasks.Task.Delay(160);
                firstOverPicker.Focus(FocusState.Programmatic);
                var start = firstOverPicker.TransformToVisual(panel)
                    .TransformPoint(new global::Windows.Foundation.Point(0, 0)).Y;
                var end = start + firstOverPicker.ActualHeight;
                var viewportTop = _detailScroll.VerticalOffset;
                var viewportBottom = viewportTop + _detailScroll.ViewportHeight;
                // If the picker is already fully visible, the view is not scrolled.
                if (start >= viewportTop && end <= viewportBottom) return;
                // This scrolls so the picker sits below a small margin of 8% of the viewport,
                // capped at 90. For a 500-high viewport the margin is 40, so a picker starting at
                // 700 scrolls to 660.
                var target = start - Math.Min(90, Math.Max(0, _detailScroll.ViewportHeight * 0.08));
                _detailScroll.ChangeView(null, Math.Max(0, target), null, false);
            };
        }
        var result = await dialog.ShowAsync();
        // Cancel discards every edit, while Primary and Secondary both save.
        if (result == ContentDialogResult.None) return;
        DetailProductionFacts edited;
        try
        {
            // Invalid input makes BuildEditedFacts throw. Its message is shown in the page status
            // and nothing is saved, even though the dialog has already closed.
            edited = BuildEditedFacts(facts, input, textBoxes, sizeTextBox.Text, roleCombos);
        }
        catch (Exception ex)
        {
            PageStatus.Text = "资料未保存：" + ex.Message;
            return;
        }
        try
        {
            // The flag is true for a manual seed or for facts that started blank.
            await SaveManualFactsAsync(state, edited, manualSeed || fillingFacts);
        }
        catch (Exception ex)
        {
            PageStatus.Text = "资料保存或重新报价失败：" + ex.Message;
            return;
        }
        // Review mode never starts production. The product status depends on whether requirements
        // are still missing after the save.
        if (reviewOnly)
        {
            state.Status.Text = state.MissingRequirements.Count > 0
                ? FormatWaitingStatus(state, "资料已保存，仍待补充")
                : "资料已保存；核对无误后点「生成详情」开始排版。";
            PageStatus.Text = "资料已保存；没有自动生成详情。";
            return;
        }
        // Only the Primary "save and retry" button re-runs production, and only if no requirements
        // remain and a preparation exists. Secondary saves only.
        if (result == ContentDialogResult.Primary
            && state.MissingRequirements.Count == 0
            && state.Preparation is not null)
        {
            await RunProductsAsync([state]);
        }
    }

    /// <summary>
    /// Any exception is caught and written to the log and the page status. This matters because an
    /// async void method has no caller to receive errors. A signed-in email is required before the
    /// editor opens.
    /// </summary>
    private async void OpenTemplateEditor()
    {
        if (_busy || !CanUseCurrentAccount()) return;
        var email = CloudIdentity.SignedInEmail(Services.Settings);
        if (string.IsNullOrWhiteSpace(email))
        {
            PageStatus.Text = "请先在「设置」登录账号，再管理私有模板。";
            return;
        }
        try
        {
            // Templates are reloaded before the editor opens and again after it closes. This lets
            // the pickers, product cards and actions reflect anything added, changed or removed in
            // the editor.
            LoadPrivateTemplates();
            await BuildTemplateEditor(email).ShowAsync();
            LoadPrivateTemplates();
            RefreshTemplatePickers();
            foreach (var product in _products)
            {
                product.RefreshCard();
            }
            UpdateActions();
        }
        catch (Exception ex)
        {
            Services.Logger.Write("详情模板编辑器异常：" + ex);
            PageStatus.Text = "模板编辑器打开失败：" + ex.Message;
        }
    }
}
