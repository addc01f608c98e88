namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// Who appears in a video when the outfit images show no single face: a picked image or model,
/// or the person of the reference video kept as is. Null ImagePath without KeepFromReference is a refusal.
/// </summary>
public sealed record VideoIdentityAnswer(string? ImagePath, string? ModelName, bool KeepFromReference)
{
    /// <summary>The identity-head form: the accepted image, or nothing.</summary>
    public VideoIdentityAnswer(bool accepted, string path) : this(accepted && path.Length > 0 ? path : null, null, false)
    {
    }

    public bool Accepted => ImagePath is not null || KeepFromReference;
}
