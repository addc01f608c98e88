namespace AIVideoStudio.App.Platform;

/// <summary>The rules a long-video workspace plans its segments by; the workspace only holds a source of one.</summary>
public sealed class LongVideoRuleTemplate;
