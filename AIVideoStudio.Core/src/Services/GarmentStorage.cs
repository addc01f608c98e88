using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Where garment files named by a URI are kept on this machine.</summary>
public sealed class GarmentStorage
{
    /// <summary>A file URI's or local path's file; for any other URI, its file in the garment downloads folder.</summary>
    public string FileForUri(string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var absolute) && absolute.IsFile) return absolute.LocalPath;
        if (Path.IsPathFullyQualified(uri)) return uri;
        var extension = Path.GetExtension(uri.Split('?')[0]);
        return Path.Combine(AppPaths.GarmentDownloads,
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uri)))[..32] + (extension.Length is > 1 and <= 5 ? extension : ""));
    }
}
