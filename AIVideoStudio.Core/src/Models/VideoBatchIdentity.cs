namespace AIVideoStudio.Core.Models;

/// <summary>
/// Who appears in each video of a batch, settled before the batch is quoted: a person image per
/// unit, or the reference video's own person. The identity choice it was settled from is taken
/// again before each step, and a change stops the batch.
/// </summary>
public sealed partial class VideoBatchIdentity(IReadOnlyDictionary<int, string> appearanceByUnit, bool keepVideoPerson, Func<string> currentChoice)
{
    private readonly string _settledChoice = currentChoice();

    /// <summary>The person image the item's unit is worn by; null when its own images show one or the video's person is kept.</summary>
    public string? AppearanceFor(SingleVideoBatchItem item) =>
        KeepsVideoPerson(item) ? null : appearanceByUnit.GetValueOrDefault(item.UnitIndex);

    /// <summary>The video's own person stays only where there is a reference video to take them from.</summary>
    public bool KeepsVideoPerson(SingleVideoBatchItem item) => keepVideoPerson && item.VideoPath is not null;

    public void ThrowIfChanged()
    {
        if (currentChoice() != _settledChoice) throw new OperationCanceledException("出镜人物已更改，已停止后续视频。");
    }
}
