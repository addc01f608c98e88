/*
 * Holds the fields of the recipe batch settings view nested in StyleLibraryPage: its input,
 * gallery, paging and summary controls, its services, a lifetime token, a semaphore and its state
 * flags. It also declares a small holder whose only member is a settable, nullable updated style.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class CoverJobState { public StyleLibraryStyle? Updated { get; set; } }
    private sealed partial class RecipeBatchSettingsView : IDisposable
    {
        /// <summary>
        /// A compile-time constant, so changing it requires a rebuild rather than a settings
        /// change.
        /// </summary>
        private const int PageSize = 12;
        private readonly ComboBox _group, _policy;
        private readonly TextBox _guidance;
        /// <summary>
        /// Maps a string key to each scope check box, so lookups by a duplicate key cannot hold two
        /// boxes.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _scopes;
        private readonly RadioButtons _background, _framing;
        private readonly CheckBox _flatLay;
        private readonly Grid _top, _scopeGrid, _gallery,
            _selected, _filters;
        private readonly StackPanel _rules, _presentation;
        private readonly ScrollViewer _scroll;
        private readonly Button _chooseCompanions, _previousPage, _nextPage;
        private readonly TextBox _search;
        private readonly ComboBox _category;
        private readonly TextBlock _selectionSummary, _resultSummary,
            _footerSummary, _pageSummary;
        private readonly RecipeSettingsChoices _choices;
        private readonly BatchPersonSelector _person;
        private readonly CloudStyleLibraryClient _client;
        private readonly Action _checkIdentity;
        private readonly CancellationToken _lifetime;
        private readonly SemaphoreSlim _images;
        private readonly List<CompanionCard> _cards = [];
        /// <summary>
        /// Both stay null until assigned, so code that reads them must handle null.
        /// </summary>
        private CancellationTokenSource? _visibleSession, _gallerySession;
        /// <summary>
        /// Starts at zero, as an int field defaults to zero.
        /// </summary>
        private int _page;
        /// <summary>
        /// All four flags start false until set.
        /// </summary>
        private bool _active, _disposed, _visibilityQueued, _viewportReported;

        public Grid Root { get; }
        public TextBlock Error { get; }
    }
}
