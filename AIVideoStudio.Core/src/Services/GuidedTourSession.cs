namespace AIVideoStudio.Core.Services;

/// <summary>A running tour: moves through the definition's steps, recording where it is in the progress.</summary>
public sealed class GuidedTourSession(GuidedTourDefinition definition, GuidedTourProgress progress)
{
    public GuidedTourDefinition Definition { get; } = definition;
    public GuidedTourProgress Progress { get; } = progress;

    /// <summary>The step to do now; null once the tour is completed.</summary>
    public GuidedTourStep? CurrentStep =>
        Progress.Completed ? null : Definition.Steps[Math.Clamp(Progress.StepIndex, 0, Definition.Steps.Count - 1)];

    /// <summary>Moves on when the current step's requirement is observed (or it has none); false otherwise.</summary>
    public bool Advance(IReadOnlySet<string> observations)
    {
        if (CurrentStep is not { } step || step.Requires is { } required && !observations.Contains(required)) return false;
        Progress.StepIndex = Math.Clamp(Progress.StepIndex, 0, Definition.Steps.Count - 1) + 1;
        if (Progress.StepIndex >= Definition.Steps.Count)
        {
            Progress.StepIndex = Definition.Steps.Count - 1;
            Progress.Completed = true;
        }
        return true;
    }

    public void Back()
    {
        if (Progress.Completed) Progress.Completed = false;
        else if (Progress.StepIndex > 0) Progress.StepIndex--;
    }

    public void Restart()
    {
        Progress.StepIndex = 0;
        Progress.Completed = false;
    }

    /// <summary>Passes over the steps whose requirement is already observed.</summary>
    public void SkipSatisfied(IReadOnlySet<string> observations)
    {
        while (CurrentStep is { Requires: { } required } && observations.Contains(required))
            Advance(observations);
    }
}
