namespace AIVideoStudio.Core.Services;

/// <summary>A picker that picks nothing, for view models made without a window to parent a picker.</summary>
public sealed class NullAssetPicker : IAssetPicker
{
    public static NullAssetPicker Instance { get; } = new();

    private NullAssetPicker()
    {
    }

    public Task<string?> PickImageAsync() => Task.FromResult<string?>(null);
    public Task<IReadOnlyList<string>> PickImagesAsync() => Task.FromResult<IReadOnlyList<string>>([]);
    public Task<string?> PickVideoAsync() => Task.FromResult<string?>(null);
    public Task<string?> PickFolderAsync() => Task.FromResult<string?>(null);
}
