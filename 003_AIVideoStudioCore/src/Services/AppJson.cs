using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The JSON options of the app's own records: property names as declared.</summary>
public static class AppJson
{
    public static readonly JsonSerializerOptions Options = new();
}
