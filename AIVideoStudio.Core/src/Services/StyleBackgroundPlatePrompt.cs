namespace AIVideoStudio.Core.Services;

/// <summary>The instruction that turns a style photo into an empty background plate.</summary>
public static class StyleBackgroundPlatePrompt
{
    public static string Build() =>
        "Remove every person and everything they wear or hold from this photo and rebuild the empty scene behind them. " +
        "Keep the location, camera position, perspective, lens, lighting, colour grade and grain exactly as they are. " +
        "Add no new objects, people, text or logos. Output one clean, photorealistic background plate.";
}
