using System.Net;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>An HTML page that shows a product's main images and detail slices in a browser.</summary>
public static class DetailProductionPreview
{
    public static async Task<string> CreateHtmlAsync(string taskName, IReadOnlyList<LocalDetailOutputFile> details, IReadOnlyList<MainImageFile> mainImages,
        string workDirectory, CancellationToken token)
    {
        static string Image(string path) => $"<img src=\"{new Uri(Path.GetFullPath(path)).AbsoluteUri}\">";
        var html = new StringBuilder()
            .Append("<!doctype html><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(taskName)).Append("</title>")
            .Append("<style>body{margin:0;background:#222;color:#eee;font-family:sans-serif}h2{margin:16px}.main img{width:240px;margin:8px}")
            .Append(".detail{width:750px;margin:0 auto}.detail img{display:block;width:100%}</style>");
        if (mainImages.Count > 0)
            html.Append("<h2>主图</h2><div class=\"main\">").AppendJoin("", mainImages.Select(file => Image(file.Path))).Append("</div>");
        if (details.Count > 0)
            html.Append("<h2>详情</h2><div class=\"detail\">").AppendJoin("", details.Select(file => Image(file.Path))).Append("</div>");
        var path = Path.Combine(workDirectory, "preview", "index.html");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, html.ToString(), token);
        return path;
    }
}
