using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Text.Json;
using Windows.Storage.Pickers;
using Windows.System;

namespace AIVideoStudio.App.Pages;

/// <summary>风格人物与搭配图。</summary>
public sealed partial class StyleLibraryPage : Page
{
#if false // second copies: a board card's delete is DeleteBoardFromCardAsync (which drops it from the public list too), an accessory card's DeleteStylingItemAsync (StyleLibraryPage.BoardActions.cs)
    private async Task DeleteBoardAsync(StyleLibraryBoard board)
    {
        if (_dialogOpen || _busy || _client is null)
        {
            return;
        }
        // The client is captured before any await, so later awaits keep using the client this
        // deletion started with.
        var client = _client;
        _dialogOpen = true;
        try
        {
            CheckSession();
            var choice = await Dialog(
                "删除搭配板",
                Text($"删除「{board.Name}」？删除后不能恢复。", 14),
                "删除").ShowAsync();
            if (choice != ContentDialogResult.Primary)
            {
                return;
            }
            // The session is checked again after each await, before the page state is touched.
            CheckSession();
            await client.RemoveBoardAsync(board.BoardId, _lifetime.Token);
            CheckSession();
            _boards.RemoveAll(candidate => candidate.BoardId == board.BoardId);
            // The same board may appear in both the personal list and the public list, so it is
            // removed from each.
            _publicBoards.RemoveAll(candidate => candidate.BoardId == board.BoardId);
            ShowList();
            Status.Text = "搭配板已删除。";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = $"删除搭配板失败：{ex.Message}";
        }
        finally
        {
            _dialogOpen = false;
        }
    }

    private async Task DeleteItemAsync(StyleLibraryItem item)
    {
        if (_dialogOpen || _busy || _client is null)
        {
            return;
        }
        var client = _client;
        _dialogOpen = true;
        try
        {
            CheckSession();
            var choice = await Dialog(
                "删除搭配品",
                Text(
                    $"从「我的搭配品」删除「{item.Name}」？\n原风格里的提取记录仍保留，重新提取或从风格详情里还能再保存。",
                    14),
                "删除").ShowAsync();
            if (choice != ContentDialogResult.Primary)
            {
                return;
            }
            CheckSession();
            await client.RemoveAccessoryAsync(item.ItemId, _lifetime.Token);
            CheckSession();
            // Only the local list changes here. The style's extraction records are left as they
            // are, as the dialog text says.
            _items.RemoveAll(candidate => candidate.ItemId == item.ItemId);
            ShowList();
            Status.Text = "搭配品已删除。";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = $"删除搭配品失败：{ex.Message}";
        }
        finally
        {
            _dialogOpen = false;
        }
    }
#endif

    private async Task StyleItemPolicyAsync(StyleLibraryStyle style)
    {
        if (_dialogOpen || _busy || _client is null)
        {
            return;
        }
        _dialogOpen = true;
        var client = _client;
        // The token is captured once, so the save handler and the final check both use the same
        // page lifetime.
        var ct = _lifetime.Token;
        bool success = false;
        try
        {
            CheckSession();
            var panel = new StackPanel { Spacing = 12, MinWidth = 300, MaxWidth = 480 };
            panel.Children.Add(Text(
                "生成这个风格的搭配图时自动读取。禁止的搭配品不会用于人物穿搭或右侧单品展示；其他类别按风格自动选择。",
                14));
            var choices = new Dictionary<string, ComboBox>();
            foreach (var (category, labelText) in StyleItemPolicy.Categories)
            {
                // A missing policy or category counts as AUTO. Any value other than REQUIRED or
                // FORBIDDEN is also shown as 自动, and it is saved as AUTO.
                var current = style.ItemPolicy?.GetValueOrDefault(category)
                    ?? "AUTO";
                var combo = new ComboBox { Width = 160 };
                combo.Items.Add("自动");
                combo.Items.Add("必须包含");
                combo.Items.Add("禁止");
                combo.SelectedIndex = current == "REQUIRED"
                    ? 1
                    : current == "FORBIDDEN" ? 2 : 0;
                choices.Add(category, combo);
                var row = new Grid { ColumnSpacing = 16 };
                row.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                });
                row.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto,
                });
                var label = Text(labelText, 14);
                label.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(label);
                Grid.SetColumn(combo, 1);
                row.Children.Add(combo);
                panel.Children.Add(row);
            }
            var reset = new Button { Content = "全部恢复自动" };
            panel.Children.Add(reset);
            panel.Children.Add(Text(
                "保存不收费。已开始的任务保持原设置，新生成的搭配图使用最新设置。",
                12));
            var message = Text("", 14);
            panel.Children.Add(message);
            var dialog = Dialog($"搭配品设置 · {style.Name}", Scroll(panel), "保存设置");
            bool saving = false;
            // While a save is in flight, every close attempt is blocked, including Escape, so the
            // dialog stays open until the request returns.
            dialog.Closing += (_, args) =>
            {
                if (saving)
                {
                    args.Cancel = true;
                }
            };
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                // Cancelling the default close keeps the dialog open while saving and after a
                // failure, so the error shows in the dialog. The dialog closes only through Hide
                // after a successful save.
                args.Cancel = true;
                if (saving)
                {
                    return;
                }
                saving = true;
                try
                {
                    // Every category is sent, including those left on AUTO, so the saved policy
                    // always lists each category. Index 1 maps to REQUIRED, 2 to FORBIDDEN,
                    // anything else to AUTO.
                    var policy = choices.ToDictionary(
                        pair => pair.Key,
                        pair => pair.Value.SelectedIndex == 1
                            ? "REQUIRED"
                            : pair.Value.SelectedIndex == 2 ? "FORBIDDEN" : "AUTO");
                    UpdateStyle(await client.UpdateStylePolicyAsync(
                        style.StyleId,
                        policy,
                        ct));
                    // Cleared before Hide, because the Closing handler would otherwise cancel this
                    // close.
                    saving = false;
                    success = true;
                    dialog.Hide();
                }
                catch (Exception ex)
                {
                    message.Text = "保存失败：" + ex.Message + "（场景衣架和历史图不变）";
                }
                finally
                {
                    saving = false;
                }
            };
            reset.Click += (_, _) =>
            {
                foreach (var combo in choices.Values)
                {
                    combo.SelectedIndex = 0;
                }
            };
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = ex.Message;
        }
        finally
        {
            _dialogOpen = false;
        }
        // The detail view is refreshed only after the dialog has closed and _dialogOpen is
        // cleared. Nothing is refreshed if saving failed, the user cancelled, or the page's
        // lifetime ended.
        if (!success || ct.IsCancellationRequested)
        {
            return;
        }
        await ShowDetail();
        Status.Text = "搭配品设置已保存，新生成的搭配图将使用这些设置。";
    }

#if false // second copy of a photo's uses: the detail's 设置图片用途 (StyleLibraryPage.DetailView.cs) saves them through ReferenceRoleDialog
    private async Task StylePhotoScopeAsync(
        StyleLibraryStyle style,
        StyleLibraryPhoto photo)
    {
        var client = _client;
        // This runs only if the style being edited is still the selected one.
        if (client is null || _selected?.StyleId != style.StyleId)
        {
            return;
        }
        // Roles are compared with exact, case-sensitive keys, so they must match "outfit", "item",
        // "mood" and "layout" as written.
        var selected = new HashSet<string>(
            photo.EffectiveReferenceRoles,
            StringComparer.Ordinal);
        var choices = new[]
        {
            ("outfit", new CheckBox { Content = "穿搭关系 · 廓形、层次、穿法", IsChecked = selected.Contains("outfit") }),
            ("item", new CheckBox { Content = "单品线索 · 只供指定单品参考", IsChecked = selected.Contains("item") }),
            ("mood", new CheckBox { Content = "摄影氛围 · 机位、光线、姿态与色调", IsChecked = selected.Contains("mood") }),
            ("layout", new CheckBox { Content = "版式 · 仅供方案灵感，成图不传原图", IsChecked = selected.Contains("layout") }),
        };
        var panel = new StackPanel { Spacing = 10, Width = 400 };
        panel.Children.Add(Text(
            "选择这张图可以提供什么。广告文字、数字、Logo 和人物身份始终不会作为生成来源。",
            13));
        foreach (var (_, check) in choices)
        {
            panel.Children.Add(check);
        }
        var dialog = new ContentDialog
        {
            Title = "设置图片用途",
            Content = panel,
            PrimaryButtonText = "取消",
            SecondaryButtonText = "保存用途",
            DefaultButton = ContentDialogButton.None,
            RequestedTheme = ElementTheme.Dark,
            SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
            XamlRoot = XamlRoot,
        };
        void RefreshRequirement()
        {
            // Save is enabled only while at least one role is checked, so the role array sent is
            // never empty.
            dialog.IsSecondaryButtonEnabled = choices.Any(choice =>
                choice.Item2.IsChecked == true);
        }
        void updateOnChecked(object sender, RoutedEventArgs e) => RefreshRequirement();
        void updateOnUnchecked(object sender, RoutedEventArgs e) => RefreshRequirement();
        foreach (var (_, check) in choices)
        {
            check.Checked += updateOnChecked;
            check.Unchecked += updateOnUnchecked;
        }
        // This sets the initial enabled state from the photo's current roles before the dialog is
        // shown.
        RefreshRequirement();
        if (await dialog.ShowAsync() != ContentDialogResult.Secondary)
        {
            return;
        }
        try
        {
            CheckSession();
            var roles = choices.Where(choice => choice.Item2.IsChecked == true)
                .Select(choice => choice.Item1).ToArray();
            var updated = await client.SetPhotoScopeAsync(
                style.StyleId,
                photo.PhotoId,
                roles,
                _lifetime.Token);
            CheckSession();
            // The selection may have changed while saving. In that case the result is not applied
            // to another style's detail view.
            if (_selected?.StyleId != style.StyleId)
            {
                return;
            }
            // The style returned by the server replaces the local copy before the detail view is
            // redrawn.
            UpdateStyle(updated);
            await ShowDetail();
            Status.Text = "图片用途已保存；新任务按当前设置使用，历史任务不变。";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Status.Text = $"保存图片用途失败：{ex.Message}";
        }
    }
#endif
}
