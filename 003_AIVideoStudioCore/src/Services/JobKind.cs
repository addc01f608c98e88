namespace AIVideoStudio.Core.Services;

/// <summary>Values of <c>JobRecord.Kind</c>.</summary>
public static class JobKind
{
    public const string ClientStyling = "client-styling";
}
