namespace AIVideoStudio.Core.Services;

public static class ModelBinding
{
    /// <summary>The note shown when a style has no model bound to it.</summary>
    public static string MissingMessage(string styleId) =>
        $"风格 {styleId} 还没有绑定模特，请先在风格里选择一位模特。";
}
