#pragma warning disable 1591

namespace AIVideoStudio.App.Pages
{
    public sealed partial class DetailProductionPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial struct MainImageSettingsMachine
            : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Builds the main-image settings dialog, shows it, and writes settings back only when
            /// the dialog reports a save. State 0 means resuming after the dialog's ShowAsync
            /// completed; any other state means a first entry that builds the whole UI.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int state = this.machineState;
                global::AIVideoStudio.App.Pages.DetailProductionPage page = this.hostPage;
                try
                {
                    bool proceed = true;
                    if (state != 0)
                    {
                        editor = new global::AIVideoStudio.App.Pages.DetailProductionPage.MainImageSettingsEditor();
                        // The dialog is not built or shown while the page is busy or a quote is
                        // being prepared; the method then completes without touching the settings.
                        if (page._busy || page._quotePreparing)
                        {
                            proceed = false;
                        }
                        else
                        {
                            // A logo path whose file no longer exists is treated as no logo. The
                            // null is what gets saved later, so saving with a missing file clears
                            // the stored path rather than keeping a dead one.
                            string logoPath = global::System.IO.File.Exists(page._mediaSettings.LogoPath) ? page._mediaSettings.LogoPath : null;
                            existingLogoPath = logoPath;
                            this.editor.logoX = page._mediaSettings.LogoX;
                            this.editor.logoY = page._mediaSettings.LogoY;
                            this.editor.logoHeight = page._mediaSettings.LogoHeight;
                            // The background is normalized before use so the canvas colour, the
                            // hex box text and the swatch highlight all start from the same value.
                            this.editor.mainBackground = global::AIVideoStudio.Core.Services.DetailProductionMediaSettings.NormalizeMainBackground(page._mediaSettings.MainBackground);
                            // Only some of these brushes are kept. The calls with discarded
                            // results build brushes that are never used.
                            global::Microsoft.UI.Xaml.Media.SolidColorBrush primaryText = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 242, 243, 245);
                            global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 162, 167, 176);
                            var mutedText = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 113, 118, 127);
                            this.editor.accent = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 183, 166, 249);
                            global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(24, 130, 142, 165);
                            this.editor.cardStroke = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 67, 75, 91);
                            global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(40, 0, 0, 0);
                            // The preview is a fixed 360 by 360 square. The logo position is
                            // stored as fractions (the presets use 0.18, 0.5 and 0.82), so this
                            // size is the scale that turns them into canvas coordinates.
                            this.editor.canvas = new global::Microsoft.UI.Xaml.Controls.Canvas
                            {
                                Width = 360.0,
                                Height = 360.0,
                                Background = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::AIVideoStudio.App.Pages.DetailProductionPage.UiColor(this.editor.mainBackground))
                            };
                            string sampleImage = page.SettingsSampleImage();
                            if (sampleImage != null)
                            {
                                var image = new global::Microsoft.UI.Xaml.Controls.Image
                                {
                                    Width = 360.0,
                                    Height = 360.0,
                                    Stretch = global::Microsoft.UI.Xaml.Media.Stretch.Uniform,
                                    IsHitTestVisible = false
                                };
                                // The decode width matches the 360-pixel canvas, so a large
                                // product photo is not decoded at full resolution just for the
                                // preview.
                                var bitmap = new global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage
                                {
                                    DecodePixelWidth = 360
                                };
                                // The path is made absolute because a file Uri needs an absolute
                                // path; a relative sample path would throw here.
                                bitmap.UriSource = new global::System.Uri(global::System.IO.Path.GetFullPath(sampleImage));
                                image.Source = bitmap;
                                this.editor.canvas.Children.Add(image);
                            }
                            else
                            {
                                // With no sample image, a dimmed square with a caption stands in,
                                // so the logo still has something to be positioned over.
                                var grid = new global::Microsoft.UI.Xaml.Controls.Grid
                                {
                                    Width = 360.0,
                                    Height = 360.0,
                                    Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(95, 0, 0, 0)
                                };
                                var border = new global::Microsoft.UI.Xaml.Controls.Border
                                {
                                    HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Left,
                                    VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Bottom,
                                    Margin = new global::Microsoft.UI.Xaml.Thickness(12.0),
                                    Padding = new global::Microsoft.UI.Xaml.Thickness(7.0, 4.0, 7.0, 4.0),
                                    CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(5.0),
                                    Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(160, 0, 0, 0),
                                    Child = new global::Microsoft.UI.Xaml.Controls.TextBlock
                                    {
                                        Text = "添加商品后显示原图",
                                        FontSize = 10.0,
                                        Foreground = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 255, 255, 255)
                                    }
                                };
                                grid.Children.Add(border);
                                this.editor.canvas.Children.Add(grid);
                            }
                            // The logo image starts collapsed. The call below decides whether the
                            // image or the placeholder shows, based on whether a logo file exists.
                            this.editor.logoLayer = new global::Microsoft.UI.Xaml.Controls.Image
                            {
                                Stretch = global::Microsoft.UI.Xaml.Media.Stretch.Uniform,
                                IsHitTestVisible = false,
                                Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed
                            };
                            // The logo layer and placeholder are added after the background, so
                            // they draw on top of it.
                            this.editor.canvas.Children.Add(this.editor.logoLayer);
                            this.editor.logoPlaceholder = new global::Microsoft.UI.Xaml.Controls.Border
                            {
                                Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(150, 0, 0, 0),
                                BorderBrush = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(220, 255, 255, 255),
                                BorderThickness = new global::Microsoft.UI.Xaml.Thickness(1.0),
                                CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(4.0),
                                IsHitTestVisible = false,
                                Child = new global::Microsoft.UI.Xaml.Controls.TextBlock
                                {
                                    Text = "LOGO",
                                    FontSize = 10.0,
                                    Foreground = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 255, 255, 255),
                                    HorizontalAlignment = global::Microsoft.UI.Xaml.HorizontalAlignment.Center,
                                    VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Center
                                }
                            };
                            this.editor.canvas.Children.Add(this.editor.logoPlaceholder);
                            this.editor.dragging = false;
                            this.editor.picking = false;
                            // The move, release and capture-lost handlers are attached before any
                            // press handler. Capture lost is handled so that a drag or pick
                            // interrupted by the system does not leave state stuck.
                            this.editor.canvas.PointerMoved += editor.OnCanvasPointerMoved;
                            this.editor.canvas.PointerReleased += editor.OnCanvasPointerReleased;
                            this.editor.canvas.PointerCaptureLost += editor.OnCanvasPointerCanceled;
                            // Loads the logo (or shows the placeholder) and places it at the
                            // stored position and height. A null path means no logo.
                            this.editor.LoadLogo(existingLogoPath);
                            // The slider range is 40 to 160 in whole steps. A stored height
                            // outside that range is clamped by the slider when its value is set.
                            var slider = new global::Microsoft.UI.Xaml.Controls.Slider
                            {
                                Header = "Logo 高度",
                                Minimum = 40.0,
                                Maximum = 160.0,
                                Value = this.editor.logoHeight,
                                StepFrequency = 1.0,
                                Width = 280.0
                            };
                            this.editor.sizeSlider = slider;
                            this.editor.sizeSlider.ValueChanged += editor.OnSizeChanged;
                            var positionButtons = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                                Spacing = 6.0
                            };
                            var positionPresets = new (string Name, double X, double Y)[]
                            {
                        ("左上", 0.18, 0.18),
                        ("居中", 0.5, 0.5),
                        ("右下", 0.82, 0.82)
                            };
                            // Each preset gets its own closure object, so every button keeps its
                            // own X and Y and not the last loop values.
                            for (int i = 0; i < positionPresets.Length; i++)
                            {
                                var presetClosure = new global::AIVideoStudio.App.Pages.DetailProductionPage.LogoPositionPreset();
                                presetClosure.editor = editor;
                                var preset = positionPresets[i];
                                presetClosure.x = preset.X;
                                presetClosure.y = preset.Y;
                                var button = new global::Microsoft.UI.Xaml.Controls.Button
                                {
                                    Content = preset.Name,
                                    Padding = new global::Microsoft.UI.Xaml.Thickness(9.0, 3.0, 9.0, 3.0),
                                    FontSize = 11.0
                                };
                                global::AIVideoStudio.App.Pages.DetailProductionPage.ApplyButtonStyle(button, "GlassButtonStyle");
                                button.Click += presetClosure.OnClick;
                                positionButtons.Children.Add(button);
                            }
                            // The hex box starts with the normalized background so that its first
                            // TextChanged handling sees a value that is already valid.
                            this.editor.hexBox = new global::Microsoft.UI.Xaml.Controls.TextBox
                            {
                                Text = this.editor.mainBackground,
                                Width = 108.0,
                                FontSize = 12.0,
                                Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 20, 23, 29),
                                BorderBrush = this.editor.cardStroke,
                                Foreground = primaryText
                            };
                            this.editor.swatchButtons = new global::System.Collections.Generic.List<(global::Microsoft.UI.Xaml.Controls.Button Button, string Hex)>();
                            var swatchPanel = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                                Spacing = 7.0
                            };
                            // Preset background colours in #RRGGBB form, the same form UiColor is
                            // given for the canvas.
                            string[] swatchColors = new string[5] { "#EEEEEC", "#FFFFFF", "#F7F6F2", "#E9E5DC", "#111316" };
                            for (int i = 0; i < swatchColors.Length; i++)
                            {
                                // A fresh closure per swatch captures that swatch's hex. Reusing
                                // one closure would make every swatch apply the last colour.
                                var swatchClosure = new global::AIVideoStudio.App.Pages.DetailProductionPage.BackgroundSwatch();
                                swatchClosure.editor = editor;
                                string hex = swatchColors[i];
                                var backgroundSwatch = new global::Microsoft.UI.Xaml.Controls.Button
                                {
                                    Width = 28.0,
                                    Height = 28.0,
                                    Padding = new global::Microsoft.UI.Xaml.Thickness(0.0),
                                    CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(7.0),
                                    Background = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::AIVideoStudio.App.Pages.DetailProductionPage.UiColor(hex)),
                                    BorderBrush = swatchClosure.editor.cardStroke,
                                    BorderThickness = new global::Microsoft.UI.Xaml.Thickness(1.0)
                                };
                                swatchClosure.captured = hex;
                                backgroundSwatch.Click += swatchClosure.OnClick;
                                swatchPanel.Children.Add(backgroundSwatch);
                                // Each button is kept with its hex, so the selected swatch can be
                                // highlighted by matching the current background.
                                swatchClosure.editor.swatchButtons.Add((backgroundSwatch, hex));
                            }
                            // The swatch highlight is set before the TextChanged handler is
                            // attached, so setting up the initial state does not fire the
                            // text-edit path.
                            this.editor.UpdateSwatchSelection();
                            this.editor.hexBox.TextChanged += this.editor.OnHexTextChanged;
                            this.editor.pickButton = new global::Microsoft.UI.Xaml.Controls.Button
                            {
                                Content = "吸色",
                                Padding = new global::Microsoft.UI.Xaml.Thickness(10.0, 4.0, 10.0, 4.0),
                                FontSize = 11.5
                            };
                            global::AIVideoStudio.App.Pages.DetailProductionPage.ApplyButtonStyle(this.editor.pickButton, "GlassButtonStyle");
                            global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(this.editor.pickButton, "点一下后在左侧预览图取色，自动填入背景颜色。");
                            this.editor.pickStatus = new global::Microsoft.UI.Xaml.Controls.TextBlock
                            {
                                Text = "点「吸色」后在左侧预览图取色",
                                FontSize = 11.0,
                                Foreground = mutedText,
                                VerticalAlignment = global::Microsoft.UI.Xaml.VerticalAlignment.Center
                            };
                            var pickRow = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                                Spacing = 8.0
                            };
                            pickRow.Children.Add(this.editor.pickButton);
                            pickRow.Children.Add(this.editor.pickStatus);
                            // Sampling starts off. The canvas press handler below branches on it,
                            // choosing between picking a colour and starting a logo drag.
                            this.editor.sampling = false;
                            this.editor.pickButton.Click += this.editor.OnPickClick;
                            // The press handler is attached only after the pick button exists,
                            // because that same handler serves both the pick and the drag paths.
                            this.editor.canvas.PointerPressed += this.editor.OnCanvasPointerPressed;
                            var previewHeader = new global::Microsoft.UI.Xaml.Controls.Grid();
                            previewHeader.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = new global::Microsoft.UI.Xaml.GridLength(1.0, global::Microsoft.UI.Xaml.GridUnitType.Star)
                            });
                            previewHeader.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = global::Microsoft.UI.Xaml.GridLength.Auto
                            });
                            previewHeader.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock
                            {
                                Text = "主图预览",
                                FontSize = 15.0,
                                FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold,
                                Foreground = primaryText
                            });
                            var ratioBadge = new global::Microsoft.UI.Xaml.Controls.Border
                            {
                                Padding = new global::Microsoft.UI.Xaml.Thickness(7.0, 2.0, 7.0, 2.0),
                                CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(5.0),
                                Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(32, 183, 166, 249),
                                BorderBrush = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(110, 183, 166, 249),
                                BorderThickness = new global::Microsoft.UI.Xaml.Thickness(1.0),
                                Child = new global::Microsoft.UI.Xaml.Controls.TextBlock
                                {
                                    Text = "1 : 1",
                                    FontSize = 10.0,
                                    Foreground = this.editor.accent
                                }
                            };
                            global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(ratioBadge, 1);
                            previewHeader.Children.Add(ratioBadge);
                            // The frame is 376 wide: the 360 canvas plus 8 padding on each side.
                            // The preview column below is set to the same 376.
                            var previewFrame = new global::Microsoft.UI.Xaml.Controls.Border
                            {
                                Width = 376.0,
                                Height = 376.0,
                                Padding = new global::Microsoft.UI.Xaml.Thickness(8.0),
                                Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(255, 10, 12, 16),
                                BorderBrush = this.editor.cardStroke,
                                BorderThickness = new global::Microsoft.UI.Xaml.Thickness(1.0),
                                CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(12.0),
                                Child = this.editor.canvas
                            };
                            var previewColumn = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Spacing = 8.0
                            };
                            previewColumn.Children.Add(previewHeader);
                            previewColumn.Children.Add(previewFrame);
                            previewColumn.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock
                            {
                                // The caption says this one logo placement is shared by the 1:1
                                // and 3:4 outputs, so the position is stored as one value.
                                Text = "拖动画面调整 Logo 位置；1:1 和 3:4 共用。",
                                FontSize = 11.0,
                                Foreground = mutedText
                            });
                            var backgroundLabel = new global::Microsoft.UI.Xaml.Controls.TextBlock
                            {
                                Text = "背景颜色",
                                FontSize = 12.0,
                                FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold,
                                Foreground = primaryText
                            };
                            var backgroundRow = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Orientation = global::Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                                Spacing = 8.0
                            };
                            backgroundRow.Children.Add(swatchPanel);
                            backgroundRow.Children.Add(this.editor.hexBox);
                            var settingsColumn = new global::Microsoft.UI.Xaml.Controls.StackPanel
                            {
                                Spacing = 12.0,
                                Width = 300.0
                            };
                            settingsColumn.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock
                            {
                                Text = "Logo 位置",
                                FontSize = 12.0,
                                FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold,
                                Foreground = primaryText
                            });
                            settingsColumn.Children.Add(positionButtons);
                            settingsColumn.Children.Add(this.editor.sizeSlider);
                            settingsColumn.Children.Add(backgroundLabel);
                            settingsColumn.Children.Add(backgroundRow);
                            settingsColumn.Children.Add(pickRow);
                            // When no logo file exists, a hint appears. Moving and resizing still
                            // work on the placeholder, and those values are saved.
                            if (logoPath == null)
                            {
                                settingsColumn.Children.Add(new global::Microsoft.UI.Xaml.Controls.TextBlock
                                {
                                    Text = "未上传 Logo，可先在「品牌设置」添加。",
                                    TextWrapping = global::Microsoft.UI.Xaml.TextWrapping.Wrap,
                                    FontSize = 11.0,
                                    Foreground = mutedText
                                });
                            }
                            var bodyGrid = new global::Microsoft.UI.Xaml.Controls.Grid
                            {
                                ColumnSpacing = 20.0
                            };
                            bodyGrid.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = new global::Microsoft.UI.Xaml.GridLength(376.0)
                            });
                            bodyGrid.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = new global::Microsoft.UI.Xaml.GridLength(1.0, global::Microsoft.UI.Xaml.GridUnitType.Star)
                            });
                            bodyGrid.Children.Add(previewColumn);
                            global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(settingsColumn, 1);
                            bodyGrid.Children.Add(settingsColumn);
                            var saveButton = new global::Microsoft.UI.Xaml.Controls.Button
                            {
                                Content = "保存",
                                MinWidth = 120.0,
                                MinHeight = 40.0
                            };
                            global::AIVideoStudio.App.Pages.DetailProductionPage.ApplyButtonStyle(saveButton, "PrimaryActionButtonStyle");
                            var cancelButton = new global::Microsoft.UI.Xaml.Controls.Button
                            {
                                Content = "取消",
                                MinWidth = 120.0,
                                MinHeight = 40.0
                            };
                            global::AIVideoStudio.App.Pages.DetailProductionPage.ApplyButtonStyle(cancelButton, "GlassButtonStyle");
                            var resetButton = new global::Microsoft.UI.Xaml.Controls.Button
                            {
                                Content = "恢复默认",
                                FontSize = 11.0,
                                Padding = new global::Microsoft.UI.Xaml.Thickness(8.0, 4.0, 8.0, 4.0),
                                CornerRadius = new global::Microsoft.UI.Xaml.CornerRadius(7.0),
                                Background = global::AIVideoStudio.App.Pages.DetailProductionPage.UiBrush(0, 0, 0, 0),
                                BorderThickness = new global::Microsoft.UI.Xaml.Thickness(0.0),
                                Foreground = this.editor.accent,
                                FontWeight = global::Microsoft.UI.Text.FontWeights.SemiBold
                            };
                            resetButton.Click += this.editor.OnResetClick;
                            var footerGrid = new global::Microsoft.UI.Xaml.Controls.Grid
                            {
                                ColumnSpacing = 10.0,
                                Margin = new global::Microsoft.UI.Xaml.Thickness(0.0, 4.0, 0.0, 0.0)
                            };
                            footerGrid.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = new global::Microsoft.UI.Xaml.GridLength(1.0, global::Microsoft.UI.Xaml.GridUnitType.Star)
                            });
                            footerGrid.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = global::Microsoft.UI.Xaml.GridLength.Auto
                            });
                            footerGrid.ColumnDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.ColumnDefinition
                            {
                                Width = global::Microsoft.UI.Xaml.GridLength.Auto
                            });
                            footerGrid.Children.Add(resetButton);
                            global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(saveButton, 1);
                            footerGrid.Children.Add(saveButton);
                            global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(cancelButton, 2);
                            footerGrid.Children.Add(cancelButton);
                            var rootGrid = new global::Microsoft.UI.Xaml.Controls.Grid
                            {
                                RowSpacing = 14.0
                            };
                            rootGrid.RowDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.RowDefinition
                            {
                                Height = global::Microsoft.UI.Xaml.GridLength.Auto
                            });
                            rootGrid.RowDefinitions.Add(new global::Microsoft.UI.Xaml.Controls.RowDefinition
                            {
                                Height = global::Microsoft.UI.Xaml.GridLength.Auto
                            });
                            // The body scrolls vertically once it passes 520 high, while the
                            // footer row stays outside the scroll area so Save and Cancel stay
                            // visible.
                            rootGrid.Children.Add(new global::Microsoft.UI.Xaml.Controls.ScrollViewer
                            {
                                Content = bodyGrid,
                                MaxHeight = 520.0,
                                VerticalScrollBarVisibility = global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto,
                                HorizontalScrollBarVisibility = global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Disabled
                            });
                            global::Microsoft.UI.Xaml.Controls.Grid.SetRow(footerGrid, 1);
                            rootGrid.Children.Add(footerGrid);
                            // Saved starts false. Only the save handler sets it, so closing the
                            // dialog any other way leaves the settings untouched.
                            this.editor.saved = false;
                            // The dialog has no built-in buttons. The custom Save and Cancel
                            // buttons close it and set the saved flag themselves.
                            this.editor.dialog = new global::Microsoft.UI.Xaml.Controls.ContentDialog
                            {
                                Title = "主图设置 · 免费",
                                Content = rootGrid,
                                RequestedTheme = global::Microsoft.UI.Xaml.ElementTheme.Dark,
                                XamlRoot = page.XamlRoot
                            };
                            saveButton.Click += this.editor.OnSaveClick;
                            cancelButton.Click += this.editor.OnCancelClick;
                            // These resources override the dialog's default background, corner
                            // radius and maximum size so the wider two-column layout fits.
                            this.editor.dialog.Resources["ContentDialogBackground"] = global::Microsoft.UI.Xaml.Application.Current.Resources["SurfaceSolidBrush"];
                            this.editor.dialog.Resources["ContentDialogCornerRadius"] = new global::Microsoft.UI.Xaml.CornerRadius(16.0);
                            this.editor.dialog.Resources["ContentDialogMaxWidth"] = 980.0;
                            this.editor.dialog.Resources["ContentDialogMaxHeight"] = 760.0;
                        }
                    }
                    if (proceed)
                    {
                        bool shown = true;
                        try
                        {
                            global::System.Runtime.CompilerServices.TaskAwaiter<global::Microsoft.UI.Xaml.Controls.ContentDialogResult> awaiter;
                            if (state != 0)
                            {
                                // If ShowAsync has not finished, the state is set to 0 and the
                                // awaiter is stored before suspending. The resume then skips
                                // building the UI and picks up the same awaiter.
                                awaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.editor.dialog.ShowAsync());
                                if (!awaiter.IsCompleted)
                                {
                                    state = (this.machineState = 0);
                                    dialogAwaiter = awaiter;
                                    this.builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.dialogAwaiter;
                                // The stored awaiter is cleared after being taken back, so the
                                // state machine does not hold on to the finished operation.
                                this.dialogAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<global::Microsoft.UI.Xaml.Controls.ContentDialogResult>);
                                state = (this.machineState = -1);
                            }
                            // The dialog's result value is not used; only the saved flag decides
                            // whether anything is written.
                            awaiter.GetResult();
                        }
                        catch (global::System.Runtime.InteropServices.COMException)
                        {
                            page.PageStatus.Text = "已有其他弹窗打开，请先关闭后再进入主图设置。";
                            shown = false;
                        }
                        if (shown && this.editor.saved)
                        {
                            // The settings take this dialog's values over the existing ones, so the
                            // footer and the switches are carried over unchanged, stamped now so
                            // the cloud copy does not win over them. They are normalized again
                            // before they are stored and saved.
                            page._mediaSettings = (page._mediaSettings with { LogoPath = existingLogoPath, LogoX = this.editor.logoX, LogoY = this.editor.logoY, LogoHeight = this.editor.logoHeight, MainBackground = this.editor.mainBackground, UpdatedAt = global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), LogoSha256 = null }).Normalized();
                            // The file is written only after the in-memory settings are replaced,
                            // so the page and the file hold the same normalized values; the cloud
                            // copy follows, as the brand settings' save sends it.
                            global::AIVideoStudio.Core.Services.DetailProductionMediaSettingsStore.Save(page.MediaSettingsPath, page._mediaSettings);
                            if (global::AIVideoStudio.App.Pages.DetailProductionPage.BrandSettingsClient() is { } brandClient) _ = page.UploadBrandSettingsToCloudAsync(brandClient, page._mediaSettings, page._lifetime.Token);
                            page.PageStatus.Text = "主图设置已保存：背景 " + page._mediaSettings.MainBackground + "；主图免费。";
                            // The action buttons are refreshed because the saved settings may
                            // change what the page offers.
                            page.UpdateActions();
                        }
                    }
                }
                catch (global::System.Exception ex)
                {
                    // On failure, the same cleanup as on success runs, and the exception is passed
                    // to the task instead of being thrown here.
                    this.machineState = -2;
                    this.editor = null;
                    existingLogoPath = null;
                    this.builder.SetException(ex);
                    return;
                }
                // The closure state and logo path are released, so the finished state machine no
                // longer keeps the dialog controls alive.
                this.machineState = -2;
                this.editor = null;
                existingLogoPath = null;
                this.builder.SetResult();
            }
            
            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                this.builder.SetStateMachine(stateMachine);
            }
        }
        
        // The compiler's state machine of ResolveRoleOverflowAsync (DetailProductionPage.RoleOverflowPrompt.cs), the readable copy that is built; nothing starts it.
#if false
        [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct ResolveRoleOverflowMachine
            : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int machineState;
            
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::Microsoft.UI.Xaml.Controls.ContentDialogResult> builder;

            public global::AIVideoStudio.Core.Services.DetailProductionFacts facts;

            public bool detailOver;

            public bool lookOver;

            public int lookLimit;

            public global::AIVideoStudio.App.Pages.DetailProductionPage.ProductState state;

            public global::AIVideoStudio.Core.Services.DetailProductionTemplate template;

            public global::AIVideoStudio.Core.Services.DetailProductionAutomaticRecipeBuilder.DetailProductionRoleTrimResult trim;

            public global::AIVideoStudio.App.Pages.DetailProductionPage page;
            
            private global::System.Runtime.CompilerServices.TaskAwaiter<global::Microsoft.UI.Xaml.Controls.ContentDialogResult> dialogAwaiter;
            
        }
#endif
    }
}
