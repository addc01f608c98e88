namespace AIVideoStudio.Core.Services;

/// <summary>One product row of the list: its folder, template and whether it was selected.</summary>
public sealed record DetailProductionSessionProduct(string Folder, string TemplateId, bool Selected);
