using System.Globalization;

namespace AIVideoStudio.Core.Models;

/// <summary>
/// How a set of shots splits across horizontal camera angles, in percent: 正面 (front), 三分之四 (¾),
/// 侧面 (profile) and 回眸 (look-back). Stored in settings as "front/three/profile/back".
/// </summary>
public sealed record PhotoAngleMix(double Front, double ThreeQuarter, double Profile, double LookBack)
{
    public enum Angle { Front, ThreeQuarter, Profile, LookBack }

    /// <summary>The automatic rotation: mostly front and ¾, some profile, an occasional look-back.</summary>
    public static PhotoAngleMix Auto { get; } = new(40, 30, 20, 10);

    /// <summary>Scales the four shares to whole percents summing to 100; all zero (or less) means <see cref="Auto"/>.</summary>
    public static PhotoAngleMix Normalize(int front, int threeQuarter, int profile, int lookBack)
    {
        int[] shares = [Math.Max(0, front), Math.Max(0, threeQuarter), Math.Max(0, profile), Math.Max(0, lookBack)];
        if (shares.Sum() == 0) return Auto;
        var percent = Split(shares, 100);
        return new(percent[0], percent[1], percent[2], percent[3]);
    }

    public static bool TryParse(string? text, out PhotoAngleMix mix)
    {
        mix = Auto;
        var parts = text?.Split('/');
        if (parts is not { Length: 4 }) return false;
        var values = new int[4];
        for (var i = 0; i < 4; i++)
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i])) return false;
        mix = Normalize(values[0], values[1], values[2], values[3]);
        return true;
    }

    public string Serialize() => string.Join('/', new[] { Front, ThreeQuarter, Profile, LookBack }
        .Select(value => ((int)Math.Round(value)).ToString(CultureInfo.InvariantCulture)));

    /// <summary>Splits <paramref name="total"/> in proportion to <paramref name="weights"/>; leftovers go to the largest remainders, earlier first.</summary>
    private static int[] Split(int[] weights, int total)
    {
        var sum = weights.Sum();
        var result = weights.Select(weight => weight * total / sum).ToArray();
        foreach (var index in Enumerable.Range(0, weights.Length)
                     .OrderByDescending(index => weights[index] * total % sum).ThenBy(index => index)
                     .Take(total - result.Sum()))
            result[index]++;
        return result;
    }
}
