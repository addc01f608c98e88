namespace AIVideoStudio.Core.Services;

/// <summary>Asks the vision model to fill a product's facts; the answer is the model's JSON text.</summary>
public interface IDetailProductionModelCaller
{
    Task<string> AnalyzeAsync(AppSettings settings, DetailProductionAnalysisRequest request, CancellationToken token);
}
