/*
 * Both methods capture diagnostic evidence from a dialog: they render a UI surface to dialog.png
 * and write a JSON summary into their own folder under the app root directory. If a step fails,
 * the exception text goes to error.txt instead. The workflow capture selects each workflow mode in
 * turn and snapshots it, optionally renders a fixture file, then takes a final snapshot. The
 * own-voice capture waits for images to load first, then records button captions and the surface
 * size.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page {
    static async System.Threading.Tasks.Task CaptureOriginalWorkflowEvidence(Microsoft.UI.Xaml.Controls.ComboBox mode,Microsoft.UI.Xaml.FrameworkElement surface,Func<object?> snapshot,Action<System.Text.Json.JsonElement> render,bool closeAfter,Microsoft.UI.Xaml.Controls.ContentDialog dialog) {
        // Returning here skips the finally block, so with the probe disabled the dialog stays open
        // even when closeAfter is true.
        if(!OriginalWorkflowProbeEnabled)return;
        string directory=Path.Combine(Core.Services.AppPaths.RootDirectory,"original-workflow-probe");
        // Creating the directory sits outside the try, so a failure here reaches the caller and
        // writes no error.txt.
        Directory.CreateDirectory(directory);
        try {
            List<object?> states=new();
            for(int index=0;index<WorkflowModes.Length;index++){
                // The forced layout pass and 100 ms delay let the surface update before each
                // snapshot, so states holds one entry per mode, in mode order.
                mode.SelectedIndex=index;
                surface.UpdateLayout();
                await System.Threading.Tasks.Task.Delay(100);
                states.Add(snapshot());
            }
            string fixturePath=Path.Combine(Core.Services.AppPaths.RootDirectory,"workflow-ui-fixture.json");
            if(File.Exists(fixturePath)){
                string json=await File.ReadAllTextAsync(fixturePath);
                using(JsonDocument fixture=JsonDocument.Parse(json)){
                    // Clone is needed because the JsonDocument is disposed when this using block
                    // ends, and the cloned element stays valid after that.
                    render(fixture.RootElement.Clone());
                    surface.UpdateLayout();
                    await System.Threading.Tasks.Task.Delay(100);
                }
            }
            object? final=snapshot();
            var bitmap=new RenderTargetBitmap();
            // The render uses the surface's current layout, so the final fixture or the last
            // selected mode is what appears in the PNG.
            await bitmap.RenderAsync(surface);
            Windows.Storage.Streams.IBuffer pixels=await bitmap.GetPixelsAsync();
            using(FileStream stream=File.Create(Path.Combine(directory,"dialog.png"))){
                var encoder=await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId,stream.AsRandomAccessStream());
                // Bgra8 with premultiplied alpha is the pixel format GetPixelsAsync returns; the
                // image is tagged at 96 DPI.
                encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,(uint)bitmap.PixelWidth,(uint)bitmap.PixelHeight,96,96,pixels.ToArray());
                await encoder.FlushAsync();
                // evidence.json is written only after the PNG is flushed, so an encoding failure
                // leaves error.txt and no evidence.json.
                await File.WriteAllTextAsync(Path.Combine(directory,"evidence.json"),JsonSerializer.Serialize(new{opened=true,states,final}));
            }
        }
        catch(Exception error){
            await File.WriteAllTextAsync(Path.Combine(directory,"error.txt"),error.ToString());
        }
        finally{
            if(closeAfter)dialog.Hide();
        }
    }

    static async System.Threading.Tasks.Task CaptureOwnVoiceEvidence(Microsoft.UI.Xaml.FrameworkElement surface,Microsoft.UI.Xaml.Controls.ContentDialog dialog) {
        string directory=Path.Combine(Core.Services.AppPaths.RootDirectory,"own-voice-probe");
        Directory.CreateDirectory(directory);
        try {
            surface.UpdateLayout();
            await System.Threading.Tasks.Task.Delay(300);
            // The loop polls up to 30 times at 100 ms while any large or async-loaded image still
            // has no Source. Once that cap is reached, the capture goes ahead anyway.
            for(int attempt=0;attempt<30&&WorkflowElements(surface).OfType<Microsoft.UI.Xaml.Controls.Image>().Any(x=>(x.Name=="WorkflowLargeImage"||Platform.AsyncImage.GetPath(x)!=null)&&x.Source==null);attempt++){
                await System.Threading.Tasks.Task.Delay(100);
            }
            var bitmap=new RenderTargetBitmap();
            await bitmap.RenderAsync(surface);
            Windows.Storage.Streams.IBuffer pixels=await bitmap.GetPixelsAsync();
            using(FileStream stream=File.Create(Path.Combine(directory,"dialog.png"))){
                var encoder=await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId,stream.AsRandomAccessStream());
                encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,(uint)bitmap.PixelWidth,(uint)bitmap.PixelHeight,96,96,pixels.ToArray());
                await encoder.FlushAsync();
                // Only buttons whose Content is a string are listed, so buttons with other content
                // are left out of controls.
                await File.WriteAllTextAsync(Path.Combine(directory,"evidence.json"),JsonSerializer.Serialize(new{initiallyOpen=true,dismissed=true,controls=WorkflowElements(surface).OfType<Microsoft.UI.Xaml.Controls.Button>().Select(x=>x.Content as string).Where(x=>x!=null).ToArray(),width=surface.ActualWidth,height=surface.ActualHeight}));
            }
        }
        catch(Exception error){
            await File.WriteAllTextAsync(Path.Combine(directory,"error.txt"),error.ToString());
        }
        finally{
            // Unlike the workflow capture, this method always hides the dialog, whether the
            // capture succeeded or failed.
            dialog.Hide();
        }
    }
}
