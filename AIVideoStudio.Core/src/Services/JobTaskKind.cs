namespace AIVideoStudio.Core.Services;

/// <summary>What a job makes. The pages that create a job and those that read it back sometimes
/// use different names for one kind; those names stand for the same value.</summary>
public enum JobTaskKind
{
    Video,
    VideoGeneration = Video,
    Image,
    ImageGeneration = Image,
    ClientShoot,
    ClientShootGenerate = ClientShoot,
    Live,
    LiveVideo = Live,
    Ootd,
    OotdGeneration = Ootd,
    ImageToVideo,
    Prompt,
    StyleImage,
    Voice
}
