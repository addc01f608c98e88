using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

/// <summary>A batch shape as the batch page offers it: its title in the list and the detail shown for the choice.</summary>
public sealed record BatchShapeOption(BatchShape Shape, string Title, string Detail);
