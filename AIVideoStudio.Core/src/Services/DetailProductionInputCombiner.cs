using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Joins a product folder's input with the materials supplemented later.</summary>
public static class DetailProductionInputCombiner
{
    /// <summary>
    /// The supplemental files and images follow the original ones, numbered on from them, so the
    /// original ids (which facts refer to) stay as they were.
    /// </summary>
    public static DetailProductionFolderInput Combine(DetailProductionFolderInput original, DetailProductionFolderInput supplemental)
    {
        var fileIds = supplemental.Files.Select((file, index) => (file.FileId, Id: $"f{original.Files.Count + index + 1}"))
            .ToDictionary(pair => pair.FileId, pair => pair.Id, StringComparer.Ordinal);
        var files = original.Files.Concat(supplemental.Files.Select(file =>
            file with { FileId = fileIds[file.FileId], RelativePath = "补充资料/" + file.RelativePath })).ToArray();
        var images = original.Images.Concat(supplemental.Images.Select((image, index) =>
            image with { ImageId = $"img{original.Images.Count + index + 1}", FileId = fileIds[image.FileId] })).ToArray();
        var documents = original.Documents.Concat(supplemental.Documents.Select(document =>
            document with { FileId = fileIds[document.FileId], RelativePath = "补充资料/" + document.RelativePath })).ToArray();
        // Either side alone may lack images, so that problem is judged again on the joined input.
        var problems = original.Problems.Concat(supplemental.Problems)
            .Where(problem => problem != DetailProductionFolderReader.NoImagesProblem).Distinct().ToList();
        if (images.Length == 0) problems.Add(DetailProductionFolderReader.NoImagesProblem);
        var fingerprint = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(original.Fingerprint + "+" + supplemental.Fingerprint)));
        return new DetailProductionFolderInput(original.Folder, files, images, documents, problems, fingerprint);
    }
}
