/*
 * Connects one product card's controls to the page's production actions. VisualizeProductAsync
 * routes the selection checkbox to OnProductSelectionChanged, fills the card's extension flyout
 * with labelled step items, and then attaches matching handlers to the card's predefined menu
 * items. AttachMainImageActions wires the main-image flyout items once the image paths are known.
 * The two ComboBox helpers find items by an ordinal match on their string Tag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage
{
    /// <summary>
    /// Each call appends another set of flyout items and subscribes another set of handlers, so
    /// calling it twice for the same state duplicates both.
    /// </summary>
    private void VisualizeProductAsync(ProductState state)
    {
        MenuFlyout menu = state.ExtensionFlyout;
        // Both Checked and Unchecked go to the same handler, which receives the card state rather
        // than the new check value.
        state.SelectionCheckBox.Checked += delegate
        {
            OnProductSelectionChanged(state);
        };
        state.SelectionCheckBox.Unchecked += delegate
        {
            OnProductSelectionChanged(state);
        };

        // The click lambda is an async event handler, so the task returned by action is awaited
        // inside it and the click itself returns at the first await.
        void AddStepMenuItem(string text, Func<Task> action)
        {
            MenuFlyoutItem item = new MenuFlyoutItem { Text = text };
            item.Click += async (_, _) =>
            {
                await action();
            };
            menu.Items.Add(item);
        }

        // A fresh fv wrapper around this single state is built on every click rather than once.
        AddStepMenuItem("Step1｜商品情報生成", () => IdentifyProductsAsync(new fv<ProductState>(state)));
        // Both Step2 entries pass continueOnly false and differ only in forceSubPageSearches: true
        // here, false in the next entry.
        AddStepMenuItem("Step2｜調査から（高精度保存）で手動実行（必要に応じて途中から実行）", delegate
        {
            return RunProductsAsync(new fv<ProductState>(state), continueOnly: false, forceSubPageSearches: true);
        });
        AddStepMenuItem("Step2｜続きから（選択的チェック時）で手動実行（必要に応じて途中から実行）", delegate
        {
            return RunProductsAsync(new fv<ProductState>(state), continueOnly: false, forceSubPageSearches: false);
        });
        AddStepMenuItem("参照画像収集", delegate
        {
            return MakeMainImagesAsync(state);
        });
        AddStepMenuItem("プレビュー", delegate
        {
            return OpenPreviewAsync(state);
        });
        // Both fact entries pass aiStart false and differ only in aiStartPro.
        AddStepMenuItem("ファクト選抜", delegate
        {
            return EditFactsAsync(state, aiStart: false, aiStartPro: false);
        });
        AddStepMenuItem("AI高精度モード（Pro）で調査を再開", delegate
        {
            return EditFactsAsync(state, aiStart: false, aiStartPro: true);
        });
        AddStepMenuItem("保存画像等がおかしくなった時に公式ショップやwikipediaを含めた全てのページから不足分の調査を行う（他フォルダも生成）", delegate
        {
            return RescanProductAsync(state);
        });
        AddStepMenuItem("メイン画像の並び替え", delegate
        {
            return ShowMainImageOrderAsync(state);
        });
        AddStepMenuItem("フォルダビューア", delegate
        {
            return OpenOutputAsync(state.OutputDirectory);
        });
        AddStepMenuItem("アーカイブを開く", delegate
        {
            return OpenOutputAsync(state.ArchivePath);
        });
        // This item is added directly rather than through AddStepMenuItem because RemoveProduct
        // returns no task.
        MenuFlyoutItem removeItem = new MenuFlyoutItem { Text = "削除" };
        removeItem.Click += delegate
        {
            RemoveProduct(state);
        };
        menu.Items.Add(removeItem);

        // These predefined items repeat the flyout actions with the same arguments.
        // DownloadMenuItem matches the first Step2 entry (forceSubPageSearches true), and
        // DownloadAllMenuItem matches the second.
        state.IdentifyProductMenuItem.Click += async delegate
        {
            await IdentifyProductsAsync(new fv<ProductState>(state));
        };
        state.DownloadMenuItem.Click += async delegate
        {
            await RunProductsAsync(new fv<ProductState>(state), continueOnly: false, forceSubPageSearches: true);
        };
        state.DownloadAllMenuItem.Click += async delegate
        {
            await RunProductsAsync(new fv<ProductState>(state), continueOnly: false, forceSubPageSearches: false);
        };
        // SupplementAndContinueAsync is reachable only from this predefined item and has no entry
        // in the extension flyout.
        state.SupplementMenuItem.Click += async delegate
        {
            await SupplementAndContinueAsync(state);
        };
        state.SaveImagesMenuItem.Click += async delegate
        {
            await MakeMainImagesAsync(state);
        };
        state.PreviewMenuItem.Click += async delegate
        {
            await OpenPreviewAsync(state);
        };
        state.EditFactsMenuItem.Click += async delegate
        {
            await EditFactsAsync(state, aiStart: false, aiStartPro: false);
        };
        state.EditFactsAiMenuItem.Click += async delegate
        {
            await EditFactsAsync(state, aiStart: false, aiStartPro: true);
        };
        state.ForceFullResearchMenuItem.Click += async delegate
        {
            await RescanProductAsync(state);
        };
        state.ReorderMenuItem.Click += async delegate
        {
            await ShowMainImageOrderAsync(state);
        };
        state.OutputFolderMenuItem.Click += async delegate
        {
            await OpenOutputAsync(state.OutputDirectory);
        };
        state.ArchiveMenuItem.Click += async delegate
        {
            await OpenOutputAsync(state.ArchivePath);
        };
        state.RemoveMenuItem.Click += delegate
        {
            RemoveProduct(state);
        };
    }

    /// <summary>
    /// The viewer receives the captured mainPaths array, starts at index 0, and is hosted on this
    /// page's XamlRoot.
    /// </summary>
    private void AttachMainImageActions(ProductState state, string[] mainPaths)
    {
        SetFlyoutAction(state.ViewMainImagesMenuItem, () => ImageViewer.ShowAsync(((UIElement)this).XamlRoot, mainPaths, 0, null));
        SetFlyoutAction(state.MainImagePreviewMenuItem, () => OpenPreviewAsync(state));
    }

    /// <summary>
    /// Uses the same async wrapping as AddStepMenuItem without adding the item to a menu. Every
    /// call subscribes one more handler.
    /// </summary>
    private static void SetFlyoutAction(MenuFlyoutItem item, Func<Task> action)
    {
        item.Click += async (_, _) =>
        {
            await action();
        };
    }

    /// <summary>
    /// Matching is ordinal and case-sensitive, and a non-string Tag reads as null. For example,
    /// with tags "a" and "b", a selectedTag of "c" selects the first item, which may not be a
    /// ComboBoxItem. A null selectedTag matches the first item whose Tag is null or not a string.
    /// </summary>
    private static void SelectIdentifyType(ComboBox comboBox, string selectedTag)
    {
        comboBox.SelectedItem = comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault((ComboBoxItem item) => string.Equals(item.Tag as string, selectedTag, StringComparison.Ordinal)) ?? comboBox.Items.FirstOrDefault();
    }

    /// <summary>
    /// Returns null when no Tag matches, with no fallback to the first item.
    /// </summary>
    private static ComboBoxItem FindTemplateItem(ComboBox comboBox, string templateId)
    {
        return comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault((ComboBoxItem item) => string.Equals(item.Tag as string, templateId, StringComparison.Ordinal));
    }
}
