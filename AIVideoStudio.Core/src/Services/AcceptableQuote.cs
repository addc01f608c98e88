namespace AIVideoStudio.Core.Services;

/// <summary>A quote the user may accept, with the script text it was made for.</summary>
public sealed class AcceptableQuote
{
    public string? ScriptText { get; set; }
}
