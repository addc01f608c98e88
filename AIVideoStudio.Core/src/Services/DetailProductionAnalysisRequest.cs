namespace AIVideoStudio.Core.Services;

/// <summary>
/// One analysis as sent to the model: the instructions, what the template needs, the folder's
/// name, the images (as data URIs of their analysis copies) and the documents' text.
/// </summary>
public sealed record DetailProductionAnalysisRequest(
    long UsageId,
    string TemplateId,
    string Instructions,
    string FolderName,
    IReadOnlyList<string> RequiredImageSlots,
    bool RequiresSellingPoints,
    IReadOnlyList<DetailProductionAnalysisRequest.Image> Images,
    IReadOnlyList<DetailProductionAnalysisRequest.Document> Documents)
{
    public sealed record Image(string ImageId, string FileName, string DataUri);

    public sealed record Document(string FileId, string Name, string Text);
}
