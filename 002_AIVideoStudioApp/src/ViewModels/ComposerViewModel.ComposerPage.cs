namespace AIVideoStudio.App.ViewModels;

public partial class ComposerViewModel
{
    /// <summary>The title a job submitted now gets (the one typed, else one made from the inputs).</summary>
    public string GeneratedSubmissionTitle() => GeneratedTitle();
}
