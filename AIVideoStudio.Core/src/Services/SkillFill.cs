namespace AIVideoStudio.Core.Services;

/// <summary>How a supplier import fills a product's handling notes from the supplier's files.</summary>
public enum SkillFill
{
    AlwaysFromFile,
    RespectSpecific,
    PreservationFirst,
    HighRisk,
}
