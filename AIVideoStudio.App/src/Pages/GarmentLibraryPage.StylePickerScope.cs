using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page, IComponentConnector
{
#if false // second copy: GarmentLibraryPage.SharedRecords.cs builds LibraryStyleChoice
    private sealed class LibraryStyleChoice
    {
        public string Key { get; init; } = "";
        public string Name { get; init; } = "";
        public StyleLibraryStyle? Private { get; init; }
        public PublicStyle? Public { get; init; }
    }
#endif

    private sealed class StylePickerScope
    {
        public bool isAdmin;
        public HashSet<string> publicSourceIds;
        public HashSet<string> publicReferenceShas;
        public TextBlock count;
        public HashSet<string> chosen;
        public ContentDialog dialog;
        public List<(Border, int)> styleRows;
        public int previewIndex;
        public SemaphoreSlim coverGate;
        public CloudStyleLibraryClient client;
        public LibraryStyleChoice[] choices;
        public int previewVersion;
        public TextBlock description;
        public GridView previewImages;
        public bool closed;
        public StylePickerHost outer;

        internal bool IsSelectable(StyleLibraryStyle style)
        {
            if (isAdmin)
            {
                if (!publicSourceIds.Contains(style.StyleId))
                {
                    if (style.Photos.Count == 1)
                    {
                        return !style.Photos.Any(IsPublicReference);
                    }
                    return true;
                }
                return false;
            }
            return true;
        }

        internal bool IsPublicReference(StyleLibraryPhoto photo)
        {
            return publicReferenceShas.Contains(photo.Sha256);
        }

        internal void UpdateCount()
        {
            count.Text = $"已选 {chosen.Count} 个风格";
            dialog.IsSecondaryButtonEnabled = chosen.Count > 0;
        }

        internal void HighlightPreviewRow()
        {
            foreach (var (border, rowIndex) in styleRows)
            {
                bool selected = rowIndex == previewIndex;
                border.Background = (Brush)Application.Current.Resources[selected ? "SurfaceAccentSelectedBrush" : "SurfaceGlassBrush"];
                border.BorderBrush = (Brush)Application.Current.Resources[selected ? "StrokeAccentBrush" : "StrokeGlassBrush"];
            }
        }

        internal async Task LoadCoverAsync(Image image, LibraryStyleChoice choice)
        {
            await coverGate.WaitAsync(outer.page._lifetime.Token);
            try
            {
                string? path = null;
                if (choice.Private is { } privateStyle)
                {
                    if (privateStyle.Cover is not null)
                    {
                        try
                        {
                            path = await client.CoverThumbnailAsync(privateStyle.StyleId, privateStyle.Cover, outer.page._lifetime.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }
                    if (string.IsNullOrWhiteSpace(path) && privateStyle.Background is not null)
                    {
                        try
                        {
                            path = await client.BackgroundThumbnailAsync(privateStyle.StyleId, privateStyle.Background, outer.page._lifetime.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }
                    if (string.IsNullOrWhiteSpace(path) && privateStyle.Photos.Count > 0)
                    {
                        try
                        {
                            path = await client.ThumbnailAsync(privateStyle.StyleId, privateStyle.Photos[0], outer.page._lifetime.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }
                }
                else if (choice.Public is { } publicStyle)
                {
                    try
                    {
                        path = await client.PublicCoverAsync(publicStyle, true, outer.page._lifetime.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                    if (string.IsNullOrWhiteSpace(path) && publicStyle.Background is not null)
                    {
                        try
                        {
                            path = await client.PublicBackgroundAsync(publicStyle, true, outer.page._lifetime.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(path))
                {
                    image.Source = await LocalBitmap.LoadAsync(path, 180, outer.page._lifetime.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Services.Logger.Write("多选自定义风格封面读取失败：" + ex.Message);
            }
            finally
            {
                coverGate.Release();
            }
        }

        internal async Task PreviewAsync(int index)
        {
            if (index < 0 || index >= choices.Length)
            {
                return;
            }
            previewIndex = index;
            HighlightPreviewRow();
            int version = ++previewVersion;
            LibraryStyleChoice choice = choices[index];
            description.Text = "";
            previewImages.Items.Clear();

            if (choice.Private is { } privateStyle)
            {
                description.Text = privateStyle.Analysis.TryGetProperty("summary", out JsonElement summary) ? summary.GetString() : privateStyle.Summary;
                foreach (StyleLibraryPhoto photo in privateStyle.Photos)
                {
                    if (closed || version != previewVersion || !outer.IsAlive())
                    {
                        return;
                    }
                    var image = new Image
                    {
                        Width = 80,
                        Height = 106,
                        Stretch = Stretch.Uniform,
                        Margin = new Thickness(3)
                    };
                    string roles = string.Join(" / ", photo.EffectiveReferenceRoles.Select(role => role switch
                    {
                        "outfit" => "穿搭",
                        "item" => "单品",
                        "mood" => "氛围",
                        "layout" => "版式",
                        _ => role
                    }));
                    var item = new StackPanel { Spacing = 3, Width = 100 };
                    item.Children.Add(image);
                    item.Children.Add(new TextBlock
                    {
                        Text = roles,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 11,
                        TextAlignment = TextAlignment.Center
                    });
                    previewImages.Items.Add(item);
                    try
                    {
                        string path = await client.PhotoAsync(privateStyle.StyleId, photo, true, outer.page._lifetime.Token);
                        outer.page.CheckIdentity();
                        var bitmap = await LocalBitmap.LoadAsync(path, 160, outer.page._lifetime.Token);
                        if (closed || version != previewVersion || !outer.IsAlive())
                        {
                            return;
                        }
                        image.Source = bitmap;
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch
                    {
                    }
                }
                return;
            }

            if (choice.Public is not { } publicStyle)
            {
                return;
            }
            description.Text = string.IsNullOrWhiteSpace(publicStyle.Summary) ? "公共风格 · 只读参考" : publicStyle.Summary.Trim();
            try
            {
                if (publicStyle.Background is not null)
                {
                    await AddPreviewImageAsync(await client.PublicBackgroundAsync(publicStyle, false, outer.page._lifetime.Token), "");
                }
                await AddPreviewImageAsync(await client.PublicCoverAsync(publicStyle, false, outer.page._lifetime.Token), "");
                if (isAdmin && publicStyle.Reference is not null)
                {
                    await AddPreviewImageAsync(await client.PublicReferenceAsync(publicStyle, false, outer.page._lifetime.Token), "");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Services.Logger.Write("读取公共风格预览失败：" + ex.Message);
            }

            async Task AddPreviewImageAsync(string path, string label)
            {
                if (string.IsNullOrWhiteSpace(path) || closed || version != previewVersion || !outer.IsAlive())
                {
                    return;
                }
                var image = new Image
                {
                    Width = 90,
                    Height = 160,
                    Stretch = Stretch.Uniform
                };
                var item = new StackPanel { Spacing = 3, Width = 100 };
                item.Children.Add(image);
                item.Children.Add(new TextBlock
                {
                    Text = label,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 11,
                    TextAlignment = TextAlignment.Center
                });
                previewImages.Items.Add(item);
                try
                {
                    var bitmap = await LocalBitmap.LoadAsync(path, 600, outer.page._lifetime.Token);
                    if (closed || version != previewVersion || !outer.IsAlive())
                    {
                        return;
                    }
                    image.Source = bitmap;
                    image.DoubleTapped += (sender, e) =>
                    {
                        Controls.ImageViewer.ShowAsync(outer.page.XamlRoot, path, choice.Name);
                    };
                }
                catch (OperationCanceledException)
                {
                }
                catch
                {
                }
            }
        }

        internal bool IsChosen(LibraryStyleChoice c)
        {
            return chosen.Contains(c.Key);
        }
    }

    private sealed class StyleRowScope
    {
        public LibraryStyleChoice choice;
        public int localIndex;
        public StylePickerScope picker;

        internal async void OnChecked(object sender, RoutedEventArgs e)
        {
            picker.chosen.Add(choice.Key);
            picker.UpdateCount();
            await picker.PreviewAsync(localIndex);
        }

        internal void OnUnchecked(object sender, RoutedEventArgs e)
        {
            picker.chosen.Remove(choice.Key);
            picker.UpdateCount();
        }
    }

#if false // second copy: the page compares record ids inline
    private sealed class RecordMatch
    {
        public JsonElement record;

        internal bool Matches(JsonElement r)
        {
            return Id(r) == Id(record);
        }
    }
#endif

#if false // second copy: ShowSupplierImportProgressAsync (.QianchuanDialog.cs) shows the import's progress and stop
    private sealed class ImportProgressScope
    {
        public TextBlock status;
        public SupplierImportActivity activity;
        public ContentDialog progress;

        internal void OnActivityChanged(object sender, object e)
        {
            status.Text = activity.Status;
            progress.IsSecondaryButtonEnabled = activity.Running;
        }

        internal void OnStopClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            args.Cancel = true;
            activity.Stop();
            status.Text = "正在停止，已保存的进度会保留。";
        }
    }
#endif

#if false // second copy: ShowSupplierImportAsync (GarmentLibraryPage.SupplierImport.cs) scans a picked folder with its progress; ShowImportDialogAsync (.ImportDialog.cs) opens with the plan
    private sealed partial class ScanScope
    {
        public bool collapsed;
        public StackPanel details;
        public Button collapse;
        public SupplierImportActivity activity;
        public TextBlock status;
        public TextBlock detail;
        public TaskCompletionSource opened;
        public GarmentLibraryPage page;
        public bool singleProduct;
        public string directory;
        public CancellationToken ct;
        public SupplierImportPlan result;

        internal void OnCollapseClicked(object sender, RoutedEventArgs e)
        {
            collapsed = !collapsed;
            details.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
            collapse.Content = collapsed ? "展开进度" : "收起进度";
        }

        internal void OnStopClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            args.Cancel = true;
            activity.Stop();
            status.Text = "正在停止扫描，已发现的资料会保留。";
            detail.Text = "停止后可以从左下角进度入口重新查看。";
        }

        internal void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs e)
        {
            opened.TrySetResult();
        }

        internal SupplierImportPlan Scan()
        {
            if (!singleProduct)
            {
                return SupplierImportPlan.ScanLight(directory, ReportProgress, ct);
            }
            return SupplierImportPlan.ScanSingleLight(directory, ReportProgress, ct);
        }

        internal void ReportProgress(SupplierImportScanProgress p)
        {
            activity.Status = $"正在扫描：{p.Files} 个文件";
            page.DispatcherQueue.TryEnqueue(() =>
            {
                status.Text = $"已发现 {p.Files} 个文件 · {p.Styles} 款";
                detail.Text = string.IsNullOrWhiteSpace(p.CurrentPath) ? "" : "当前：" + p.CurrentPath;
            });
        }
    }
#endif
}
