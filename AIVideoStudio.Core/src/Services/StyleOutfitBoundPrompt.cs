using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>A generation prompt and the images it names as @Image1, @Image2…, in that order.</summary>
public sealed record StyleOutfitBoundPrompt(string Prompt, IReadOnlyList<StyleOutfitMediaBinding> Media)
{
    /// <summary>
    /// The prompt with only the images <paramref name="keep"/> accepts: the lines that name a dropped
    /// image go, and the kept ones are numbered again from 1.
    /// </summary>
    public StyleOutfitBoundPrompt Keep(Func<StyleOutfitMediaBinding, bool> keep)
    {
        var kept = Media.Where(keep).ToArray();
        var numbers = kept.Select((binding, index) => (binding.Index, New: index + 1)).ToDictionary(pair => pair.Index, pair => pair.New);
        var lines = Prompt.Split('\n').Where(line => ImageToken.Matches(line)
            .All(match => numbers.ContainsKey(int.Parse(match.Groups[1].Value))));
        var prompt = ImageToken.Replace(string.Join("\n", lines), match => "@Image" + numbers[int.Parse(match.Groups[1].Value)]);
        return new StyleOutfitBoundPrompt(prompt, kept.Select(binding => binding with { Index = numbers[binding.Index] }).ToArray());
    }

    private static readonly Regex ImageToken = new(@"@Image(\d+)\b");
}
