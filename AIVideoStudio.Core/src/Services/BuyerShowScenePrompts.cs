namespace AIVideoStudio.Core.Services;

/// <summary>The prompt for a buyer-show scene plate: the empty scene a shoot then places the model in.</summary>
public static class BuyerShowScenePrompts
{
    public static string Build(string scenePrompt, string aspect, string tonePrompt)
    {
        var parts = new List<string>
        {
            "BUYER-SHOW SCENE PLATE — an empty, real, lived-in location photographed casually on a phone: " + scenePrompt.Trim() + ".",
            "No people, no mannequins, no clothing on display in the foreground; leave clear standing room for one person.",
            $"Frame {(string.IsNullOrWhiteSpace(aspect) ? "3:4" : aspect.Trim())} portrait at eye level; ordinary phone lens, natural perspective, no text or watermark.",
        };
        if (!string.IsNullOrWhiteSpace(tonePrompt)) parts.Add(tonePrompt.Trim());
        return string.Join(" ", parts);
    }
}
