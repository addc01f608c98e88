namespace AIVideoStudio.Core.Services;

/// <summary>Charges that the cloud applies per item, on top of the per-image price.</summary>
public static class CloudPolicy
{
    /// <summary>Points charged for each style board generated.</summary>
    public const int StyleBoardPoints = 1;
}
