/*
 * Drives the accessory picker dialog: it loads saved or public accessories from the cloud client,
 * filters and pages them through AccessoryPickerState, and draws each page as cards in a GridView.
 * Selection lives in the picker's SelectedIds set rather than in the gallery, so it survives page
 * turns, filter changes and source switches. Thumbnails load in the background for each card,
 * throttled by a shared semaphore. Each UI update goes through the image's dispatcher after the
 * session is checked to be current, and cancellation of the session lifetime ends that work
 * silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Converters;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

// Accessory prefetch, workspace lifetime, selection, and resource management.
public sealed partial class ComposerPage
{
    private sealed partial class AccessoryCloudState
    {
        /// <summary>
        /// Shared throttle for thumbnail loading; a loader that enters holds its slot from download
        /// until the image is applied or abandoned.
        /// </summary>
        public SemaphoreSlim gate = null!;
        /// <summary>
        /// Maps public accessory ids to the key and source item needed to fetch their photos; ids
        /// not found here are loaded as saved-item thumbnails.
        /// </summary>
        public Dictionary<string, (string ReferenceKey, StyleLibraryItem Source)> publicLookup = null!;
        public CloudStyleLibraryClient? client;
        public AccessoryPickerState picker = null!;
        public TextBlock? status;
        public List<StyleLibraryItem> all = null!;
        /// <summary>
        /// True while RenderPage rebuilds the gallery, so selection changes made by code are not
        /// written back into SelectedIds.
        /// </summary>
        public bool filtering;
        public GridView? gallery;
        public Button? previous;
        public Button? next;
        public TextBlock? pageLabel;
        public TextBox search = null!;
        public ComboBox category = null!;
        public ComboBox source = null!;
        public bool publicLoaded;
        public List<StyleLibraryItem> publicAll = null!;
        public AccessorySession session = null!;

        internal async Task LoadThumbnailAsync(Image image)
        {
            // Captured before the first ConfigureAwait(false) await, because later code runs off
            // the UI thread and must marshal back through this dispatcher.
            DispatcherQueue dispatcher = image.DispatcherQueue;
            var item = (StyleLibraryItem)image.Tag;
            // Records whether the semaphore was acquired, so the finally block releases it only
            // then; a cancelled wait must not release a slot it never got.
            bool entered = false;
            try
            {
                await gate.WaitAsync(session.lifetime.Token).ConfigureAwait(false);
                entered = true;
                session.lifetime.Token.ThrowIfCancellationRequested();
                string path;
                if (publicLookup.TryGetValue(item.ItemId, out var publicItem))
                {
                    try
                    {
                        // Public photos are first requested with the flag set to true; any failure
                        // other than cancellation retries once with false.
                        path = await client!.PublicAccessoryPhotoAsync(publicItem.ReferenceKey, publicItem.Source, true, session.lifetime.Token).ConfigureAwait(false);
                    }
                    catch (Exception) when (!session.lifetime.Token.IsCancellationRequested)
                    {
                        path = await client!.PublicAccessoryPhotoAsync(publicItem.ReferenceKey, publicItem.Source, false, session.lifetime.Token).ConfigureAwait(false);
                    }
                }
                else
                {
                    path = await client!.ThumbnailAsync(item, session.lifetime.Token).ConfigureAwait(false);
                }
                // Decoding happens here, off the UI thread, so only assigning the source runs on
                // the dispatcher.
                ImagePreview decoded = await ImagePreviewFactory.LoadAsync(path, 320, session.lifetime.Token).ConfigureAwait(false);
                // Completes when the dispatcher callback finishes, so the gate slot stays held
                // until this thumbnail is applied; asynchronous continuations keep this method
                // from resuming inline on the UI thread.
                var rendered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!dispatcher.TryEnqueue(() =>
                {
                    try
                    {
                        // Rechecked on the UI thread because the account, page or shooting
                        // settings may have changed during the download; a stale session throws
                        // and leaves the image untouched.
                        session.EnsureCurrent();
                        if (!decoded.Succeeded)
                        {
                            // A failed decode is reported and shown as a tooltip, and the card
                            // stays selectable.
                            ImagePreviewDiagnostics.ReportFailure(path, decoded);
                            ToolTipService.SetToolTip(image, decoded.Message ?? "预览暂不可用，仍可选择原图。");
                            return;
                        }
                        image.Source = PathToImageConverter.ThumbnailSource(decoded);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception)
                    {
                        ToolTipService.SetToolTip(image, "预览暂不可用，仍可选择原图。");
                    }
                    finally
                    {
                        // Signalled whatever happened above, so the awaiting loader can move on
                        // and release the gate.
                        rendered.TrySetResult();
                    }
                }))
                {
                    // When TryEnqueue returns false the callback never runs, so the task is
                    // completed here to keep the wait below from hanging.
                    rendered.TrySetResult();
                }
                // The wait itself is cancellable, so closing the picker frees the slot even if the
                // UI thread never reaches the callback.
                await rendered.Task.WaitAsync(session.lifetime.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // Download or decode failures still leave the card usable, marked by a tooltip set
                // on the UI thread.
                dispatcher.TryEnqueue(() => ToolTipService.SetToolTip(image, "预览暂不可用，仍可选择原图。"));
            }
            finally
            {
                if (entered)
                {
                    gate.Release();
                }
            }
        }

        internal void UpdateStatus()
        {
            // Confirming needs at least one selection, counted across all pages and filters.
            session.dialog!.IsPrimaryButtonEnabled = picker.SelectedIds.Count > 0;
            // Example: with 3 selected and 5 of 20 matching, it shows both counts and the
            // multi-page hint; with 0 matching, a no-match note replaces the hint; an empty list
            // shows the save-first prompt instead.
            status!.Text = all.Count == 0
                ? "还没有搭配品，请先到风格库的「我的搭配品」保存，再回来选择。"
                : $"已选 {picker.SelectedIds.Count} 件 · 筛选 {picker.FilteredCount} / {all.Count} 件" + (picker.FilteredCount == 0 ? " · 没有匹配的搭配品" : "，可跨页多选。");
        }

        internal void RenderPage()
        {
            // Set before clearing, since clearing items and adding to SelectedItems can raise
            // SelectionChanged, which would otherwise remove or re-add ids.
            filtering = true;
            try
            {
                gallery!.Items.Clear();
                foreach (StyleLibraryItem item in picker.PageItems)
                {
                    // The item is stored in Tag on both the image and the card: LoadThumbnailAsync
                    // reads it from the image, and the selection handler reads it from the card.
                    var image = new Image { Width = 120, Height = 112, Stretch = Stretch.Uniform, Tag = item };
                    var card = new StackPanel { Width = 136, Spacing = 6, Padding = new Thickness(8), Tag = item };
                    card.Children.Add(image);
                    card.Children.Add(new TextBlock { Text = item.Name, TextWrapping = TextWrapping.Wrap });
                    AutomationProperties.SetName(card, item.Name);
                    gallery.Items.Add(card);
                    // Fire-and-forget is acceptable because the loader catches its own exceptions,
                    // and the gate limits how many loads run at once.
                    _ = LoadThumbnailAsync(image);
                    // Cards whose ids are already in SelectedIds are reselected, which is how
                    // choices persist across pages.
                    if (picker.SelectedIds.Contains(item.ItemId))
                    {
                        gallery.SelectedItems.Add(card);
                    }
                }
                if (gallery.Items.Count > 0)
                {
                    gallery.ScrollIntoView(gallery.Items[0]);
                }
                // PageNumber is 1-based; on page 1 of 3, Previous is disabled and Next is enabled.
                previous!.IsEnabled = picker.PageNumber > 1;
                next!.IsEnabled = picker.PageNumber < picker.PageCount;
                pageLabel!.Text = $"第 {picker.PageNumber} / {picker.PageCount} 页";
                UpdateStatus();
            }
            finally
            {
                filtering = false;
            }
        }

        internal void OnGallerySelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (filtering)
            {
                return;
            }
            // Only the delta is applied, so ids selected on other pages, which are not in the
            // gallery, stay untouched.
            foreach (StackPanel card in args.AddedItems.OfType<StackPanel>())
            {
                picker.SelectedIds.Add(((StyleLibraryItem)card.Tag).ItemId);
            }
            foreach (StackPanel card in args.RemovedItems.OfType<StackPanel>())
            {
                picker.SelectedIds.Remove(((StyleLibraryItem)card.Tag).ItemId);
            }
            UpdateStatus();
        }

        internal void ApplyFilter()
        {
            // A category entry without a Tag, such as the leading all-categories item, passes null
            // as the category filter.
            picker.SetFilter(search.Text, (category.SelectedItem as ComboBoxItem)?.Tag as string);
            RenderPage();
        }

        /// <summary>
        /// This is an async void event handler, so exceptions are caught here: failures go to the
        /// status line and cancellation stays silent.
        /// </summary>
        internal async void OnSourceChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((source.SelectedItem as ComboBoxItem)?.Tag as string == "public")
                {
                    await LoadPublicAsync();
                    return;
                }
                await LoadSavedAsync();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                status!.Text = "加载失败：" + ex.Message;
            }
        }

        internal void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter();
        }

        internal void OnCategoryChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilter();
        }

        internal void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            picker.MovePage(-1);
            RenderPage();
        }

        internal void OnNextClick(object sender, RoutedEventArgs e)
        {
            picker.MovePage(1);
            RenderPage();
        }

        /// <summary>
        /// Rebuilds the list from distinct non-blank categories sorted by display label, after an
        /// untagged all-categories entry that ends up selected and enabled.
        /// </summary>
        internal void FillCategories(IReadOnlyList<StyleLibraryItem> items)
        {
            category.Items.Clear();
            category.Items.Add(new ComboBoxItem { Content = "全部类别" });
            foreach (string value in items
                .Select(i => i.Category)
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Distinct()
                .OrderBy(v => AccessoryPickerState.CategoryLabel(v)))
            {
                category.Items.Add(new ComboBoxItem { Content = AccessoryPickerState.CategoryLabel(value), Tag = value });
            }
            category.SelectedIndex = 0;
            category.IsEnabled = true;
        }

        /// <summary>
        /// Creates a fresh picker over a new item list while keeping every id already chosen, even
        /// ids absent from that list.
        /// </summary>
        internal AccessoryPickerState CarrySelection(IReadOnlyList<StyleLibraryItem> items)
        {
            var state = new AccessoryPickerState(items);
            foreach (string id in picker.SelectedIds)
            {
                state.SelectedIds.Add(id);
            }
            return state;
        }

        internal async Task LoadSavedAsync()
        {
            // Saved accessories are fetched once and reused when switching back to this source; an
            // empty result is fetched again next time.
            if (all.Count == 0)
            {
                List<StyleLibraryItem> items = await client!.AccessoriesAsync(session.lifetime.Token);
                // Keeps only saved items and drops repeated ids, keeping the first occurrence.
                all = items.Where(i => i.Saved).DistinctBy(i => i.ItemId).ToList();
            }
            // Checked after the await, so a changed account or page aborts before the dialog is
            // touched.
            session.EnsureCurrent();
            picker = CarrySelection(all);
            FillCategories(all);
            ApplyFilter();
        }
    }
}
