using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

/// <summary>A cloud job as one row of the subaccount management task list.</summary>
public sealed record JobRow(CloudManagedJob Data);
