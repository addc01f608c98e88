/*
 * Shows a modal dialog where a signed-in user picks a model identity from the cloud model library.
 * The choice can be narrowed to a stored grooming Look image or to the model's wide six-view
 * picture, and the chosen local image path comes back in a pick result. PickAsync blocks a second
 * dialog from opening, then PickCoreAsync loads the model list and builds the left column (search,
 * filters, model rows) and the right panel (six-view, Look cards) as local controls. Their
 * handlers share captured locals: selectedModel, selectedLook, selectedSixView and a
 * selectionVersion counter. Background loads post results through the list's DispatcherQueue and
 * drop them once the selection has moved on, and the primary button downloads the chosen image
 * before it lets the dialog close.
 */
#pragma warning disable CS4014
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// All dialog state lives in locals of PickCoreAsync, so each call builds fresh controls and
/// closures; the only state kept across calls is _open.
/// </summary>
public static class ModelIdentityLookPicker
{
    /// <summary>
    /// True while PickAsync is showing a dialog. It is static, so it is shared by every caller in
    /// the process, and it is read and written without locking.
    /// </summary>
    private static bool _open;

    /// <summary>
    /// Returns null when another picker is already open, when the user is not signed in, when
    /// loading fails, on cancel, or when the user leaves through the generate-grooming button.
    /// Otherwise it returns the result stored in the dialog's Tag.
    /// </summary>
    public static async Task<ModelLibraryPage.ModelLibraryPickResult?> PickAsync(
        XamlRoot root,
        bool publicOnly = false,
        string title = "选择模特或妆发图")
    {
        // A second request while a dialog is up is logged and answered with null rather than
        // queued.
        if (_open)
        {
            Services.Logger.Write("选择模特或妆发图：上一个选择窗口还没关闭，已忽略重复打开。");
            return null;
        }

        // Set before the first await, so a call that arrives while the dialog is still awaiting
        // sees it.
        _open = true;
        try
        {
            return await PickCoreAsync(root, publicOnly, title);
        }
        finally
        {
            // Runs even if PickCoreAsync throws, so a failed pick never leaves the picker blocked.
            _open = false;
        }
    }

    /// <summary>
    /// Builds and runs the whole dialog. The primary-button handler sets dialog.Tag only after an
    /// image file exists on disk, and the method returns that Tag unless the dialog was closed to
    /// go generate grooming.
    /// </summary>
    private static async Task<ModelLibraryPage.ModelLibraryPickResult?> PickCoreAsync(
        XamlRoot root,
        bool publicOnly,
        string title)
    {
        // The token is read once and handed to the client built below, so every request made by
        // this dialog uses this same value.
        var initialToken = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(initialToken))
        {
            // Without a token the method shows a notice and returns null before any network call
            // or dialog construction.
            await new ContentDialog
            {
                XamlRoot = root,
                Title = "请先登录",
                Content = "登录后才能从模特库选择身份。",
                CloseButtonText = "知道了",
                RequestedTheme = ElementTheme.Light
            }.ShowAsync();
            return null;
        }

        var modelCacheDirectory = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "model-cache");
        // The base URL comes from the environment variable first, then from settings, then from
        // the built-in default; each `??` falls through only on null.
        var modelBaseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            ?? Services.Settings.CloudBaseUrl ?? "https://cloud-host.example:18444/cloud";
        // One client instance serves every list, avatar, thumbnail, photo and Look request in this
        // dialog, and all of them share the cache directory above.
        var modelClient = new AIVideoStudio.Core.Services.CloudModelLibraryClient(
            Services.HttpClient, modelBaseUrl, initialToken, modelCacheDirectory);
        List<AIVideoStudio.Core.Services.LibraryModel> models;
        try
        {
            // With publicOnly only the listing fetched with true is used. Otherwise the false
            // listing is fetched first and the true listing is appended, and GroupBy on ModelId
            // keeps the first entry. Example: false gives {A, B} and true gives {B, C}; the result
            // is A, B (from the false listing), C.
            models = publicOnly
                ? await modelClient.ListAsync(CancellationToken.None, true)
                : (await modelClient.ListAsync(CancellationToken.None, false)).Concat(
                    await modelClient.ListAsync(CancellationToken.None, true))
                    .GroupBy(model => model.ModelId, StringComparer.Ordinal)
                    .Select(group => group.First())
                    .ToList();
        }
        catch (Exception exception)
        {
            // A failure in either listing aborts the whole pick with the exception message, and no
            // partial list is shown.
            await new ContentDialog
            {
                XamlRoot = root,
                Title = "模特库读取失败",
                Content = exception.Message,
                CloseButtonText = "知道了",
                RequestedTheme = ElementTheme.Light
            }.ShowAsync();
            return null;
        }

        var search = new TextBox
        {
            PlaceholderText = "搜索模特名字",
            FontSize = 12,
            Height = 32
        };
        var allModels = new RadioButton
        {
            Content = "全部模特",
            GroupName = "IdentityLookFilter",
            FontSize = 12,
            IsChecked = true
        };
        // Stays disabled until LoadLookIndexAsync has filled lookModels and re-enabled it, so the
        // looks-only filter never runs on an incomplete index.
        var filterLooks = new RadioButton
        {
            Content = "有妆发 Look 的模特",
            GroupName = "IdentityLookFilter",
            FontSize = 12,
            IsEnabled = false
        };
        var filters = new StackPanel { Spacing = 2 };
        filters.Children.Add(allModels);
        filters.Children.Add(filterLooks);
        // Shows progress until LoadLookIndexAsync replaces the text with the final count.
        var filterStatus = new TextBlock
        {
            Text = "正在检查有妆发 Look 的模特…",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
                "TextTertiaryOnGlassBrush"]
        };
        // Used as a concurrent set of ModelIds that have at least one Look; the byte value is
        // ignored. It is written from LoadLookIndexAsync's parallel tasks and read by
        // ApplyIdentityFilter.
        var lookModels = new System.Collections.Concurrent.ConcurrentDictionary<string, byte>(
            StringComparer.Ordinal);
        // Master list of every row in display order. ApplyIdentityFilter rebuilds the ListView
        // from it, so rows are reused rather than recreated and keep their loaded avatars.
        var identityRows = new List<(AIVideoStudio.Core.Services.LibraryModel Model, ListViewItem Row)>();
        var identityList = new ListView
        {
            Width = 280,
            SelectionMode = ListViewSelectionMode.Single,
            IsItemClickEnabled = true
        };
        // The dispatcher of the thread that built the controls; every background continuation
        // posts its UI changes through it. Where it is null, those updates are skipped.
        var uiQueue = identityList.DispatcherQueue;
        ScrollViewer.SetVerticalScrollBarVisibility(identityList, ScrollBarVisibility.Auto);
        var identityImages = new List<(AIVideoStudio.Core.Services.LibraryModel Model, Image Image, string Path)>();
        // Rows are ordered by name, descending, in the current culture. Example: "Anna" and
        // "Bella" appear as Bella, then Anna.
        foreach (var model in models.OrderByDescending(model => model.Name, StringComparer.CurrentCulture))
        {
            var image = new Image { Width = 96, Height = 116, Stretch = Stretch.UniformToFill };
            var nameBlock = new TextBlock
            {
                Text = model.Name,
                FontSize = 13,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // Only the exact string "MALE" gets the male label; any other value, null included,
            // gets the female label.
            var genderBlock = new TextBlock
            {
                Text = model.Gender == "MALE" ? "男" : "女",
                FontSize = 11,
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
                    "TextTertiaryOnGlassBrush"]
            };
            var info = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
            info.Children.Add(nameBlock);
            info.Children.Add(genderBlock);
            var content = new Grid { ColumnSpacing = 10, Height = 120 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(image, 0);
            content.Children.Add(image);
            Grid.SetColumn(info, 1);
            content.Children.Add(info);
            // The row's Tag carries the model; SelectionChanged and ItemClick read it back from
            // there.
            var row = new ListViewItem
            {
                Content = content,
                Tag = model,
                Height = 130,
                MinHeight = 0,
                Padding = new Thickness(6),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            identityList.Items.Add(row);
            identityRows.Add((model, row));
            // The path slot is left empty here; LoadIdentityImagesAsync passes the downloaded path
            // to Dispatch as a separate argument.
            identityImages.Add((model, image, ""));
        }
        var outlineBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
            "CardStrokeColorDefaultBrush"];
        var accentBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
            "BrandAccentBrush"];
        var sixViewImage = new Image { Width = 320, Height = 180, Stretch = Stretch.Uniform };
        var sixViewFrame = new Border
        {
            BorderBrush = outlineBrush,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(2),
            Child = sixViewImage
        };
        var sixViewTitle = new TextBlock
        {
            Text = "原始身份 · 六视图",
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            FontSize = 14
        };
        var sixViewHint = new TextBlock
        {
            Text = "点击六视图作为本次身份参考；不点则使用原始身份。",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
                "TextTertiaryOnGlassBrush"]
        };
        var sixViewButton = new Button
        {
            Content = new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    sixViewFrame,
                    new TextBlock { Text = "六视图 · 原始身份", FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold }
                }
            },
            Width = 340,
            Padding = new Thickness(4),
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        // Starts collapsed and is shown only after LoadSixViewAsync confirms a wide thumbnail for
        // the current selection.
        var sixViewPanel = new StackPanel { Spacing = 4, Visibility = Visibility.Collapsed };
        sixViewPanel.Children.Add(sixViewTitle);
        sixViewPanel.Children.Add(sixViewButton);
        sixViewPanel.Children.Add(sixViewHint);
        // sixViewVisible says the six-view is on screen; selectedSixView says the user chose it.
        // HideSixView clears both, so a hidden six-view can never be submitted.
        var sixViewVisible = false;
        var selectedSixView = false;
        // Does nothing while the six-view is hidden. HideSixView resets the border and hint itself
        // instead of going through here.
        void ApplySixViewSelectionVisual(bool selected)
        {
            if (!sixViewVisible) return;
            sixViewFrame.BorderBrush = selected ? accentBrush : outlineBrush;
            sixViewFrame.BorderThickness = new Thickness(selected ? 2 : 1);
            sixViewHint.Text = selected
                ? "已选择六视图；本次会直接引用这张六视图。"
                : "点击六视图作为本次身份参考；不点则使用原始身份。";
        }
        void HideSixView()
        {
            selectedSixView = false;
            sixViewVisible = false;
            sixViewPanel.Visibility = Visibility.Collapsed;
            sixViewImage.Source = null;
            sixViewFrame.BorderBrush = outlineBrush;
            sixViewFrame.BorderThickness = new Thickness(1);
            sixViewHint.Text = "点击六视图作为本次身份参考；不点则使用原始身份。";
        }
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(sixViewPanel);
        var looksTitle = new TextBlock
        {
            Text = "妆发 Look 图",
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            FontSize = 14
        };
        var looksStatus = new TextBlock
        {
            Text = "先选择左侧模特，查看该模特的妆发 Look。",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[
                "TextSecondaryOnGlassBrush"]
        };
        // Shown only by RenderStoredLooks, and only when the selected model has no Looks and
        // publicOnly is false.
        var goGenerate = new Button
        {
            Content = "去生成这个模特的妆发",
            HorizontalAlignment = HorizontalAlignment.Left,
            Visibility = Visibility.Collapsed
        };
        var looksCards = new GridView
        {
            SelectionMode = ListViewSelectionMode.None,
            IsItemClickEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // An ItemsWrapGrid with MaximumRowsOrColumns set to 3 puts at most three Look cards in a
        // row. Inner scrolling is turned off so the outer rightScroll scrolls the whole panel.
        looksCards.ItemsPanel = (Microsoft.UI.Xaml.Controls.ItemsPanelTemplate)
            Microsoft.UI.Xaml.Markup.XamlReader.Load(
                "<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                "<ItemsWrapGrid Orientation='Horizontal' MaximumRowsOrColumns='3'/></ItemsPanelTemplate>");
        ScrollViewer.SetVerticalScrollMode(looksCards, ScrollMode.Disabled);
        ScrollViewer.SetHorizontalScrollMode(looksCards, ScrollMode.Disabled);
        panel.Children.Add(looksTitle);
        panel.Children.Add(looksStatus);
        panel.Children.Add(goGenerate);
        panel.Children.Add(looksCards);
        var rightScroll = new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        // The handlers below capture this variable and only run after it is assigned the real
        // dialog further down.
        ContentDialog dialog = null!;
        AIVideoStudio.Core.Services.LibraryModel? selectedModel = null;
        ModelGroomingPreview? selectedLook = null;
        // Holds one entry per rendered Look card; it is cleared and refilled on every render so
        // the highlight loop matches the cards on screen.
        var lookCardsUi = new List<(ModelGroomingPreview Look, Border Card, Border Badge)>();
        // Matches cards by PreviewId with ordinal comparison rather than by reference, then gives
        // the selected card a 2px accent border and shows its badge. With no Look selected, every
        // card is reset.
        void ApplyLookSelectionVisual()
        {
            foreach (var (look, card, badge) in lookCardsUi)
            {
                var selected = selectedLook is not null &&
                               string.Equals(selectedLook.PreviewId, look.PreviewId, StringComparison.Ordinal);
                card.BorderBrush = selected ? accentBrush : outlineBrush;
                card.BorderThickness = new Thickness(selected ? 2 : 1);
                badge.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        // Clears the cards and rebuilds them from the given list. With an empty list it only sets
        // the message and the generate button's visibility, then returns before building any card.
        void RenderStoredLooks(IReadOnlyList<ModelGroomingPreview> looks)
        {
            lookCardsUi.Clear();
            looksCards.Items.Clear();
            if (looks.Count == 0)
            {
                looksStatus.Text = publicOnly
                    ? "这个模特还没有妆发 Look。可以直接使用原始身份。"
                    : "这个模特还没有妆发 Look。可以先使用原始身份，或去模特库生成妆发。";
                goGenerate.Visibility = publicOnly ? Visibility.Collapsed : Visibility.Visible;
                return;
            }
            looksStatus.Text = $"共 {looks.Count} 张妆发 Look，点击选择后使用。";
            goGenerate.Visibility = Visibility.Collapsed;

            // Choosing a Look cancels a six-view choice and enables the primary button; the Look
            // and the six-view never count as chosen at the same time.
            void SelectLook(ModelGroomingPreview look)
            {
                selectedLook = look;
                selectedSixView = false;
                dialog.PrimaryButtonText = "使用这张妆发图";
                dialog.IsPrimaryButtonEnabled = true;
                ApplySixViewSelectionVisual(false);
                ApplyLookSelectionVisual();
                looksStatus.Text = "已选择妆发 Look；本次会直接使用它的脸、发型和妆容。";
            }

            // Downloads the Look's image through the store and opens it in the image viewer. A
            // missing file or an exception is reported in the status text only and does not change
            // the selection.
            async Task EnlargeLookAsync(ModelGroomingPreview look)
            {
                try
                {
                    // When no model is selected, a LibraryModel is built from the Look's own
                    // fields so the store can still resolve the image.
                    var lookModel = selectedModel ?? new AIVideoStudio.Core.Services.LibraryModel(
                        look.ModelId, look.ModelName, "FEMALE", look.Sha256, "image/jpeg", false, look.ModelScope);
                    looksStatus.Text = "正在下载这张妆发图…";
                    var path = await ModelGroomingPreviewStore.EnsureImageAsync(
                        modelClient, lookModel, look);
                    if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    {
                        looksStatus.Text = "妆发图下载失败，请重试。";
                        return;
                    }
                    await AIVideoStudio.App.Controls.ImageViewer.ShowAsync(root, path, "妆发 Look");
                }
                catch (Exception exception)
                {
                    looksStatus.Text = "妆发图下载失败：" + exception.Message;
                }
            }

            foreach (var look in looks)
            {
                var image = new Microsoft.UI.Xaml.Controls.Image
                {
                    Width = 150,
                    Height = 188,
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill
                };
                // The model is fixed per card when the card is rendered and is passed to the
                // thumbnail loader at decode size 512.
                var lookModel = selectedModel ?? new AIVideoStudio.Core.Services.LibraryModel(
                    look.ModelId, look.ModelName, "FEMALE", look.Sha256, "image/jpeg", false, look.ModelScope);
                ModelGroomingThumbnailUi.Load(image, lookModel, look, modelClient, 512, uiQueue);
                var styleLabel = new TextBlock
                {
                    Text = string.IsNullOrWhiteSpace(look.StyleName) ? "参考图妆发" : look.StyleName,
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    MaxLines = 2,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // Holds the check mark shown on the selected card; ApplyLookSelectionVisual
                // toggles its visibility.
                var badge = new Border
                {
                    Background = accentBrush,
                    CornerRadius = new CornerRadius(9),
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 5, 5, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Visibility = Visibility.Collapsed,
                    Child = new Microsoft.UI.Xaml.Controls.FontIcon
                    {
                        Glyph = "\uE73E",
                        FontSize = 10,
                        Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White)
                    }
                };
                var imageStack = new Grid { Width = 150, Height = 188 };
                imageStack.Children.Add(image);
                imageStack.Children.Add(badge);
                var cardStack = new StackPanel { Spacing = 4, Width = 158 };
                cardStack.Children.Add(imageStack);
                cardStack.Children.Add(styleLabel);
                var card = new Button
                {
                    Content = cardStack,
                    Width = 158,
                    Padding = new Thickness(4),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Tag = look
                };
                var cardBorder = new Border
                {
                    BorderBrush = outlineBrush,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(2),
                    Child = card
                };
                lookCardsUi.Add((look, cardBorder, badge));
                // A single click selects the Look. The double-tap handler is added with
                // handledEventsToo set to true, so it still fires after the Button has handled the
                // pointer input, and it marks the event handled before opening the enlarged view.
                card.Click += (_, _) => SelectLook(look);
                card.AddHandler(
                    UIElement.DoubleTappedEvent,
                    new DoubleTappedEventHandler(async (_, ev) =>
                    {
                        ev.Handled = true;
                        await EnlargeLookAsync(look);
                    }), true);
                looksCards.Items.Add(cardBorder);
            }
            // Re-applies the highlight, so a Look that is still selected keeps its marking after
            // the cards are rebuilt.
            ApplyLookSelectionVisual();
        }
        // Toggles the six-view choice while the six-view is visible and always clears any Look
        // selection first. Toggling off returns to the original identity and leaves the primary
        // button enabled.
        sixViewButton.Click += (_, _) =>
        {
            if (!sixViewVisible) return;
            selectedLook = null;
            ApplyLookSelectionVisual();
            if (selectedSixView)
            {
                selectedSixView = false;
                dialog.PrimaryButtonText = "使用原始身份";
                ApplySixViewSelectionVisual(false);
                looksStatus.Text = "已切回原始身份；本次会由系统自动取清晰正脸。";
            }
            else
            {
                selectedSixView = true;
                dialog.PrimaryButtonText = "使用六视图";
                dialog.IsPrimaryButtonEnabled = true;
                ApplySixViewSelectionVisual(true);
                looksStatus.Text = "已切换为六视图；本次会直接引用这张六视图。";
            }
        };
        // SelectionChanged does not fire when the already selected row is clicked again, so this
        // handler covers that case. It resets a Look or six-view choice back to the original
        // identity and ignores clicks on any other row or when nothing extra was chosen.
        identityList.ItemClick += (_, e) =>
        {
            if (e.ClickedItem is not ListViewItem row ||
                row.Tag is not AIVideoStudio.Core.Services.LibraryModel clickedModel)
            {
                return;
            }
            if (selectedModel?.ModelId != clickedModel.ModelId)
            {
                return;
            }
            if (!selectedSixView && selectedLook is null)
            {
                return;
            }
            selectedLook = null;
            selectedSixView = false;
            dialog.PrimaryButtonText = "使用原始身份";
            dialog.IsPrimaryButtonEnabled = true;
            ApplySixViewSelectionVisual(false);
            ApplyLookSelectionVisual();
            looksStatus.Text = "已切回原始身份；本次会由系统自动取清晰正脸。";
        };
        // Each model selection increments this counter, and every async load captures its own
        // value. Example: select A (version 1), then B (version 2); A's sync, finishing later,
        // sees 1 ≠ 2 and leaves the UI alone.
        var selectionVersion = 0;
        // Set while ApplyIdentityFilter clears and refills the list, so the resulting selection
        // events do not reload the selected model.
        bool suppressSelection = false;
        identityList.SelectionChanged += (_, _) =>
        {
            if (suppressSelection) return;
            if (identityList.SelectedItem is not ListViewItem row ||
                row.Tag is not AIVideoStudio.Core.Services.LibraryModel model) return;
            // A new model always starts on its original identity: the Look choice is cleared here
            // and the six-view choice is cleared by HideSixView below.
            selectedModel = model;
            selectedLook = null;
            dialog.PrimaryButtonText = "使用原始身份";
            dialog.IsPrimaryButtonEnabled = true;
            var version = ++selectionVersion;
            Services.Logger.Write("选择模特或妆发图：选中模特 " + model.Name);
            looksTitle.Text = model.Name + " · 妆发 Look 图";
            looksStatus.Text = "正在读取这个模特的妆发 Look…";
            goGenerate.Visibility = Visibility.Collapsed;
            lookCardsUi.Clear();
            looksCards.Items.Clear();
            HideSixView();

            // Digital-human models never get a six-view. For other models the thumbnail is
            // downloaded and shown only if it is wide; the model and version checks run on the UI
            // thread so a late result for an older selection is dropped.
            async Task LoadSixViewAsync()
            {
                if (model.IsDigitalHuman)
                {
                    if (uiQueue is not null)
                    {
                        uiQueue.TryEnqueue(() =>
                        {
                            if (version == selectionVersion && selectedModel?.ModelId == model.ModelId)
                            {
                                HideSixView();
                            }
                        });
                    }
                    return;
                }
                try
                {
                    var path = await modelClient.ThumbnailAsync(model, CancellationToken.None);
                    if (uiQueue is null) return;
                    uiQueue.TryEnqueue(() =>
                    {
                        if (version != selectionVersion || selectedModel?.ModelId != model.ModelId)
                        {
                            return;
                        }
                        // IsSixViewImage decodes the file header here, inside the posted callback.
                        if (model.IsDigitalHuman || !IsSixViewImage(path))
                        {
                            HideSixView();
                            return;
                        }
                        sixViewVisible = true;
                        sixViewPanel.Visibility = Visibility.Visible;
                        // The six-view preview is decoded at size 440.
                        ModelThumbnailUi.Load(sixViewImage, path, 440, uiQueue);
                        ApplySixViewSelectionVisual(false);
                    });
                }
                catch
                {
                    if (uiQueue is null) return;
                    uiQueue.TryEnqueue(() =>
                    {
                        if (version != selectionVersion || selectedModel?.ModelId != model.ModelId)
                        {
                            return;
                        }
                        HideSixView();
                    });
                }
            }
            // Started without awaiting; every failure is caught inside and ends by hiding the
            // six-view.
            _ = LoadSixViewAsync();

            // 先显示本机已保存的 Look，随后再与云端同步。
            var localLooks = ModelGroomingPreviewStore.List(model.ModelId);
            // Without local Looks the status keeps its loading text until the sync finishes. The
            // posted render rechecks the version and skips if the user has already picked a Look.
            if (localLooks.Count > 0 && uiQueue is not null)
            {
                uiQueue.TryEnqueue(() =>
                {
                    if (version != selectionVersion || selectedLook is not null) return;
                    RenderStoredLooks(localLooks);
                    looksStatus.Text += " · 正在同步云端…";
                });
            }

            // Syncs this model's Looks with the cloud and then re-renders from the store. The
            // version is checked both before and inside the posted callback, since the selection
            // can change between the two.
            async Task LoadStoredLooksAsync()
            {
                try
                {
                    await ModelGroomingPreviewStore.SyncAsync(
                        modelClient, model, Services.Logger.Write, CancellationToken.None);
                    if (version != selectionVersion) return;
                    var updated = ModelGroomingPreviewStore.List(model.ModelId);
                    // Does not re-render once the user has chosen a Look, because rebuilding the
                    // cards would drop the visible card they picked.
                    if (uiQueue is null || selectedLook is not null) return;
                    uiQueue.TryEnqueue(() =>
                    {
                        if (version != selectionVersion || selectedLook is not null) return;
                        RenderStoredLooks(updated);
                    });
                }
                catch (Exception exception)
                {
                    if (uiQueue is null) return;
                    uiQueue.TryEnqueue(() =>
                    {
                        // A sync error is shown only if this selection is still current and no
                        // Look has been chosen.
                        if (version == selectionVersion && selectedLook is null)
                        {
                            looksStatus.Text = "读取妆发 Look 失败：" + exception.Message;
                        }
                    });
                }
            }
            _ = LoadStoredLooksAsync();
        };
        // closedForGeneration makes PickCoreAsync return null; navigateAfterClose asks for
        // navigation to the models page once ShowAsync returns. Only the generate button sets
        // them.
        var closedForGeneration = false;
        var navigateAfterClose = false;
        goGenerate.Click += (_, _) =>
        {
            if (selectedModel is null) return;
            closedForGeneration = true;
            navigateAfterClose = true;
            // The grooming request for the model is recorded before the dialog is hidden, and
            // navigation happens after the dialog has closed.
            ModelLibraryPage.RequestGroomingForModel(selectedModel);
            dialog.Hide();
        };

        search.TextChanged += (_, _) => ApplyIdentityFilter();
        allModels.Checked += (_, _) => ApplyIdentityFilter();
        filterLooks.Checked += (_, _) => ApplyIdentityFilter();

        // Posts the avatar load for one row to the UI thread at decode size 256.
        void Dispatch((AIVideoStudio.Core.Services.LibraryModel Model, Image Image, string Path) item, string path)
        {
            if (uiQueue is null) return;
            uiQueue.TryEnqueue(() => ModelThumbnailUi.Load(item.Image, path, 256, uiQueue));
        }

        // Downloads avatars with at most four running at once. If one fails, the thumbnail is
        // tried instead; that fallback runs after the gate is released, so it is not counted
        // against the limit. If both fail, the row keeps an empty image.
        async Task LoadIdentityImagesAsync()
        {
            using var gate = new SemaphoreSlim(4);
            await Task.WhenAll(identityImages.Select(async item =>
            {
                try
                {
                    await gate.WaitAsync();
                    try
                    {
                        var path = await modelClient.AvatarAsync(item.Model);
                        Dispatch(item, path);
                    }
                    finally
                    {
                        gate.Release();
                    }
                }
                catch
                {
                    try
                    {
                        var path = await modelClient.ThumbnailAsync(item.Model);
                        Dispatch(item, path);
                    }
                    catch
                    {
                    }
                }
            }));
        }

        // Asks each model for its Looks, five at a time, and records the ids that have any. A
        // failure for one model just leaves it out. Example: 12 models, 3 with Looks, gives a
        // status of three models.
        async Task LoadLookIndexAsync()
        {
            using var gate = new SemaphoreSlim(5);
            await Task.WhenAll(models.Select(async item =>
            {
                await gate.WaitAsync();
                try
                {
                    var looks = await modelClient.ListLooksAsync(item);
                    if (looks.Count > 0)
                    {
                        lookModels[item.ModelId] = 1;
                    }
                }
                catch
                {
                    // 单个模特的 Look 状态读取失败不影响全局选择。
                }
                finally
                {
                    gate.Release();
                }
            }));
            // Once every model is checked, the filter status is updated, the looks-only filter is
            // enabled and the current filter is re-applied.
            if (uiQueue is null) return;
            uiQueue.TryEnqueue(() =>
            {
                filterStatus.Text = lookModels.Count == 0
                    ? "还没有模特生成过妆发 Look。"
                    : $"有妆发 Look 的模特：{lookModels.Count} 位";
                filterLooks.IsEnabled = true;
                ApplyIdentityFilter();
            });
        }

        // Keeps the rows whose name contains the trimmed keyword, ignoring case in the current
        // culture, and, when looks-only is checked, whose id is in lookModels. It then rebuilds
        // the list, keeping the current selection if that row is still visible.
        void ApplyIdentityFilter()
        {
            Services.Logger.Write("选择模特或妆发图：开始过滤");
            var keyword = (search.Text ?? "").Trim();
            var looksOnly = filterLooks.IsChecked == true;
            var visibleRows = identityRows.Where(row =>
                (keyword.Length == 0 || row.Model.Name.Contains(
                    keyword, StringComparison.CurrentCultureIgnoreCase)) &&
                (!looksOnly || lookModels.ContainsKey(row.Model.ModelId))).ToList();

            var keep = identityList.SelectedItem as ListViewItem;
            // Computed before the list is cleared, because clearing the items drops SelectedItem.
            var preserve = keep is not null && visibleRows.Any(row => ReferenceEquals(row.Row, keep));
            suppressSelection = true;
            try
            {
                identityList.SelectedItem = null;
                identityList.Items.Clear();
                for (var index = 0; index < visibleRows.Count; index++)
                {
                    identityList.Items.Add(visibleRows[index].Row);
                }
                if (preserve)
                {
                    identityList.SelectedItem = keep;
                }
            }
            finally
            {
                suppressSelection = false;
            }
            // If the selected row was filtered out, all selection state is cleared. Example: Bella
            // is selected and the user types "An"; Bella is hidden, so selectedModel and
            // selectedLook become null and the six-view is hidden.
            if (keep is not null && !preserve)
            {
                selectedModel = null;
                selectedLook = null;
                HideSixView();
                looksStatus.Text = "先选择左侧模特，查看该模特的妆发 Look。";
                goGenerate.Visibility = Visibility.Collapsed;
            }
            Services.Logger.Write("选择模特或妆发图：" +
                $"过滤完成，显示 {visibleRows.Count} / {identityRows.Count} 位");
        }
        // Dialog content size follows the window. Width is window width minus 96, limited to
        // 720–900: a 1200-wide window gives 900 and a 700-wide window gives 720. Height is window
        // height minus 210, limited to 360–560.
        dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Light,
            Title = title,
            Content = new Grid
            {
                Width = Math.Clamp(root.Size.Width - 96, 720, 900),
                Height = Math.Clamp(root.Size.Height - 210, 360, 560),
                ColumnSpacing = 18,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(300) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    ((Func<Grid>)(() =>
                    {
                        var left = new Grid
                        {
                            Width = 300,
                            RowSpacing = 6,
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                            }
                        };
                        Grid.SetRow(search, 0);
                        left.Children.Add(search);
                        Grid.SetRow(filters, 1);
                        left.Children.Add(filters);
                        Grid.SetRow(filterStatus, 2);
                        left.Children.Add(filterStatus);
                        Grid.SetRow(identityList, 3);
                        left.Children.Add(identityList);
                        Grid.SetColumn(left, 0);
                        return left;
                    }))(),
                    ((Func<ScrollViewer>)(() =>
                    {
                        Grid.SetColumn(rightScroll, 1);
                        return rightScroll;
                    }))()
                }
            },
            PrimaryButtonText = "使用原始身份",
            CloseButtonText = "取消",
            IsPrimaryButtonEnabled = false,
            DefaultButton = ContentDialogButton.Primary,
            MaxWidth = 980
        };
        AIVideoStudio.App.Controls.ContentDialogCentering.CenterOnOpen(dialog);
        // Overrides the dialog's built-in size limits: width 980, height the window height minus
        // 16 but never below 400.
        dialog.Resources["ContentDialogMaxWidth"] = 980d;
        dialog.Resources["ContentDialogMaxHeight"] = System.Math.Max(
            400d, root.Size.Height - 16d);
        // Takes a deferral and sets Cancel to true first, then sets Cancel back to false only once
        // a result is stored in Tag. Any missing file or exception therefore keeps the dialog open
        // with a message.
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            if (selectedLook is not null)
            {
                var lookDeferral = args.GetDeferral();
                args.Cancel = true;
                try
                {
                    // The model for a Look comes from the selected model, then from the loaded
                    // list by ModelId, then from a LibraryModel built from the Look's own fields.
                    var lookModel = selectedModel
                        ?? models.FirstOrDefault(model => string.Equals(
                            model.ModelId, selectedLook.ModelId, StringComparison.Ordinal))
                        ?? new AIVideoStudio.Core.Services.LibraryModel(
                            selectedLook.ModelId, selectedLook.ModelName, "FEMALE",
                            selectedLook.Sha256, "image/jpeg", false, selectedLook.ModelScope);
                    looksStatus.Text = "正在下载这张妆发图…";
                    var path = await ModelGroomingPreviewStore.EnsureImageAsync(
                        modelClient, lookModel, selectedLook);
                    if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    {
                        looksStatus.Text = "妆发图下载失败，请重试。";
                        return;
                    }
                    // The downloaded path is copied into the Look record with `with` so the result
                    // carries the local file.
                    selectedLook = selectedLook with { Path = path };
                    dialog.Tag = new ModelLibraryPage.ModelLibraryPickResult(
                        lookModel, path, selectedLook);
                    args.Cancel = false;
                }
                catch (Exception exception)
                {
                    looksStatus.Text = "妆发图下载失败：" + exception.Message;
                }
                finally
                {
                    lookDeferral.Complete();
                }
                return;
            }
            // With neither a Look nor a model, the click is cancelled silently.
            if (selectedModel is null)
            {
                args.Cancel = true;
                return;
            }
            var deferral = args.GetDeferral();
            args.Cancel = true;
            try
            {
                string? path;
                // The six-view choice loads the model's full photo; otherwise ModelLibraryIdentity
                // picks the identity image, with an empty string as its second argument.
                if (selectedSixView)
                {
                    looksStatus.Text = "正在载入六视图原图…";
                    path = await modelClient.PhotoAsync(selectedModel);
                }
                else
                {
                    path = await ModelLibraryIdentity.ResolveForAppAsync(selectedModel, "", CancellationToken.None);
                }
                // Without a UI queue the deferral is completed while Cancel is still true, so the
                // dialog stays open.
                if (uiQueue is null)
                {
                    deferral.Complete();
                    return;
                }
                // The file check and the Tag result are done in a posted callback, and the finally
                // completes the deferral whether or not a result was set.
                uiQueue.TryEnqueue(() =>
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                        {
                            looksStatus.Text = "这个模特没有可用身份图。";
                            return;
                        }
                        dialog.Tag = new ModelLibraryPage.ModelLibraryPickResult(
                            selectedModel, path, null, selectedSixView);
                        args.Cancel = false;
                    }
                    catch (Exception exception)
                    {
                        looksStatus.Text = "读取身份图失败：" + exception.Message;
                    }
                    finally
                    {
                        deferral.Complete();
                    }
                });
            }
            catch (Exception exception)
            {
                if (uiQueue is null)
                {
                    deferral.Complete();
                    return;
                }
                uiQueue.TryEnqueue(() =>
                {
                    looksStatus.Text = "读取身份图失败：" + exception.Message;
                    deferral.Complete();
                });
            }
        };
        // Avatar and Look-index loading start only after the dialog is open, so they do not delay
        // its appearance.
        dialog.Opened += (_, _) =>
        {
            Services.Logger.Write($"选择模特或妆发图：窗口已打开，{models.Count} 位模特");
            _ = LoadIdentityImagesAsync();
            _ = LoadLookIndexAsync();
        };
        await dialog.ShowAsync();
        Services.Logger.Write("选择模特或妆发图：窗口已关闭");
        // Navigation is requested only after ShowAsync has returned, once the dialog is fully
        // closed.
        if (navigateAfterClose)
        {
            App.ViewModel?.RequestNavigation("models");
        }
        // Cancel and close leave Tag unset, so they yield null through the `as` cast.
        return closedForGeneration ? null : dialog.Tag as ModelLibraryPage.ModelLibraryPickResult;
    }

    /// <summary>
    /// Treats an image as a six-view when width divided by height is at least 1.3. Example:
    /// 1920×1080 gives 1.78 (true), 768×1024 gives 0.75 (false), 1300×1000 is exactly 1.3 (true).
    /// The height check avoids dividing by zero.
    /// </summary>
    internal static bool IsSixViewImage(string path)
    {
        try
        {
            using var codec = SkiaSharp.SKCodec.Create(path);
            return codec is not null && codec.Info.Height > 0 &&
                (double)codec.Info.Width / codec.Info.Height >= 1.3;
        }
        catch
        {
            // A file that cannot be opened or decoded counts as not a six-view.
            return false;
        }
    }
}
#pragma warning restore CS4014
