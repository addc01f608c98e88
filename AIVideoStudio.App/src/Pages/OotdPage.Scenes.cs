using System.Text.Json.Nodes;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>The scene-image run's per-look entry and the page state its fragments share.</summary>
public sealed partial class OotdPage
{
    /// <summary>1 while a look's scene image is being made, indexed by look number; grown as looks are appended.</summary>
    private int[] _imageBatchInFlight = new int[11];

    private readonly object _sceneRunLock = new();
    private SceneGenerationRun? _sceneRun;

    /// <summary>The identity photo and at least one outfit image, the two inputs a plan needs.</summary>
    private int SelectedInputCount => (HasIdentityOrOriginal ? 1 : 0) + Assets.Count;

    /// <summary>The recipe cards the recipe list shows.</summary>
    private IList<OotdLookCard> RecipeCards => OotdRecipeList.ItemsSource as IList<OotdLookCard> ?? new List<OotdLookCard>();

    /// <summary>Shows the current recipe, planning one first when there is none.</summary>
    private Task EnsureRecipeAsync()
    {
        if (_currentRecipe is null) OnGenerateRecipes(this, new Microsoft.UI.Xaml.RoutedEventArgs());
        else ShowRecipe();
        return Task.CompletedTask;
    }

    /// <summary>Stops a running scene batch and empties the scene cards.</summary>
    private void ResetScenes()
    {
        _sceneCts?.Cancel();
        Scenes.Clear();
        OotdRecipeList.ItemsSource = null;
        OotdSceneSummary.Text = "";
        ShowIdle();
        RefreshGenerateState();
    }

    /// <summary>
    /// Makes one look's scene image as part of the batch that <paramref name="cancellation"/> belongs to: the
    /// looks of one batch share one <see cref="SceneGenerationRun"/>, so its progress counts the whole batch.
    /// True when the image was made.
    /// </summary>
    private async Task<bool> GenerateOneSceneAsync(CancellationTokenSource cancellation, JsonObject recipe, List<string> skuPaths,
        string identityPath, string sceneDirectory, string outputDirectory, int lookIndex, SemaphoreSlim gate)
    {
        SceneGenerationRun run;
        lock (_sceneRunLock)
        {
            if (_sceneRun?.Cancellation != cancellation)
                _sceneRun = new SceneGenerationRun
                {
                    Page = this, Gate = gate, Cancellation = cancellation, Recipe = recipe,
                    IdentityPath = identityPath, SkuPaths = skuPaths, SceneDirectory = outputDirectory,
                };
            run = _sceneRun;
            run.Count++;
        }
        try
        {
            var before = Volatile.Read(ref run.Completed);
            await run.GenerateLookAsync(lookIndex);
            return Volatile.Read(ref run.Completed) > before;
        }
        finally
        {
            Volatile.Write(ref _imageBatchInFlight[lookIndex], 0);
        }
    }
}
