/*
 * Declares the per-page and shared state of the WinUI page GarmentLibraryPage. With no
 * initializers, each instance field starts at its type's default (false, zero, null, or a default
 * JsonElement), while the static fields are shared by every instance of the page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page {
    /// <summary>
    /// A compile-time constant, so its value of 24 is fixed wherever it is read and cannot be
    /// changed at run time.
    /// </summary>
    const int ModelPhotoPageSize = 24;
    /// <summary>
    /// A default JsonElement has ValueKind Undefined, unlike the nullable field below, which stays
    /// null until it is given a value.
    /// </summary>
    System.Text.Json.JsonElement _basicAttributes;
    System.Text.Json.JsonElement? _basicAttributeReport;
    bool _attributeDialogOpen;
    bool _basicAttributesLoaded;
    System.Text.Json.JsonElement _catalogCompanion;
    bool _catalogChanging;
    bool _catalogCollapsed;
    string _catalogPrimaryThumbnailSource;
    int _modelPhotoPage;
    int _modelPhotoRevision;
    System.Threading.CancellationTokenSource _modelPhotoPreviewLife;
    bool _modelPhotoPreviewWarning;
    bool _modelCoverOnly;
    bool _productShortcutNavigating;
    /// <summary>
    /// Static, so a single flag is shared by all GarmentLibraryPage instances rather than held by
    /// each page.
    /// </summary>
    static bool _qianchuanDialogOpen;
    System.Collections.Generic.HashSet<string> _modelPhotoProducts;
    bool _modelPhotoFilterLoading;
    System.Threading.CancellationTokenSource _modelPhotoFilterRequest;
    System.Threading.CancellationTokenSource _groupDownloadRequest;
    bool _renderingGroups;
    EventHandler<object> _galleryLayoutCompleted;
    int _galleryLayoutRevision;
    bool _galleryArrangementQueued;
    bool _sourceFiltersLoading;
    string _selectedSource;
    string _sourceLibraryGarment;
    bool _sourceHasColorCovers;
    bool _productCoverChanged;
    bool _productColorChanging;
    string _preferredGallerySelection;
    GarmentLibraryPage.StyleGalleryCard _activeStyleGalleryCard;
    bool _stylePanelNarrow;
    bool _styleDrawerOpen;
    bool _stylingPreferencesInitialized;
    bool _restoringStylingGender;
    string _stylingPreferenceCustomer;
    string _materialPackageId;
    string _materialRenderedPackage;
    bool _materialHandoffBusy;
    Button _materialExtractionAction;
    bool _renderingMaterials;
    bool _materialDialogOpen;
    LibraryModel _stylingModel;

    /// <summary>
    /// These three static fields are shared by all page instances, so their values outlive any
    /// single page object.
    /// </summary>
    static bool _supplierImportBusy;
    static SupplierImportActivity _supplierImportActivity;
    static ContentDialog _supplierImportDialog;

    /// <summary>
    /// Declares four boolean flags in one statement; each starts as false.
    /// </summary>
    bool _lookTrash, _archived, _demo, _progressDialogOpen;
    string _garment;
    string _analysisPreparingGarment;
    CloudGarmentClient _client;
    bool _busy;
    bool _loaded;
    bool _polling;
    int _activeSubmissions;
    int _libraryRevision;
    /// <summary>
    /// Readonly, so it can only be assigned in a constructor or initializer and cannot be replaced
    /// afterwards.
    /// </summary>
    readonly DispatcherQueueTimer _timer;
    bool _directorAvailable;
    int _galleryColumns;
    GarmentGalleryOrder _boardOrder;
    /// <summary>
    /// A double constant, 420, that cannot change at run time.
    /// </summary>
    const double StyleGalleryMinColumnWidth = 420;
    bool _sourcePanelCollapsed;
}
