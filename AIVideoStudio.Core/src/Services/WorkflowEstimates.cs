namespace AIVideoStudio.Core.Services;

/// <summary>What the video workflow's paid steps are expected to cost, shown before the user confirms them; in cents.</summary>
public static class WorkflowEstimates
{
    /// <summary>Analysing the reference video into candidate plans.</summary>
    public const int Analysis = 100;
    /// <summary>The copywriting that comes with the candidate plans.</summary>
    public const int CopywritingCandidates = 20;
    /// <summary>Synthesizing the voice-over once to measure its length.</summary>
    public const int AudioMeasurement = 20;

    /// <summary>The cents an estimate will take from the balance; never negative.</summary>
    public static int Cents(int estimate) => Math.Max(0, estimate);

    public static string FormatCost(int cents) => $"¥{cents / 100m:0.00}";
}
