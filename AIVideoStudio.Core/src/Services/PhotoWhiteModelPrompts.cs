namespace AIVideoStudio.Core.Services;

/// <summary>The looks a white model can be rendered in, in the order the style box lists them.</summary>
public static class PhotoWhiteModelPrompts
{
    public sealed record Style(string Id, string Name, string Hint);

    public static IReadOnlyList<Style> All { get; } =
    [
        new("matte-white", "哑光白模", "纯白哑光人台，只保留姿态和比例，最适合作为固定动作。"),
        new("grey-clay", "灰色黏土", "中灰黏土质感，明暗更清楚，适合看肢体前后关系。"),
        new("line-figure", "线稿人形", "白底黑线的人形轮廓，只表达动作，不带体积。"),
    ];
}
