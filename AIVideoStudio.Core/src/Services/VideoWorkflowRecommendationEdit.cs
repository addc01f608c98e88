namespace AIVideoStudio.Core.Services;

/// <summary>The user's rewrite of a recommended plan, kept under the recommendation's id.</summary>
public sealed record VideoWorkflowRecommendationEdit(string RecommendationId, string Title, string Summary, string Scene, string Action, string Script)
{
    public bool HasContent => new[] { Title, Summary, Scene, Action, Script }.Any(text => !string.IsNullOrWhiteSpace(text));
}
