namespace AIVideoStudio.Core.Services;

/// <summary>
/// The silhouette of one kind of garment across a style's photos: its volume from 1 to 5 (null when
/// not judged), length, structure, how its layers pile up, how sure the analysis is and why, and
/// the photos showing it.
/// </summary>
public sealed record StyleOverviewSilhouette(string Role, int? VolumeLevel, string Length, string Structure, string Stacking, string Confidence,
    string Evidence, IReadOnlyList<string> PhotoIds)
{
    public int ObservedIn => PhotoIds.Count;

    public string FullText => $"{Role}：{Length}，{Structure}（{Evidence}）";
}
