namespace AIVideoStudio.Core.Services;

/// <summary>A group-style job the user is asked to confirm: its id, how many pictures it makes and their numbering.</summary>
public sealed record GroupStyleConfirmation(string Id, int GenerateCount, GroupStyleColorNumbering Numbering);
