using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The user's settings, kept as settings.json under the data folder (see <see cref="SettingsStore"/>).</summary>
public sealed partial class AppSettings
{
    // Cloud backend and the signed-in account.
    public string? CloudBaseUrl { get; set; }
    public string? CloudBillingBaseUrl { get; set; }
    public AppAccessMode AccessMode { get; set; }
    public string? CloudAccountToken { get; set; }
    public string? CloudAccountEmail { get; set; }
    public int? CloudMainAccountId { get; set; }
    public string? CloudSubaccountToken { get; set; }
    public string? CloudSubaccountEmail { get; set; }
    public int? CloudSubaccountId { get; set; }
    public string? CloudUserAccessToken { get; set; }
    /// <summary>Unix seconds at which <see cref="CloudUserAccessToken"/> expires.</summary>
    public long? CloudUserExpiresAt { get; set; }
    public bool RequireCloudBilling { get; set; }
    public string? Sd2RelayBase { get; set; }
    public string? Sd2ApiKey { get; set; }
    public string? QianchuanUserId { get; set; }

    // Generation defaults.
    public string? ActiveProviderId { get; set; }
    public string? AnalysisOptionId { get; set; }
    public string? AnalysisVideoContentType { get; set; }
    public string? WorkflowMode { get; set; }
    public string DefaultVideoResolution { get; set; } = "720p";
    public string? SelectedLongformVoiceId { get; set; }
    public List<VideoAccessory> RemovedVideoAccessories { get; set; } = [];
    public List<string> RemovedVideoAccessoriesCustom { get; set; } = [];
    public int MaxConcurrentJobs { get; set; } = 2;
    public int DetailProductionConcurrency { get; set; } = 2;
    /// <summary>How many outfit boards are generated at once.</summary>
    public int BoardConcurrency { get; set; } = 2;
    public int DefaultImageGenerationCount { get; set; } = 4;
    public string DefaultImageResolution { get; set; } = "2K";
    /// <summary>The composer starts in image mode rather than video mode.</summary>
    public bool DefaultImageMode { get; set; }
    /// <summary>Photos default to the refined style (精修) rather than the standard one.</summary>
    public bool RefinedPhotoStyle { get; set; }
    public string? OutputDirectory { get; set; }
    /// <summary>The gender styled for in the garment library, per customer (see <see cref="GarmentStylingPreferences"/>).</summary>
    public Dictionary<string, string> StylingGenders { get; set; } = [];
    public PhotoFinishSettings? PhotoFinish { get; set; }

    // Updates and help.
    public bool AutoCheckUpdates { get; set; } = true;
    public bool AutoUpdate { get; set; }
    public string? SeenReleaseIntroVersion { get; set; }
    public string? GuideUrl { get; set; }

    /// <summary>A deep copy, edited by callers and handed back through <c>Services.SaveSettings</c>.</summary>
    public AppSettings Clone() => JsonSerializer.Deserialize<AppSettings>(JsonSerializer.SerializeToUtf8Bytes(this))!;
}
