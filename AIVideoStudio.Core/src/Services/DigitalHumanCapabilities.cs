namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the cloud offers for digital humans right now and at what price (in points): the head-shoulder
/// stage, the full-body stage, a body retry, and both stages in one go.
/// </summary>
public sealed record DigitalHumanCapabilities(
    bool Available,
    string Profile,
    int PriceCent,
    int HeadPriceCent,
    int BodyPriceCent,
    int BodyRetryPriceCent,
    int MaxImages,
    bool SupportsWithoutReference);
