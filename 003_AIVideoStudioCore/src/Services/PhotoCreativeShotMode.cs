namespace AIVideoStudio.Core.Services;

/// <summary>How a reference-batch photo relates to its reference: a new variation, or a replica of its pose and framing.</summary>
public enum PhotoCreativeShotMode
{
    Variation,
    ReplicateReference,
}
