/*
 * Demotes surplus detail and look image roles across the checked products after the user confirms
 * a dialog, and saves only the role changes for each product. Products are filtered by OverLimit,
 * and the dialog shows estimated counts. Each product is then trimmed by
 * DetailProductionAutomaticRecipeBuilder and saved through SaveRoleOnlyFactsAsync, while _busy
 * blocks other page actions.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using System.Linq;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async void BatchHandleOverLimitAsync()
    {
        if (_busy || !CanUseCurrentAccount()) { return; }
        var targets = _products.Where(product => product.Selected?.IsChecked == true && OverLimit(product)).ToArray();
        if (targets.Length == 0)
        {
            PageStatus.Text = "选中的商品里没有细节图/搭配图超限的项。";
            return;
        }
        // The preview totals assume a fixed keep count of 4 per role. A product with 6 detail
        // roles and 3 look roles adds 2 to totalDemote and 0 to totalLook, because Max clamps the
        // negative surplus to zero.
        var totalDemote = targets.Sum(product => Math.Max(0, product.Facts.ImageRoles.Count(role => IsDetailRole(role.Role)) - 4));
        var totalLook = targets.Sum(product => Math.Max(0, product.Facts.ImageRoles.Count(role => role.Role == "look") - 4));
        var panel = new StackPanel { Spacing = 8, Width = 480 };
        panel.Children.Add(new TextBlock { Text = $"将自动整理 {targets.Length} 款商品的图片角色：", FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = $"细节图 {totalDemote} 张、搭配图 {totalLook} 个改为「其他资料」（每款保留 4 张细节、4 个搭配）。", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = "只改图片角色，不调用模型、不扣分析费；之后仍可逐个点「修改资料」手动调整。", TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.7 });
        var dialog = new ContentDialog
        {
            Title = "批量处理超限",
            Content = panel,
            PrimaryButtonText = "自动整理",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            RequestedTheme = ElementTheme.Dark,
            XamlRoot = XamlRoot,
            Resources =
            {
                ["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"],
                ["ContentDialogCornerRadius"] = new CornerRadius(16),
                ["ContentDialogMaxWidth"] = 560d
            }
        };
        // Any result other than the primary button, including closing the dialog, returns without
        // changing anything.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) { return; }
        // _busy is set only after confirmation and is reset in finally, so UpdateActions
        // re-enables the controls even if the loop throws.
        _busy = true; UpdateActions();
        var repaired = 0; var demoted = 0; var failed = 0; var stillNeeds = 0;
        try
        {
            foreach (var product in targets)
            {
                // Each product has its own try, so one failed trim or save is counted and logged
                // while the remaining products still run.
                try
                {
                    // The look limit comes from the product's template, so the real trim, and the
                    // demoted count taken from trim.Demoted, can differ from the fixed-4 preview
                    // figures.
                    var trim = DetailProductionAutomaticRecipeBuilder.AutoTrimImageRoles(product.Facts, DetailProductionAutomaticRecipeBuilder.TemplateLookLimit(TemplateFor(product.TemplateId)));
                    await SaveRoleOnlyFactsAsync(product, trim);
                    repaired++; demoted += trim.Demoted.Count;
                    // This check runs after the save, so stillNeeds counts products that still
                    // list missing requirements once their roles are trimmed.
                    if (product.MissingRequirements.Count > 0) { stillNeeds++; }
                }
                catch (Exception ex) { failed++; Services.Logger.Write($"详情批量处理超限失败：{product.TaskName} {ex.GetType().Name}: {ex.Message}"); }
            }
        }
        finally { _busy = false; UpdateActions(); }
        // The failure and still-needs clauses are appended only when their counts are nonzero.
        PageStatus.Text = $"批量处理超限完成：{repaired} 款，{demoted} 张改为「其他资料」" + (failed > 0 ? $"，{failed} 款失败" : string.Empty) + (stillNeeds > 0 ? $"；{stillNeeds} 款仍有其他待补充项" : string.Empty);
    }
}
