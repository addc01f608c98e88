namespace AIVideoStudio.Core.Services;

/// <summary>The Qianchuan product a task's material came from, so its outputs can be found from the product.</summary>
public sealed record QianchuanMaterialSource(string ProductId, string StyleNo, string Name);
