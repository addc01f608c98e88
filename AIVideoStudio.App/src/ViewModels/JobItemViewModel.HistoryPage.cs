namespace AIVideoStudio.App.ViewModels;

public sealed partial class JobItemViewModel
{
    /// <summary>A look board made on this machine (搭配图).</summary>
    public bool IsClientBoardTask => Record.ClientBoard is not null;

    public bool HasClientBoardCloudJob => !string.IsNullOrWhiteSpace(Record.ClientBoard?.CloudJobId);

    /// <summary>Photos the cloud has made whose finish pass (后期) has not come back yet: looked up, not sent again.</summary>
    public bool HasPendingPhotoFinish => Record.PhotoFinish is { Enabled: true } && HasKnownImageTaskIds && MissingShotCount > 0;
}
