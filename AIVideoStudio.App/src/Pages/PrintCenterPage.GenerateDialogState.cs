/*
 * Holds the controls and flags of the print-center generate dialog, and keeps its price text,
 * button states and reference-image tiles in step with them. Callers fill the public fields, then
 * call the update methods whenever the quote, brand selection, references or busy flags change.
 * UpdatePrice reads the quote object. UpdateButtons combines local state with the owning page's
 * permission flags. Every change made through the tiles goes through ResetAnalysis, so an analysis
 * id for an older set of references cannot keep generation enabled.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Printing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.System;


namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : Page
{
    private sealed partial class GenerateDialogState
    {
        public Microsoft.UI.Xaml.Controls.InfoBar status;

        public JsonElement quote;

        public TextBlock price;

        /// <summary>
        /// A negative value means no analysis price is known. UpdatePrice fills it from the quote
        /// only while it is negative, so after that it is not read from the quote again.
        /// </summary>
        public int analysisCent;

        public HashSet<string> selectedBrands;

        public Button analysisButton;

        public bool busy;

        public bool batchRunning;

        public bool legacy;

        public PrintCenterPage page;

        public List<string> references;

        public Button generateButton;

        /// <summary>
        /// An empty value means there is no current analysis. Outside legacy mode, the generate
        /// button stays disabled until this is non-empty.
        /// </summary>
        public string analysisId;

        public Border analysisCard;

        public StackPanel analysisBody;

        public ContentDialog dialog;

        public StackPanel refTiles;

        public Button addRef;

        public TextBlock refHint;

        public ComboBox mode;

        public StackPanel brandsPanel;

        public TextBlock brandHint;

        public List<JsonElement> brands;

        public TextBox name;

        public TextBox prompt;

        public ComboBox deformStyle;

        public ComboBox deformStrength;

        public TextBox theme;

        public TextBox direction;

        public TextBox craft;

        public Border recentCard;

        public bool closed;

        public bool usingJob;

        public JsonElement use;

        public StackPanel recentList;

        public bool recentBusy;

        public Button refresh;

        public Grid content;

        internal void SetStatus(string text, InfoBarSeverity severity = InfoBarSeverity.Informational)
        {
            status.Message = text;
            status.Severity = severity;
            // An empty message closes the bar, so SetStatus("") clears the status.
            status.IsOpen = text.Length > 0;
        }

        internal void UpdatePrice()
        {
            if (quote.ValueKind != JsonValueKind.Object)
            {
                price.Text = "正在获取报价…";
                return;
            }
            // A missing or non-numeric price_cent stops here, and the text asks for a refresh
            // instead of showing a wrong total.
            if (!int.TryParse(S(quote, "price_cent"), out int value))
            {
                price.Text = "报价缺少生成单价，请刷新。";
                return;
            }
            if (analysisCent < 0 && int.TryParse(S(quote, "analysis_cent"), out int cent))
            {
                analysisCent = cent;
            }
            // The count floors at 1, so the estimate shows the cost of one image before any brand
            // is picked.
            int num = Math.Max(1, selectedBrands.Count);
            if (analysisCent < 0)
            {
                // With no analysis price, only generation is charged. For example, price_cent 150
                // and three brands give 3 × ¥1.50 = ¥4.50.
                price.Text = $"生成 {num} 张 × ¥{(decimal)value / 100m:0.00} = ¥{(decimal)num * ((decimal)value / 100m):0.00}（参考图分析未启用）";
                return;
            }
            int num2 = Math.Max(0, analysisCent);
            // The analysis fee is added once, not per image. For example, analysisCent 200,
            // price_cent 150 and two brands give ¥2.00 + 2 × ¥1.50 = ¥5.00.
            price.Text = $"分析 ¥{(decimal)num2 / 100m:0.00}（单独收取，不重复收）+ 生成 {num} 张 × ¥{(decimal)value / 100m:0.00} = ¥{(decimal)(num2 + num * value) / 100m:0.00}";
        }

        internal void UpdateButtons()
        {
            analysisButton.IsEnabled = !busy && !batchRunning && !legacy && page._canPrintBrands && page._canReferenceAnalysis && references.Count > 0;
            generateButton.Content = (legacy ? "生成（兼容模式）" : ((selectedBrands.Count <= 0) ? "生成" : $"生成 {selectedBrands.Count} 张"));
            // These conditions apply in both modes: not busy, a quote object loaded, at least one
            // reference, and the develop permission on the page.
            bool flag = !busy && !batchRunning && quote.ValueKind == JsonValueKind.Object && references.Count > 0 && page._canDevelop;
            // Legacy mode needs nothing more. Otherwise the brand and analysis permissions, a
            // finished analysis and at least one selected brand are also required.
            generateButton.IsEnabled = flag && (legacy || (page._canPrintBrands && page._canReferenceAnalysis && analysisId.Length > 0 && selectedBrands.Count > 0));
        }

        internal void ResetAnalysis()
        {
            analysisId = "";
            analysisCard.Visibility = Visibility.Collapsed;
            analysisBody.Children.Clear();
            // The status is only set once the dialog exists. Before that, calling this method
            // resets only the analysis state and the buttons.
            if (dialog != null)
            {
                SetStatus("参考图已变化，请重新分析。");
            }
            UpdateButtons();
        }

        internal void RenderReferences()
        {
            refTiles.Children.Clear();
            // The loop runs over a copy of the list. Each tile's × handler captures its own id,
            // removes it from the list, clears the analysis and rebuilds all tiles.
            foreach (string id in references.ToArray())
            {
                Image image = page.Photo(id, 64.0);
                image.Width = 64.0;
                image.Height = 64.0;
                Button button = new Button
                {
                    Content = "×",
                    Width = 20.0,
                    Height = 20.0,
                    FontSize = 11.0,
                    Padding = new Thickness(0.0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Background = Ink(20, 20, 24),
                    BorderThickness = new Thickness(0.0)
                };
                Grid grid = new Grid
                {
                    Width = 72.0,
                    Height = 72.0
                };
                grid.Children.Add(new Border
                {
                    Background = Ink(28, 28, 32),
                    BorderBrush = Line,
                    BorderThickness = new Thickness(1.0),
                    CornerRadius = new CornerRadius(6.0),
                    Child = image
                });
                grid.Children.Add(button);
                button.Click += delegate
                {
                    references.Remove(id);
                    ResetAnalysis();
                    RenderReferences();
                };
                refTiles.Children.Add(grid);
            }
            // The add tile is appended only while fewer than six references are chosen, and it is
            // disabled while busy.
            if (references.Count < 6)
            {
                addRef.IsEnabled = !busy;
                refTiles.Children.Add(addRef);
            }
            refHint.Text = $"已选 {references.Count} / 6 张 · " + (legacy ? "第一张用于生成" : "第一张用于分析");
            UpdateButtons();
        }
    }

    private sealed partial record FaceDraft
    {
    }

    /// <summary>
    /// This is a positional record, so equality compares members. Colors and Faces are compared by
    /// reference, not by content.
    /// </summary>
    private sealed record DevelopmentSnapshot(JsonElement Design, string Side, string Process, double Width, double Offset, double Center, string Name, string Code, string Preview, string[] Colors, Dictionary<string, FaceDraft> Faces);
}
