namespace AIVideoStudio.Core.Services;

/// <summary>
/// How deleting a product video project went; RemovedLocally: the cloud can't delete projects yet,
/// so it is gone from this machine's list and deleted on a later listing.
/// </summary>
public enum ProductVideoDeleteResult
{
    Deleted,
    RemovedLocally,
    Failed,
}
