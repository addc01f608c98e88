namespace AIVideoStudio.Core.Services;

/// <summary>
/// The numbers a group-style batch gives the colours it makes: counting from <see cref="StartAt"/>,
/// at most <see cref="CapacityLimit"/> of them, the free numbers below it filled first; colours beyond
/// the limit are skipped (<see cref="OverflowCount"/>).
/// </summary>
public sealed record GroupStyleColorNumbering(int StartAt, int[] MissingNumbers, int OverflowCount)
{
    public const int CapacityLimit = 20;
    public const string Policy = "按颜色顺序编号，优先补齐空号";
}
