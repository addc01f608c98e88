using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    private sealed record StagePreview(ImageSource Image, int SourceWidth, int SourceHeight);

    /// <summary>
    /// Keeps the node so its entry can be found in the linked list without a scan.
    /// </summary>
    private sealed record StagePreviewCacheEntry(StagePreview Preview, LinkedListNode<string> Node);

    internal static bool IsEmptyOrExistingPath(string path)
    {
        // Returns true when no path is set, so an optional empty input passes. Whitespace-only
        // counts as empty. Otherwise the file must exist at call time.
        return string.IsNullOrWhiteSpace(path) || File.Exists(path);
    }

#if false // second copy: LoadTargetFactsAsync (StudioPage.V2ShootJobs.cs) reads these attributes through its local Attr
    private static string GetStringAttribute(string name, ref StudioPage.AttributeEntry a)
    {
        // Missing properties and non-string values such as numbers or null both yield an empty
        // string rather than throwing.
        if (!a.attributes.TryGetProperty(name, out var value)
            || value.ValueKind != System.Text.Json.JsonValueKind.String)
        {
            return "";
        }
        return value.GetString()?.Trim() ?? "";
    }
#endif
}
