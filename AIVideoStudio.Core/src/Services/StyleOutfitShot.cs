using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>One photograph of an outfit session: its framing, pose, camera and expression.</summary>
public sealed record StyleOutfitShot(string Id, PhotoFraming Framing, string Pose, string Camera, string Expression);
