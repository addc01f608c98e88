namespace AIVideoStudio.Core.Services;

/// <summary>A main cloud account; its balance pays for its own and its subaccounts' generations.</summary>
public sealed record CloudAccountInfo(int Id, string Email, int BalanceCent);
