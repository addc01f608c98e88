/*
 * Replays a list of window sizes against the first style gallery card and checks its layout at
 * each size. Each step resizes the app window, optionally selects a board, measures two vertical
 * gaps and horizontal image overflow, and saves a PNG screenshot. The measurements for all steps
 * are then written to one JSON file. Cancelling `_lifetime` ends the replay silently, and any
 * other exception is logged.
 */
using AIVideoStudio.App;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page
{
	/// <summary>
	/// `steps` must be a JSON array of objects with integer `width` and `height` and an optional
	/// integer `board_index`.
	/// </summary>
	private async Task ReplayGalleryLayoutAsync(JsonElement steps)
	{
		var results = new List<object>();
		try
		{
			// Cancelling `_lifetime` during this or any later delay skips the JSON file entirely.
			await Task.Delay(800, _lifetime.Token);
			foreach (var step in steps.EnumerateArray())
			{
				var width = step.GetProperty("width").GetInt32();
				var height = step.GetProperty("height").GetInt32();
				// Sizes are in device-independent units, so they are scaled to physical pixels;
				// for example, width 1000 at scale 1.5 becomes 1500. Restoring first takes the
				// window out of the maximized or minimized state so the resize applies.
				var scale = XamlRoot.RasterizationScale;
				(App.Window.AppWindow.Presenter as Microsoft.UI.Windowing.OverlappedPresenter)?.Restore();
				App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(
					(int)(width * scale),
					(int)(height * scale)));
				await Task.Delay(250, _lifetime.Token);
				// `First()` throws if the gallery is empty, and that is logged. The index is
				// clamped, so `board_index` 7 with 3 items selects item 2.
				var card = _styleGallery.Values.First();
				if (step.TryGetProperty("board_index", out var boardIndex))
					SelectStyleGalleryBoard(card, card.Items[Math.Clamp(boardIndex.GetInt32(), 0, card.Items.Count - 1)]);
				GalleryScroll.UpdateLayout();
				await Task.Delay(250, _lifetime.Token);

				// These casts assume a fixed card tree with exactly one StackPanel whose second
				// child is the actions row; any other shape throws and is logged.
				var fileGrid = (Microsoft.UI.Xaml.Controls.Grid)card.Frame.Child;
				var column = fileGrid.Children.OfType<Microsoft.UI.Xaml.Controls.StackPanel>().Single();
				var actions = (FrameworkElement)column.Children[1];
				var viewport = (FrameworkElement)card.Main.Content;
				// This is the viewport's bottom edge in frame coordinates, so `chromeGap` is the
				// space between the viewport and the actions row.
				var viewportTop = viewport.TransformToVisual(card.Frame).TransformPoint(default).Y + viewport.ActualHeight;
				var actionsTop = actions.TransformToVisual(card.Frame).TransformPoint(default).Y;
				var chromeGap = actionsTop - viewportTop;
				// This is the frame height left unused by the column after padding and borders; 0
				// means the column fills the frame.
				var outerGap = card.Frame.ActualHeight - column.ActualHeight
					- card.Frame.Padding.Top - card.Frame.Padding.Bottom
					- card.Frame.BorderThickness.Top - card.Frame.BorderThickness.Bottom;
				var hasNoContentClipping = false;
				if (viewport is Microsoft.UI.Xaml.Controls.Border border && border.Child is Microsoft.UI.Xaml.Controls.StackPanel imageStrip)
				{
					foreach (var panel in imageStrip.Children.OfType<Microsoft.UI.Xaml.Controls.Grid>())
					foreach (var image in panel.Children.OfType<FrameworkElement>())
					{
						var point = image.TransformToVisual(panel).TransformPoint(default);
						// The flag is set when an image sticks out more than 0.5 past either side
						// of its panel, and `|=` keeps it set.
						hasNoContentClipping |= point.X < -.5 || point.X + image.ActualWidth > panel.ActualWidth + .5;
					}
				}
				var gallery = new Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap();
				await gallery.RenderAsync(App.Window.Content as FrameworkElement);
				var pixels = await gallery.GetPixelsAsync();
				// The file name combines the step index and width, for example
				// `gallery-0-1280.png`.
				using (var stream = File.Create(Path.Combine(AppPaths.RootDirectory, $"gallery-{results.Count}-{width}.png")))
				{
					var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
					encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
						(uint)gallery.PixelWidth, (uint)gallery.PixelHeight, 96, 96, pixels.ToArray());
					await encoder.FlushAsync();
				}
				// A step passes only when `chromeGap` is within 1 of 12, `outerGap` is within 1 of
				// 0, and no overflow was flagged.
				results.Add(new
				{
					width,
					height,
					viewportHeight = viewport.ActualHeight,
					gap = chromeGap,
					outerGap,
					clipped = hasNoContentClipping,
					pass = Math.Abs(chromeGap - 12) < 1 && Math.Abs(outerGap) < 1 && !hasNoContentClipping
				});
			}
			await File.WriteAllTextAsync(Path.Combine(AppPaths.RootDirectory, "gallery-layout-replay.json"),
				System.Text.Json.JsonSerializer.Serialize(results),
				_lifetime.Token);
		}
		catch (OperationCanceledException) { }
		catch (Exception ex) { Services.Logger.Write("离线搭配布局验证失败：" + ex); }
	}
}
