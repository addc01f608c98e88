namespace AIVideoStudio.Core.Services;

/// <summary>
/// One step of a guided tour: the control it points at (<see cref="Target"/>, resolved by the shell),
/// the page it happens on (null: the tour's page) and the observation that shows it is done
/// (null: the user moves on by hand).
/// </summary>
public sealed record GuidedTourStep(string Id, string Title, string Body, string Target, string? Requires = null,
    string? Destination = null);
