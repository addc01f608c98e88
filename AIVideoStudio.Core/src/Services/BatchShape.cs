namespace AIVideoStudio.Core.Services;

/// <summary>How a batch pairs its inputs: one to many, many to many, or many to one.</summary>
public enum BatchShape
{
    OneToN,
    NtoN,
    Nto1
}
