/*
 * Runs the garment attribute dialog's recognition and save flow. Recognition gathers the selected
 * source ids and calls the client, then renders the report with ShowReport and fills the form with
 * ApplyDraft. It keeps a cloned report in draftReport, which can be re-applied and is sent with
 * the save. SaveAsync validates changed source reviews and moves product-source images between
 * colour fields. It then saves reviews, attributes and discard reviews in that order, tracking
 * which steps finished so the error message is accurate. A shared working flag stops recognition
 * and saving from overlapping, and page identity checks around awaits drop results for a garment
 * that has since been switched.
 */
using System.Text.Json;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
    /// <summary>商品属性弹窗：综合识别、填入草稿和保存属性。</summary>
    private sealed partial class AttributeDialogScope
    {
        /// <summary>
        /// Rebuilds the report panel from scratch, with materials, then size rows, then evidence,
        /// then a closing note; the notice is replaced by the warnings joined with newlines, or
        /// left empty if there are none.
        /// </summary>
        internal void ShowReport(System.Text.Json.JsonElement report)
        {
            notice.Text = string.Join("\n", GarmentLibraryPage.AttributeArray(report, "warnings").Select(item => item.GetString()));
            reportPanel.Children.Clear();
            foreach (var material in GarmentLibraryPage.AttributeArray(report, "materials"))
            {
                this.AddReportLine(this.SourceLabel(GarmentLibraryPage.Text(material, "source_id")) + "：" + string.Join("、", GarmentLibraryPage.AttributeArray(material, "types").Select(item => item.GetString())) + "\n" + GarmentLibraryPage.Text(material, "description"));
            }
            foreach (var row in GarmentLibraryPage.AttributeArray(report, "size_table"))
            {
                var item = GarmentLibraryPage.AttributeObject(row, "measurements");
                // Each measurement is printed with up to three decimals and trailing zeros
                // dropped, so {"chest": 52.500} becomes "chest 52.5cm"; if measurements is not an
                // object, only the size label is shown.
                this.AddReportLine("尺码 " + GarmentLibraryPage.Text(row, "size") + "：" + (item.ValueKind == System.Text.Json.JsonValueKind.Object ? string.Join("；", item.EnumerateObject().Select(property => $"{property.Name} {property.Value.GetDecimal():0.###}cm")) : ""));
            }
            foreach (var evidence in GarmentLibraryPage.AttributeArray(report, "evidence"))
            {
                // The source-id formatter delegate is created once and cached in sourceLabelSelector for later
                // rows and calls.
                this.AddReportLine(GarmentLibraryPage.AttributeFieldLabel(GarmentLibraryPage.Text(evidence, "field")) + " · " + string.Join("、", GarmentLibraryPage.AttributeArray(evidence, "source_ids").Select(this.sourceLabelSelector ??= this.SourceLabelOf)) + "：" + GarmentLibraryPage.Text(evidence, "reason") + "（" + GarmentLibraryPage.AttributeConfidence(GarmentLibraryPage.Text(evidence, "confidence")) + "）");
            }
            // Added last so it always follows every report row.
            this.AddReportLine("识别依据对应当时的资料；人工修改后的属性以保存内容为准。");
        }
        internal void AddReportLine(string text)
        {
            reportPanel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        }
        /// <summary>
        /// Adapts SourceLabel to a JsonElement so it can be passed directly as a Select selector
        /// over id arrays.
        /// </summary>
        internal string SourceLabelOf(JsonElement id)
        {
            return this.SourceLabel(id.GetString());
        }
        /// <summary>
        /// Being async void, it must catch every exception itself, which the try block does.
        /// </summary>
        internal async void OnRecognizeClick(object sender, RoutedEventArgs args)
        {
            if (working)
            {
                return;
            }
            // Ids keep the order of originals, not the order in which they were selected;
            // unselected originals are skipped.
            var ids = originals.Select(GarmentLibraryPage.Id).Where(selectedSources.Contains).ToArray();
            // When the count check fails, nothing is disabled and only the notice changes.
            if (!GarmentRecognitionLimits.Allows(ids.Length))
            {
                notice.Text = "请选择1到26张商品原始资料。";
                return;
            }
            // Controls are locked before the first await so the selection cannot change and the
            // secondary button cannot close the dialog mid-request.
            working = true;
            materialGrid.IsEnabled = false;
            recognize.IsEnabled = false;
            apply.Visibility = Visibility.Collapsed;
            dialog.IsSecondaryButtonEnabled = false;
            progress.IsActive = true;
            progress.Visibility = Visibility.Visible;
            notice.Text = "正在综合识别，完成后请核对草稿。";
            try
            {
                this.page.CheckIdentity();
                // Identity is checked on both sides of the await; if the dialog was closed
                // (lifetime cancelled) or the page moved to another garment, the result is
                // silently discarded.
                var result = await client.RecognizeAttributesAsync(garment, ids, lifetime.Token);
                this.page.CheckIdentity();
                if (lifetime.IsCancellationRequested || this.page._garment != garment)
                {
                    return;
                }
                // Cloned so the stored element stays usable after the parsed document behind
                // result is released, since ApplyDraft and SaveAsync read it later.
                draftReport = result.Clone();
                this.ShowReport(result);
                apply.Visibility = Visibility.Visible;
                // Runs after ShowReport, so notice still holds the report warnings when the next
                // line prepends the fill message.
                this.ApplyDraft(result);
                // The warnings written by ShowReport are kept and appended below the fill notice instead
                // of being overwritten.
                notice.Text = "已自动填入识别属性，请核对品类、颜色、版型和商品描述；可修改，保存后更新商品。" + (string.IsNullOrWhiteSpace(notice.Text) ? "" : "\n" + notice.Text);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                notice.Text = $"识别未完成：{exception.Message}。已有属性未修改。";
            }
            finally
            {
                // Restores the controls in every outcome; apply remains collapsed unless this run
                // succeeded, because it was hidden at the start.
                working = false;
                materialGrid.IsEnabled = true;
                recognize.IsEnabled = true;
                dialog.IsSecondaryButtonEnabled = true;
                progress.IsActive = false;
                progress.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Overwrites every draft form field; an empty fit or length selects the "未填写" item, so a
        /// blank value never leaves a stale earlier selection.
        /// </summary>
        internal void ApplyDraft(System.Text.Json.JsonElement report)
        {
            var attributes = GarmentLibraryPage.AttributeObject(report, "attributes");
            category.Text = GarmentLibraryPage.Text(attributes, "category");
            colorReferences = GarmentLibraryPage.AttributeArray(attributes, "colors").Select(color => color.Clone()).ToArray();
            this.ShowColorFields(colorReferences);
            fit.SelectedItem = GarmentLibraryPage.Text(attributes, "fit") is { Length: > 0 } fitValue ? fitValue : "未填写";
            length.SelectedItem = GarmentLibraryPage.Text(attributes, "length") is { Length: > 0 } lengthValue ? lengthValue : "未填写";
            features.Text = GarmentLibraryPage.Text(attributes, "features");
            summary.Text = GarmentLibraryPage.Text(attributes, "summary");
        }
        /// <summary>
        /// Does nothing until a recognition has succeeded and stored draftReport.
        /// </summary>
        internal void OnApplyDraftClick(object sender, RoutedEventArgs args)
        {
            if (draftReport is not { } report)
            {
                return;
            }
            this.ApplyDraft(report);
            notice.Text = "已填入识别草稿，可以继续修改；点击保存才更新商品。";
        }
        /// <summary>
        /// Closing is not blocked; it only cancels the in-flight recognition or save, whose
        /// OperationCanceledException is then swallowed or reported.
        /// </summary>
        internal void OnDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (working)
            {
                lifetime.Cancel();
            }
        }
        /// <summary>
        /// Returns true only when every save step finished and the garment is still the one the
        /// dialog opened for; demo mode and busy state refuse without touching the notice.
        /// </summary>
        internal async Task<bool> SaveAsync()
        {
            if (working || this.page._demo)
            {
                return false;
            }
            bool sourcesSaved = false;
            bool attributesSaved = false;
            try
            {
                var changedReviews = sourceReviews.Where(r => r.Changed).ToArray();
                if (changedReviews.FirstOrDefault(r => r.ValidationError() != null) is { } invalid)
                {
                    // The number shown is the 1-based position in sourceReviews, so an invalid
                    // third review reads "资料 3".
                    notice.Text = $"资料 {Array.IndexOf(sourceReviews, invalid) + 1}：{invalid.ValidationError()}";
                    return false;
                }
                // Each changed product-source review first loses its source from every colour
                // field and is then attached to the field whose trimmed name equals its first
                // colour. If no field matches, a new field is created for it.
                foreach (var review in changedReviews.Where(r => r.Kind == "PRODUCT_SOURCE"))
                {
                    foreach (var field in colorFields)
                    {
                        field.sources.Remove(review.SourceId);
                    }
                    var target = colorFields.FirstOrDefault(c => c.box.Text.Trim() == review.Colors[0]);
                    // FirstOrDefault on the tuple yields a default with a null box when nothing
                    // matches.
                    if (target.box == null)
                    {
                        this.AddColorField(review.Colors[0], [review.SourceId]);
                    }
                    else
                    {
                        target.sources.Add(review.SourceId);
                    }
                }
                // Colour fields with blank names are dropped, so their sources are not kept and
                // can become discarded ids below.
                var visibleColors = colorFields.Where(c => !string.IsNullOrWhiteSpace(c.box.Text)).ToArray();
                // Comparison is ordinal, so "Red" and "red" count as different names.
                if (visibleColors.Select(c => c.box.Text.Trim()).Distinct(StringComparer.Ordinal).Count() != visibleColors.Length)
                {
                    notice.Text = "颜色名称不能重复。";
                    return false;
                }
                var attributes = new { category = category.Text.Trim(), colors = visibleColors.Select(c => new { name = c.box.Text.Trim(), sourceIds = c.sources.ToArray() }).ToArray(), fit = GarmentLibraryPage.SelectedTokenText(fit), length = GarmentLibraryPage.SelectedTokenText(length), features = features.Text.Trim(), summary = summary.Text.Trim() };
                var keptIds = visibleColors.SelectMany(c => c.sources).ToHashSet(StringComparer.Ordinal);
                var discardedIds = CatalogSkuSelection.UnboundProductSourceIds(originals, keptIds);
                this.page.CheckIdentity();
                if (this.page._garment != garment)
                {
                    throw new InvalidOperationException("商品已切换，请重新打开属性。");
                }
                // Set only after validation, so the early returns above never lock the form; the
                // finally block unlocks it in every case.
                working = true; formScroll.IsEnabled = false;
                dialog.IsSecondaryButtonEnabled = false;
                if (changedReviews.Length > 0)
                {
                    // Reviews are saved before attributes, and discard reviews are saved last;
                    // each flag records the furthest step reached for the error message.
                    await client.SaveSourceReviewsAsync(garment, changedReviews, lifetime.Token);
                    sourcesSaved = true;
                }
                var updated = await client.SaveAttributesAsync(garment, attributes, draftReport, lifetime.Token);
                attributesSaved = true;
                if (discardedIds.Count > 0)
                {
                    // Unbound sources are re-reviewed as OTHER/UNKNOWN with no colours.
                    var discarded = discardedIds.Select(id => new GarmentSourceReview(id, "OTHER", "UNKNOWN", Array.Empty<string>())).ToArray();
                    await client.SaveSourceReviewsAsync(garment, discarded, lifetime.Token);
                    sourcesSaved = true;
                }
                // If the garment changed during the save, the data is already stored, but false
                // keeps the dialog from treating this as a normal completion.
                this.page.CheckIdentity();
                if (this.page._garment != garment)
                {
                    return false;
                }
                this.page.SetBasicAttributes(updated);
                await this.page.LoadRecordsAsync();
                this.page.Message(discardedIds.Count > 0 ? "商品属性已保存，旧颜色资料已清理。" : "商品属性和图片分类已保存。", InfoBarSeverity.Informational);
                return true;
            }
            catch (Exception exception)
            {
                // The message follows the furthest finished step. Saved attributes mean only
                // cleanup failed, saved reviews alone mean attributes failed, and otherwise
                // nothing was saved.
                notice.Text = attributesSaved
                    ? $"商品属性已保存，旧颜色资料清理未完成：{exception.Message}"
                    : sourcesSaved
                        ? $"图片分类已保存，商品属性保存未完成：{exception.Message}"
                        : $"保存未完成：{exception.Message}";
                return false;
            }
            finally
            {
                working = false;
                formScroll.IsEnabled = true;
                dialog.IsSecondaryButtonEnabled = true;
            }
        }
        /// <summary>
        /// While the picture picker is open, the primary button closes the picker and keeps the
        /// dialog open.
        /// </summary>
        internal async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            if (cancelPicturePicker != null)
            {
                args.Cancel = true;
                closePicturePicker();
                return;
            }
            var deferral = args.GetDeferral();
            // The close is cancelled before awaiting, and the deferral holds it, so a failed or
            // refused save leaves the dialog open; only a true result lets it close.
            args.Cancel = true;
            try
            {
                args.Cancel = !await this.SaveAsync();
            }
            finally
            {
                deferral.Complete();
            }
        }
        internal async void OnSaveAndSupplementClick(object sender, RoutedEventArgs args)
        {
            if (working)
            {
                return;
            }
            if (await this.SaveAsync())
            {
                // Set before Hide so the code handling the close can see that a supplement was
                // requested.
                supplementAfterSave = true;
                dialog.Hide();
            }
        }
    }

    private sealed partial class ColorRowScope
    {
        /// <summary>
        /// Per-colour-row state shared by that row's handlers: assigned picture ids, picker
        /// controls and layout, the name box, a back reference to the owning dialog scope, and
        /// cached filter and match delegates.
        /// </summary>
        public HashSet<string> assigned;
        public Button pictures;
        public StackPanel selectedPictures;
        public TextBlock selectedCount;
        public Grid grid;
        public int columns;
        public ComboBox filter;
        public StackPanel picker;
        public TextBlock pickerTitle;
        public TextBox box;
        public StackPanel row;
        public GarmentLibraryPage.AttributeDialogScope dialogScope;
        public System.Func<JsonElement, bool> originalFilter;
        public System.Predicate<System.ValueTuple<TextBox, HashSet<string>>> colorFieldMatch;
    }
}
