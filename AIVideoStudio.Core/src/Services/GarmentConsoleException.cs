namespace AIVideoStudio.Core.Services;

/// <summary>A garment library request refused before it was sent, with the status and code the cloud would give.</summary>
public sealed class GarmentConsoleException(string message, int status, string code) : Exception(message)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
}
