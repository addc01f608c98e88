namespace AIVideoStudio.Core.Services;

/// <summary>What is journaled of a group-style job before its result is shown: the confirmation and its group.</summary>
public sealed record GroupStyleBatchSnapshot(GroupStyleConfirmation Confirmation, string GroupId);
