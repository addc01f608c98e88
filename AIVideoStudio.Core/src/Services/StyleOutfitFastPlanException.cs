namespace AIVideoStudio.Core.Services;

/// <summary>The fast outfit path got an answer that breaks its contract (fast_plan_invalid, fast_observation_invalid…).</summary>
public sealed class StyleOutfitFastPlanException(string code, string message, Exception? innerException = null)
    : StyleOutfitPreparationException(code, message, innerException);
