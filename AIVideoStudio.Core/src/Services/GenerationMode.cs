namespace AIVideoStudio.Core.Services;

/// <summary>How a job generates its video: from its own inputs, or replicating a reference video.</summary>
public enum GenerationMode
{
    Standard,
    VideoReplication,
}
