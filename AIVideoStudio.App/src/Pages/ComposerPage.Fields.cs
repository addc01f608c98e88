using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using AIVideoStudio.App.ViewModels;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

// Members the page's parts use and none of them declares.
public sealed partial class ComposerPage
{
    /// <summary>The kinds a drop or a pick accepts per slot (the reject messages name the same kinds).</summary>
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".webp"];
    private static readonly string[] VideoExtensions = [".mp4", ".mov", ".avi", ".m4v"];
    private static readonly string[] ProductVideoReferenceExtensions = VideoExtensions;
    private static readonly string[] ProductVideoMaterialExtensions = [".pdf", ".pptx", ".xlsx", ".xlsm", ".jpg", ".jpeg", ".png", ".webp", ".bmp"];

    /// <summary>The view models whose preset paths were already applied (the page may be built again for one).</summary>
    private static readonly ConditionalWeakTable<ComposerViewModel, object> InitializedPreviews = new();

    private static bool SamePath(string? left, string? right) =>
        !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right)
        && string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);

    /// <summary>The drop routing's trace, in the app log beside the window's drop messages.</summary>
    private static void LogDrag(string message) => Logger.Write(message);

    /// <summary>One cover folder per video path (the folder's stamp says whether the file is still the same).</summary>
    private static string ThumbnailKey(string videoPath) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(videoPath).ToLowerInvariant())))[..16].ToLowerInvariant();
}
