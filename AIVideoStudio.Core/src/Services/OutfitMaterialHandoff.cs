/*
 * Builds one white board image from an outfit's piece photos and caches it by content. The key
 * joins each piece's SHA-256 and name in order, so the same pieces with the same names reuse the
 * existing file. The board is composed into a temporary file and then moved onto the target.
 */
using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>Hands an outfit's pieces to the composer as one white board, named by its pieces, so the same outfit reuses its board.</summary>
public static class OutfitMaterialHandoff
{
    public static async Task<string> PrepareWhiteBoardAsync(IReadOnlyList<string> piecePaths, string directory,
        IReadOnlyList<string> names, CancellationToken cancellationToken)
    {
        if (piecePaths.Count == 0) throw new InvalidOperationException("这套搭配没有单品图。");
        var key = new StringBuilder();
        // A piece past the end of names adds an empty name.
        foreach (var (path, index) in piecePaths.Select((path, index) => (path, index)))
            key.Append(Convert.ToHexString(SHA256.HashData(await File.ReadAllBytesAsync(path, cancellationToken))))
                .Append('|').Append(index < names.Count ? names[index] : "").Append('\n');
        var target = Path.Combine(directory, "white-board-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key.ToString())))[..16] + ".jpg");
        if (File.Exists(target)) return target;
        var temporary = target + "." + Guid.NewGuid().ToString("N") + ".tmp.jpg";
        await Task.Run(() => StyleBoardComposer.Compose(piecePaths, temporary, names), cancellationToken);
        // Moving into place keeps a half-written board from passing the File.Exists check.
        File.Move(temporary, target, true);
        return target;
    }
}
