/*
 * In demo mode, this replays the product-import dialog at three window sizes. It drives the
 * filter, batch list, gallery and purpose picker directly, then checks each resulting UI state
 * against what SupplierImportPolicy computes from the plan. For each size it resizes the window,
 * runs a fixed sequence of filter and selection changes, records one pass/fail object and saves a
 * PNG of the panel. The steps change shared state (filter index, list selection, an image's Kind,
 * styles' Selected flags) and put each back before a later check relies on it. The JSON report is
 * written only after every size completes; any exception writes an error file instead.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    private async Task ReplayVisualProductImportBaseline(Grid panel, ComboBox filter, GridView gallery, SupplierImportPlan plan, CheckBox batchToggle, Button batch, Button next, Button attributes, Button batchSettings, Button batchEditor, TextBlock summary, ContentDialog dialog, Button analyze)
    {
        // Outside demo mode nothing is touched or written.
        if (!_demo)
        {
            return;
        }

        var results = new List<object>();
        try
        {
            // The delay gives the dialog time to lay out before its list is looked up.
            await Task.Delay(300);
            // Single throws unless exactly one ListView sits in the panel's child grids, which
            // ends the replay through the catch below.
            ListView batchList = panel.Children.OfType<Grid>()
                .SelectMany(g => g.Children.OfType<ListView>())
                .Single();
            // These are logical sizes; AppWindow.Resize takes physical pixels, so at scale 1.5 the
            // size 1280x900 becomes 1920x1350.
            var sizes = new (int Width, int Height)[] { (1280, 900), (900, 760), (700, 650) };
            foreach (var size in sizes)
            {
                double scale = XamlRoot.RasterizationScale;
                (App.Window.AppWindow.Presenter as OverlappedPresenter)?.Restore();
                App.Window.AppWindow.Resize(new SizeInt32((int)(size.Width * scale), (int)(size.Height * scale)));
                await Task.Delay(350);

                // Each size starts from filter 0 with the first row selected; First throws if the
                // list is empty.
                filter.SelectedIndex = 0;
                batchList.SelectedItem = batchList.Items.OfType<ListViewItem>().First();
                panel.UpdateLayout();

                // The summary must show the counts for styles that are selected and not completed.
                var counts = SupplierImportPolicy.Summarize(plan.Styles.Where(s => s.Selected && !s.Completed));
                bool summaryOk = summary.Text.Contains($"上传清单 {counts.CloudCount} 张")
                    && summary.Text.Contains($"本地保留 {counts.LocalCount} 张");

                StackPanel firstCard = gallery.Items.OfType<StackPanel>().First();
                SupplierImportImage image = plan.Styles[0].Images[0];
                string kind = image.Kind;
                ComboBox purpose = firstCard.Children.OfType<ComboBox>()
                    .First(c => AutomationProperties.GetName(c) == "图片用途");
                int purposeIndex = purpose.SelectedIndex;
                // Index 8 is expected to turn the image into LOCAL_OUTPUT, routed LOCAL and not
                // analyzable; the original index is put back right after.
                purpose.SelectedIndex = 8;
                bool localOutputOk = image.Kind == "LOCAL_OUTPUT"
                    && SupplierImportPolicy.Destination(image) == "LOCAL"
                    && !SupplierImportPolicy.IsAnalyzable(image);
                purpose.SelectedIndex = purposeIndex;
                // This passes only if the first image was cloud-bound before the temporary change.
                bool kindRestored = image.Kind == kind && SupplierImportPolicy.IsCloud(image);

                filter.SelectedIndex = 2;
                // Filter 2 is expected to show exactly the first style's LOCAL images, which
                // assumes the selected row is still that style.
                int localCount = gallery.Items.OfType<StackPanel>().Count();
                bool localFilterOk = localCount == plan.Styles[0].Images.Count(i => SupplierImportPolicy.Destination(i) == "LOCAL");

                filter.SelectedIndex = 3;
                // Layout is run twice around a delay before rows and cards are read.
                panel.UpdateLayout();
                await Task.Delay(100);
                panel.UpdateLayout();

                SupplierImportStyle[] reviewStyles = plan.Styles
                    .Where(s => s.Images.Any(i => SupplierImportPolicy.Destination(i) == "REVIEW"))
                    .ToArray();
                ListViewItem[] rows = batchList.Items.OfType<ListViewItem>().ToArray();
                // Under filter 3 the rows must be exactly the styles having REVIEW images, in plan
                // order, matched by reference through each row's Tag.
                bool reviewOrderOk = rows.Select(r => r.Tag).SequenceEqual<object>(reviewStyles);

                var selectedStyle = (batchList.SelectedItem as ListViewItem)?.Tag as SupplierImportStyle;
                int reviewCount = gallery.Items.OfType<StackPanel>().Count();
                // The gallery is capped at 16 cards: a style with 20 REVIEW images expects 16, one
                // with 5 expects 5.
                bool reviewGalleryOk = selectedStyle != null
                    && reviewCount == Math.Min(16, selectedStyle.Images.Count(i => SupplierImportPolicy.Destination(i) == "REVIEW"));

                // A row passes when its checkboxes carry no content and some text shows its style
                // number; no rows at all fails.
                bool rowLayoutOk = rows.Length != 0 && rows.All(row =>
                    Descendants<CheckBox>(row).All(box => box.Content == null)
                    && Descendants<TextBlock>(row).Any(text => text.Text == ((SupplierImportStyle)row.Tag).StyleNo));

                // The snapshot shows whether selecting a row changes any style's Selected flag.
                bool[] selection = plan.Styles.Select(s => s.Selected).ToArray();
                ListViewItem lastRow = rows.LastOrDefault();
                batchList.SelectedItem = lastRow;
                await Task.Delay(100);
                panel.UpdateLayout();

                var lastStyle = lastRow?.Tag as SupplierImportStyle;
                // The first card's first TextBlock must name the file of the last style's first
                // REVIEW image, proving the gallery followed the new selection.
                bool reviewPreviewOk = lastStyle != null
                    && plan.Styles.Select(s => s.Selected).SequenceEqual(selection)
                    && gallery.Items.OfType<StackPanel>().First().Children.OfType<TextBlock>().First().Text
                        .Contains(Path.GetFileName(lastStyle.Images.First(i => SupplierImportPolicy.Destination(i) == "REVIEW").Path));

                CheckBox rowCheck = lastRow == null ? null : Descendants<CheckBox>(lastRow).FirstOrDefault();
                bool checkboxOk = false;
                if (rowCheck != null && lastStyle != null)
                {
                    bool wasSelected = lastStyle.Selected;
                    // Toggling the row checkbox must flip Selected without moving the list
                    // selection; the old value is restored afterwards.
                    rowCheck.IsChecked = !wasSelected;
                    checkboxOk = lastStyle.Selected == !wasSelected && batchList.SelectedItem == lastRow;
                    rowCheck.IsChecked = wasSelected;
                }

                filter.SelectedIndex = 4;
                panel.UpdateLayout();
                // Filter 4 is expected to leave the list, its selection and the gallery empty.
                bool emptyFilterOk = batchList.Items.Count == 0
                    && batchList.SelectedItem == null
                    && gallery.Items.OfType<StackPanel>().Count() == 0;

                filter.SelectedIndex = 0;
                panel.UpdateLayout();
                // Back on filter 0 every style must be listed again, with the snapshot's Selected
                // flags intact.
                bool selectionKept = batchList.Items.Count == plan.Styles.Count
                    && plan.Styles.Select(s => s.Selected).SequenceEqual(selection);

                bool batchOk = await ReplayImportBatchAsync(panel, filter, gallery, plan, batchToggle, batch, next, attributes, batchSettings, batchEditor);

                // The ContentDialog template part named PrimaryButton is located; Single throws if
                // it is missing or repeated.
                Button primary = Descendants<Button>(dialog).Single(b => b.Name == "PrimaryButton");
                Point origin = primary.TransformToVisual(null).TransformPoint(new Point());
                // The button must fit vertically inside the window, be at least 32 tall, and the
                // panel must not be wider than the dialog.
                bool primaryVisible = origin.Y >= 0
                    && origin.Y + primary.ActualHeight <= XamlRoot.Size.Height
                    && primary.ActualHeight >= 32
                    && panel.ActualWidth <= dialog.ActualWidth;
                // After the batch replay both the dialog's primary action and analyze are expected
                // to be disabled.
                bool actionsLocked = !dialog.IsPrimaryButtonEnabled && !analyze.IsEnabled;

                results.Add(new
                {
                    Width = size.Width,
                    Height = size.Height,
                    SummaryOk = summaryOk,
                    LocalOutputOk = localOutputOk,
                    KindRestored = kindRestored,
                    LocalFilterOk = localFilterOk,
                    ReviewGalleryOk = reviewGalleryOk,
                    ReviewOrderOk = reviewOrderOk,
                    RowLayoutOk = rowLayoutOk,
                    ReviewPreviewOk = reviewPreviewOk,
                    CheckboxOk = checkboxOk,
                    EmptyFilterOk = emptyFilterOk,
                    SelectionKept = selectionKept,
                    PrimaryVisible = primaryVisible,
                    ActionsLocked = actionsLocked,
                    BatchOk = batchOk,
                    DialogWidth = dialog.ActualWidth,
                    DialogHeight = dialog.ActualHeight,
                    PanelHeight = panel.ActualHeight,
                    Summary = summary.Text,
                    Passed = summaryOk & localOutputOk & kindRestored & localFilterOk & reviewGalleryOk & reviewOrderOk
                        & rowLayoutOk & reviewPreviewOk & checkboxOk & emptyFilterOk & selectionKept
                        & primaryVisible & actionsLocked & batchOk
                });

                var bitmap = new RenderTargetBitmap();
                await bitmap.RenderAsync(panel);
                IBuffer pixels = await bitmap.GetPixelsAsync();
                // One image per width, such as product-import-1280.png; File.Create overwrites an
                // earlier run's file.
                await using (FileStream stream = File.Create(Path.Combine(AppPaths.RootDirectory, $"product-import-{size.Width}.png")))
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
                    // The pixel size comes from the rendered bitmap, while the DPI written into
                    // the file stays 96.
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96, 96, pixels.ToArray());
                    await encoder.FlushAsync();
                }
            }

            // Reached only when all three sizes finished without throwing.
            string reportPath = Path.Combine(AppPaths.RootDirectory, "product-import-replay.json");
            string json = JsonSerializer.Serialize(results, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(reportPath, json);
        }
        catch (Exception ex)
        {
            // A throw at any size drops the results gathered so far; only the exception text is
            // saved.
            await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "product-import-replay-error.txt"), ex.ToString());
        }
    }
}
