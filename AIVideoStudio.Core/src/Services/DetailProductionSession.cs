namespace AIVideoStudio.Core.Services;

/// <summary>The detail page's product list as the account left it.</summary>
public sealed record DetailProductionSession(string AccountScope, IReadOnlyList<DetailProductionSessionProduct> Products);
