namespace AIVideoStudio.Core.Models;

// Batches hold their identity in a using scope (ComposerPage.TalkingSettingsLoad/.VideoBatchSubmit.cs). It reads the current
// choice through a delegate and owns no files or handles, so ending the scope releases nothing.
public sealed partial class VideoBatchIdentity : IDisposable
{
    public void Dispose() { }
}
