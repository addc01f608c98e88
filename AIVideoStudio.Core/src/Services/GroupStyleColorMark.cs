namespace AIVideoStudio.Core.Services;

/// <summary>How a colour number shows in a group-style batch's palette.</summary>
public enum GroupStyleColorMark
{
    SelectedBacklog,
    ExistingUnselected,
    SkippedAfterSelected,
    VeryLastNumber,
}
