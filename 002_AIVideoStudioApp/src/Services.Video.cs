using System.Text.Json;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>A garment's material package handed to the video page, with the model images it references.</summary>
    public sealed record ScriptHandoffResult(JsonElement Package, IReadOnlyList<string> ModelReferences);
}
