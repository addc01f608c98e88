namespace AIVideoStudio.Core.Services;

/// <summary>One step of a blank import run: the style (its place among the styles run) and its steps done.</summary>
public sealed record BlankImportProgress(string StyleNo, int StyleIndex, int StyleCount, int Current, int Total, string CurrentFile, string Message)
{
    public static readonly BlankImportProgress None = new("", 0, 0, 0, 0, "", "");
}
