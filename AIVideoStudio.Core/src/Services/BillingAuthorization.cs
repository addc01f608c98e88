namespace AIVideoStudio.Core.Services;

/// <summary>
/// A held charge: settled once the provider delivers, voided otherwise. The provider key and relay
/// address are what the cloud hands out for this one use.
/// </summary>
public sealed record BillingAuthorization(long UsageId, int AmountCent, string? ProviderApiKey, string? RelayBaseUrl);
