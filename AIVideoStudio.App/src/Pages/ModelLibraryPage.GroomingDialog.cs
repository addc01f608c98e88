/*
 * Holds the controls, paths and flags of a model grooming dialog, and handles its events from
 * opening to saving. When the dialog opens, the style list is filled from stylesTask, and asset
 * and preview lists are refreshed after syncReady. A reference image, or a style's saved makeup,
 * supplies a board through DisplayGrooming. Preview generation and cloud saving then read that
 * shared board path and description. The dialogClosed, previewRunning and saving flags guard
 * against late UI updates and re-entrant clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.Storage.Pickers;
using WinRT;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page, IComponentConnector
{
	private sealed partial class GroomingDialogState
	{
		public CloudModelLibraryClient cloud;

		public LibraryModel model;

		public ComboBox styleBox;

		/// <summary>
		/// Kept parallel to styleBox.Items: styleRows[i] is the picker row for styleBox.Items[i],
		/// which SelectStyle and FilterStylePicker index by position.
		/// </summary>
		public List<Border> styleRows;

		public TextBlock styleSummary;

		/// <summary>
		/// Shows only the rows that match the current search, while styleRows always keeps every
		/// row.
		/// </summary>
		public ListView stylePicker;

		public TextBox styleSearch;

		public TextBlock styleEmpty;

		public CloudStyleLibraryClient styleClient;

		public Button save;

		public Button viewBoard;

		public Button exportBoard;

		public Button generatePreview;

		/// <summary>
		/// While set, SetBoardActionsEnabled keeps the preview button disabled even when board
		/// actions are enabled.
		/// </summary>
		public bool previewRunning;

		public string cropPath;

		public string boardPath;

		public Button viewPreview;

		public TextBox description;

		public Image preview;

		public StackPanel assetsPanel;

		public TextBlock assetsTitle;

		public TextBlock status;

		public ModelGroomingAsset activeAsset;

		public StackPanel previewsPanel;

		public TextBlock previewsTitle;

		public Button useStyleGrooming;

		public StyleMakeupAsset styleGroomingAsset;

		public ModelLibraryPage page;

		public string referencePath;

		public TextBlock referenceLabel;

		public Button extract;

		public Button pick;

		public ProgressBar previewProgress;

		/// <summary>
		/// Checked after awaits and inside dispatched callbacks so no control is touched once the
		/// dialog has closed.
		/// </summary>
		public bool dialogClosed;

		public string lastPreviewPath;

		/// <summary>
		/// Blocks a second save click while a cloud save is still in flight.
		/// </summary>
		public bool saving;

		public CheckBox defaultBox;

		public StackPanel stylePanel;

		public ModelGroomingPreviewJob pendingPreview;

		public Task<List<GroomingStyleChoice>> stylesTask;

		public bool stylesLoaded;

		public Task syncReady;

		/// <summary>
		/// Runs the grooming sync, then the preview sync, each in its own try so a failure in the
		/// first still lets the second run. Errors are only logged, so awaiting this task never
		/// throws.
		/// </summary>
		internal async Task SyncFromCloudAsync()
		{
			try
			{
				await ModelGroomingStore.SyncAsync(cloud, model, Services.Logger.Write, CancellationToken.None);
			}
			catch (Exception ex)
			{
				Services.Logger.Write("模特妆发：打开时云端同步失败：" + ex.Message);
			}
			try
			{
				await ModelGroomingPreviewStore.SyncAsync(cloud, model, Services.Logger.Write, CancellationToken.None);
			}
			catch (Exception ex2)
			{
				Services.Logger.Write("模特妆发图：打开时云端同步失败：" + ex2.Message);
			}
		}

		/// <summary>
		/// Out-of-range indexes are ignored. For index 2 of four rows, row 2 gets a 2-pixel accent
		/// border and rows 0, 1 and 3 get 1-pixel gray borders.
		/// </summary>
		internal void SelectStyle(int index)
		{
			if (index < 0 || index >= styleBox.Items.Count)
			{
				return;
			}
			styleBox.SelectedIndex = index;
			for (int i = 0; i < styleRows.Count; i++)
			{
				styleRows[i].BorderThickness = new Thickness((i == index) ? 2 : 1);
				styleRows[i].BorderBrush = ((i == index) ? ResourceBrush("AccentFillColorDefaultBrush", Microsoft.UI.Colors.DodgerBlue) : ResourceBrush("CardStrokeColorDefaultBrush", Microsoft.UI.Colors.Gray));
			}
			// An item with no GroomingStyleChoice tag means no style is bound, so the summary
			// describes makeup taken from the reference image.
			GroomingStyleChoice choice = (styleBox.Items[index] as ComboBoxItem)?.Tag as GroomingStyleChoice;
			styleSummary.Text = (choice == null) ? "当前：不绑定风格（按参考图妆发）" : ("当前绑定：" + choice.Name + " · " + (choice.IsPublic ? "公共风格" : "私有风格"));
		}

		/// <summary>
		/// Rebuilds one row per styleBox item in the same order, which keeps styleRows aligned with
		/// styleBox.Items.
		/// </summary>
		internal void PopulateStylePicker()
		{
			stylePicker.Items.Clear();
			styleRows.Clear();
			for (int i = 0; i < styleBox.Items.Count; i++)
			{
				GroomingStyleChoice groomingStyleChoice = (styleBox.Items[i] as ComboBoxItem)?.Tag as GroomingStyleChoice;
				Image child = new Image
				{
					Width = 76.0,
					Height = 48.0,
					Stretch = Stretch.UniformToFill
				};
				TextBlock child2 = new TextBlock
				{
					Text = (groomingStyleChoice?.Name ?? "不绑定风格（按参考图妆发）"),
					FontSize = 13.0,
					FontWeight = FontWeights.SemiBold,
					TextWrapping = TextWrapping.NoWrap,
					TextTrimming = TextTrimming.CharacterEllipsis
				};
				TextBlock child3 = new TextBlock
				{
					Text = ((groomingStyleChoice == null) ? "参考图妆发" : (groomingStyleChoice.IsPublic ? "公共风格" : "私有风格")),
					FontSize = 11.0,
					Foreground = ResourceBrush("TextTertiaryOnGlassBrush", Microsoft.UI.Colors.Gray)
				};
				StackPanel stackPanel = new StackPanel
				{
					Spacing = 1.0,
					VerticalAlignment = VerticalAlignment.Center
				};
				stackPanel.Children.Add(child2);
				stackPanel.Children.Add(child3);
				Grid grid = new Grid
				{
					ColumnSpacing = 10.0,
					Padding = new Thickness(8.0, 6.0, 8.0, 6.0)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(78.0)
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(1.0, GridUnitType.Star)
				});
				Grid.SetColumn(child, 0);
				grid.Children.Add(child);
				Grid.SetColumn(stackPanel, 1);
				grid.Children.Add(stackPanel);
				Button button = new Button
				{
					Content = grid,
					Padding = new Thickness(0.0),
					HorizontalAlignment = HorizontalAlignment.Stretch,
					HorizontalContentAlignment = HorizontalAlignment.Stretch,
					Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
					BorderThickness = new Thickness(0.0)
				};
				// The for-loop variable is shared by all iterations, so each click handler needs
				// its own copy or every row would select the final index.
				int capturedIndex = i;
				button.Click += delegate
				{
					SelectStyle(capturedIndex);
				};
				Border border = new Border
				{
					BorderThickness = new Thickness(1.0),
					CornerRadius = new CornerRadius(8.0),
					Child = button,
					Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
				};
				styleRows.Add(border);
				stylePicker.Items.Add(border);
				// Untagged items (no bound style) get no thumbnail.
				if (groomingStyleChoice != null)
				{
					ApplyStyleThumbnail(child, groomingStyleChoice);
				}
			}
		}

		/// <summary>
		/// An empty or whitespace query matches every row. Untagged items are matched under the
		/// name 不绑定风格, so searching for that text finds the unbound entry.
		/// </summary>
		internal void FilterStylePicker()
		{
			string text = (styleSearch.Text ?? "").Trim();
			stylePicker.Items.Clear();
			Border firstMatch = null;
			for (int i = 0; i < styleRows.Count; i++)
			{
				string text2 = ((styleBox.Items[i] as ComboBoxItem)?.Tag as GroomingStyleChoice)?.Name ?? "不绑定风格";
				bool flag = text.Length == 0 || text2.Contains(text, StringComparison.CurrentCultureIgnoreCase);
				styleRows[i].Visibility = (flag ? Visibility.Visible : Visibility.Collapsed);
				if (flag)
				{
					stylePicker.Items.Add(styleRows[i]);
					if (firstMatch == null)
					{
						firstMatch = styleRows[i];
					}
				}
			}
			// The empty-state text shows only when no row matched.
			styleEmpty.Visibility = ((firstMatch == null) ? Visibility.Visible : Visibility.Collapsed);
			if (firstMatch != null)
			{
				// Scrolling is queued on the dispatcher so it runs after this method has rebuilt
				// the list.
				stylePicker.DispatcherQueue?.TryEnqueue(delegate
				{
					stylePicker.ScrollIntoView(firstMatch);
				});
			}
		}

		internal void OnStyleSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			FilterStylePicker();
		}

		internal void SetBoardActionsEnabled(bool enabled)
		{
			save.IsEnabled = enabled;
			viewBoard.IsEnabled = enabled;
			exportBoard.IsEnabled = enabled;
			// A running preview keeps this button off regardless of the enabled argument.
			generatePreview.IsEnabled = enabled && !previewRunning;
		}

		/// <summary>
		/// Clearing both paths makes the board checks in the save and preview handlers fail until a
		/// new board is displayed.
		/// </summary>
		internal void ResetGrooming()
		{
			cropPath = null;
			boardPath = null;
			SetBoardActionsEnabled(false);
			viewPreview.IsEnabled = false;
			generatePreview.Content = "生成妆发预览（50 分）";
		}

		/// <summary>
		/// Sets the current board that saving and preview generation read, and loads it into the
		/// preview image at 512.
		/// </summary>
		internal void DisplayGrooming(string board, string sourceCrop, string text)
		{
			boardPath = board;
			cropPath = sourceCrop;
			description.Text = text ?? "";
			ModelThumbnailUi.Load(preview, board, 512, page.DispatcherQueue);
			SetBoardActionsEnabled(true);
			viewPreview.IsEnabled = false;
		}

		/// <summary>
		/// The previous style's asset is cleared before awaiting, so a stale asset cannot be loaded
		/// during the lookup or after it fails. A missing public or private snapshot throws and
		/// ends up as a status message.
		/// </summary>
		internal async void OnStyleSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			useStyleGrooming.IsEnabled = false;
			styleGroomingAsset = null;
			GroomingStyleChoice choice = (styleBox.SelectedItem as ComboBoxItem)?.Tag as GroomingStyleChoice;
			if (choice == null || styleClient == null)
			{
				return;
			}
			try
			{
				status.Text = "正在读取该风格已有妆发…";
				StyleShootSelection selection = (choice.IsPublic ? StyleShootSelection.Of(choice.Public ?? throw new InvalidOperationException("公共风格快照不可用。"), null, null) : StyleShootSelection.Of(choice.Private ?? throw new InvalidOperationException("私有风格快照不可用。"), null, null));
				styleGroomingAsset = await StyleShootPreparation.ResolveSavedMakeupAsync(styleClient, selection, CancellationToken.None);
				useStyleGrooming.IsEnabled = styleGroomingAsset != null;
				status.Text = ((styleGroomingAsset == null) ? "这个风格还没有固定妆发，可以按参考图生成。" : "这个风格已有固定妆发，点「载入该风格已有妆发」继承。");
			}
			catch (Exception ex)
			{
				useStyleGrooming.IsEnabled = false;
				status.Text = "读取风格妆发失败：" + ex.Message;
			}
		}

		internal void OnUseStyleGroomingClick(object sender, RoutedEventArgs e)
		{
			if (styleGroomingAsset == null)
			{
				return;
			}
			// Dropping the active asset means a later save looks for an equivalent asset or
			// creates a new one, instead of overwriting the previously selected asset.
			activeAsset = null;
			DisplayGrooming(styleGroomingAsset.Path, string.IsNullOrWhiteSpace(styleGroomingAsset.SourceCropPath) ? null : styleGroomingAsset.SourceCropPath, styleGroomingAsset.Description);
			status.Text = "已载入该风格妆发；可以预览或保存到当前模特。";
		}

		/// <summary>
		/// A cancelled pick leaves everything as it was. A new image clears the board and
		/// description so actions built on the old board are disabled.
		/// </summary>
		internal async void OnPickReferenceClick(object sender, RoutedEventArgs e)
		{
			try
			{
				string path = await FilePickerHelpers.PickImageAsync(App.MainWindowHandle);
				if (string.IsNullOrWhiteSpace(path))
				{
					return;
				}
				referencePath = path;
				referenceLabel.Text = Path.GetFileName(path);
				extract.IsEnabled = true;
				ResetGrooming();
				description.Text = "";
				ModelThumbnailUi.Load(preview, path, 512, page.DispatcherQueue);
				status.Text = "已选择参考图；点「抽取妆发」生成色板和描述。";
			}
			catch (Exception ex)
			{
				status.Text = "选择参考图失败：" + ex.Message;
			}
		}

		internal void OnViewBoardClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(boardPath) && File.Exists(boardPath))
			{
				ImageViewer.ShowAsync(page.XamlRoot, boardPath, "妆发色板");
			}
		}

		/// <summary>
		/// Can be called off the UI thread. dialogClosed is checked again inside the queued
		/// callback because the dialog may close before it runs.
		/// </summary>
		internal void ReportStatus(string message)
		{
			if (dialogClosed)
			{
				return;
			}
			page.DispatcherQueue.TryEnqueue(delegate
			{
				if (!dialogClosed)
				{
					status.Text = message;
				}
			});
		}

		/// <summary>
		/// A pending job for this model is resumed before the current inputs are checked, so a
		/// second job is never started for it from here. The board path, description, selected
		/// asset and style are copied before the awaited factory so later edits do not change the
		/// job.
		/// </summary>
		internal async void OnGeneratePreviewClick(object sender, RoutedEventArgs e)
		{
			if (previewRunning)
			{
				return;
			}
			ModelGroomingPreviewJob reusable = ModelGroomingPreviewJobStore.FindPending(model.ModelId);
			if (reusable != null)
			{
				await RunPreviewJobAsync(() => Task.FromResult(reusable));
				return;
			}
			string groomingText = (description.Text ?? "").Trim();
			string selectedBoard = boardPath;
			if (string.IsNullOrWhiteSpace(selectedBoard) || !File.Exists(selectedBoard) || string.IsNullOrWhiteSpace(groomingText))
			{
				status.Text = "请先抽取或载入一个带描述的妆发。";
			}
			else if (Services.Billing == null)
			{
				status.Text = "云端计费未启用。";
			}
			else
			{
				string selectedAssetId = activeAsset?.AssetId;
				GroomingStyleChoice choice = (styleBox.SelectedItem as ComboBoxItem)?.Tag as GroomingStyleChoice;
				await RunPreviewJobAsync(async delegate
				{
					// The factory resolves the model's identity image, builds and validates the
					// prompt, and creates a unique output path. For example, preview-<32 hex
					// digits>.jpg comes from the "N" Guid format, which has no hyphens. It then
					// records the job with these values.
					string groomingSource = await ModelLibraryIdentity.ResolveForAppAsync(model, null, CancellationToken.None);
					if (string.IsNullOrWhiteSpace(groomingSource) || !File.Exists(groomingSource))
					{
						throw new InvalidOperationException("没有可用的模特身份图。");
					}
					string groomingPrompt = ModelGroomingPreviewPrompt.Build(groomingText);
					PhotoEnglish.Validate(groomingPrompt);
					string directory = Path.Combine(AppPaths.RootDirectory, "model-cache", "model-grooming-previews");
					Directory.CreateDirectory(directory);
					string output = Path.Combine(directory, "preview-" + Guid.NewGuid().ToString("N") + ".jpg");
					return ModelGroomingPreviewJobStore.Create(model.ModelId, model.Name, selectedAssetId, choice?.Id, choice?.Name ?? "", groomingPrompt, groomingSource, selectedBoard, groomingText, output);
				});
			}
		}

		internal void OnViewPreviewClick(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(lastPreviewPath) && File.Exists(lastPreviewPath))
			{
				ImageViewer.ShowAsync(page.XamlRoot, lastPreviewPath, "妆发预览");
			}
		}

		internal async void OnSaveClick(object sender, RoutedEventArgs e)
		{
			if (saving)
			{
				return;
			}
			string selectedBoard = boardPath;
			if (string.IsNullOrWhiteSpace(selectedBoard) || !File.Exists(selectedBoard))
			{
				status.Text = "请先抽取或载入一个妆发色板。";
				return;
			}
			GroomingStyleChoice choice = (styleBox.SelectedItem as ComboBoxItem)?.Tag as GroomingStyleChoice;
			string descriptionText = (description.Text ?? "").Trim();
			bool isDefault = defaultBox.IsChecked == true;
			// Nothing is saved unless a cloud client is available, so no local-only asset is ever
			// written here.
			CloudModelLibraryClient clientOrNull = ModelLibraryPage.Client();
			if (clientOrNull == null)
			{
				status.Text = "登录后才能把模特妆发保存到云端。";
				return;
			}
			// If no asset is active, the store is searched for one with the same style, board and
			// description, so saving the same grooming twice updates it rather than duplicating
			// it.
			if (activeAsset == null)
			{
				activeAsset = ModelGroomingStore.FindEquivalent(model.ModelId, choice?.Id, selectedBoard, descriptionText);
			}
			bool updating = activeAsset != null;
			saving = true;
			save.IsEnabled = false;
			status.Text = (updating ? "正在更新妆发资产…" : "正在保存妆发资产…");
			try
			{
				// The cloud save runs first. Its returned asset id is written into the local
				// store, so a cloud failure leaves the local store untouched.
				ModelGroomingRemote remote = await clientOrNull.SaveGroomingAsync(model, choice?.Id, choice?.Name ?? "", descriptionText, selectedBoard, isDefault, CancellationToken.None, activeAsset?.AssetId);
				activeAsset = ModelGroomingStore.Save(model.ModelId, choice?.Id, choice?.Name ?? "", selectedBoard, descriptionText, cropPath ?? "", isDefault, remote.AssetId, true);
				await RefreshAssetsAsync();
				status.Text = (updating ? "已更新云端妆发资产：" : "已保存到云端：") + (string.IsNullOrWhiteSpace(choice?.Name) ? "参考图妆发" : choice?.Name);
			}
			catch (Exception ex)
			{
				status.Text = "保存到云端失败：" + ex.Message;
			}
			finally
			{
				saving = false;
				if (!dialogClosed)
				{
					// The button comes back only if the board file still exists. It stays off
					// after the dialog closes.
					save.IsEnabled = !string.IsNullOrWhiteSpace(boardPath) && File.Exists(boardPath);
				}
			}
		}

		internal void OnShowStylePanelClick(object sender, RoutedEventArgs e)
		{
			stylePanel.Visibility = Visibility.Visible;
		}

		internal void OnHideStylePanelClick(object sender, RoutedEventArgs e)
		{
			stylePanel.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Styles and the post-sync refresh start without being awaited, so resuming an unfinished
		/// preview is not delayed by them.
		/// </summary>
		internal async void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs e)
		{
			_ = PopulateStylesAsync();
			if (cloud != null)
			{
				_ = RefreshAfterSyncAsync();
			}
			if (pendingPreview == null || previewRunning)
			{
				return;
			}
			status.Text = "检测到上次未完成的妆发预览，正在恢复…";
			await RunPreviewJobAsync(() => Task.FromResult(pendingPreview));
		}

		/// <summary>
		/// stylesLoaded stops a repeat call from adding the styles twice. After the items are
		/// added, the picker is rebuilt and the current search text is applied.
		/// </summary>
		internal async Task PopulateStylesAsync()
		{
			try
			{
				List<GroomingStyleChoice> styles = await stylesTask;
				if (dialogClosed || stylesLoaded)
				{
					return;
				}
				stylesLoaded = true;
				foreach (GroomingStyleChoice style in styles)
				{
					styleBox.Items.Add(new ComboBoxItem
					{
						Content = style.Name + (style.IsPublic ? " · 公共风格" : " · 私有风格"),
						Tag = style
					});
				}
				PopulateStylePicker();
				FilterStylePicker();
				Services.Logger.Write($"模特妆发：风格列表已加载 {styles.Count} 个");
			}
			catch (Exception ex)
			{
				Services.Logger.Write("模特妆发：风格列表加载失败：" + ex.Message);
			}
		}

		/// <summary>
		/// A failed sync is ignored, so the lists still refresh from whatever local data exists.
		/// dialogClosed is checked after the wait because the dialog may have closed during it.
		/// </summary>
		internal async Task RefreshAfterSyncAsync()
		{
			try
			{
				await syncReady;
			}
			catch
			{
			}
			if (dialogClosed)
			{
				return;
			}
			try
			{
				await RefreshAssetsAsync();
				await RefreshPreviewsAsync();
				Services.Logger.Write("模特妆发：后台同步完成，" + model.Name);
			}
			catch (Exception ex)
			{
				Services.Logger.Write("模特妆发：后台同步后刷新失败：" + ex.Message);
			}
		}
	}
}
