namespace AIVideoStudio.Core.Models;

/// <summary>What an input file of a job is.</summary>
public enum InputKind
{
    Image,
    Video,
}
