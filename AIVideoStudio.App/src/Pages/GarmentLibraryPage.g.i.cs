#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of GarmentLibraryPage that the XAML compiler generates from GarmentLibraryPage.xaml: the named elements and
// InitializeComponent, which loads the markup and hooks the handlers it names.
// Elements that have a handler but no name are reached from their nearest named parent.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class GarmentLibraryPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Heading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Subtitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton BackButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton RenameButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton DeleteButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton RestoreButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton GroupStyleProgressButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton AddButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel GroupDownloadPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing GroupDownloadSpinner;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar GroupDownloadProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GroupDownloadStatus;
        private global::Microsoft.UI.Xaml.Controls.TextBlock StatusText;
        private global::Microsoft.UI.Xaml.Controls.TextBlock DetailText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CancelGroupDownloadButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid LibraryPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox SearchBox;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ProductState;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ProductSort;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ProductGroupFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RenameGroupButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DeleteGroupButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GroupStyleTrashButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.AppBarButton DownloadGroupButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.GridView ProductsList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LibraryEmpty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LibraryEmptyTitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LibraryEmptyDescription;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MoreProductsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid DetailPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition SourceColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ColumnDefinition ActionColumn;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CatalogPairStrip;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid CatalogStripGrid;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid CatalogStripProducts;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CatalogCollapseButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CatalogPlus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image CatalogPrimaryImage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CatalogPrimaryName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid CatalogCompanionPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox CatalogPairMode;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image CatalogCompanionImage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CatalogCompanionName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CatalogChooseButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CatalogRemoveButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer SourcePanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductTargetLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductAnalysisLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox SourceTypeFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox SourceColorFilter;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SourceLibraryCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image SourceImage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SourceSelectionLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel SourceThumbnails;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button UploadButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SourcePreviewButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SourceDeleteButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SourceCoverButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BasicAttributesSummary;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button BasicAttributesButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ContentPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid Gallery;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Pivot ContentTabs;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ContentHeaderActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border GroupActivityNotice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GroupActivityText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearFailedRecordsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ModelPhotoTools;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ModelPreviewSize;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ModelSelectPage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ModelClearSelection;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ModelBatchCover;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ModelBatchDelete;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ModelSelectionCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SourceExpandButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button StyleDrawerButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ModelCoverFilterButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.SymbolIcon ModelCoverFilterIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ModelCoverFilterLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DownloadModelPhotosButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button UploadModelPhotosButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LookTrashButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CatalogExpandButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer GalleryScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ContentEmpty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ModelPhotoPagination;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid MaterialsPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MaterialActions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox MaterialSearch;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ListView MaterialPackagesList;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer MaterialItemsScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid MaterialItems;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MaterialPreview;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PreviousModelPhotoPage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ModelPhotoPageText;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextModelPhotoPage;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button StyleDrawerBackdrop;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ActionPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid ActionContent;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CloseStyleDrawerButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer StylePanelScroll;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleChoicesHeading;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleSelectedCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox StyleBatchView;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SelectAllStylesButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel StyleChoices;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LibraryModeButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid AnalyzeStyleOptions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel SelectedStyleChips;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button AnalyzeButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MoreStyleOptionsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.NumberBox StyleCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LibraryStyleOptions;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ChooseLibraryStyleButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image SelectedLibraryStylePhoto;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SelectedLibraryStyleName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StylingGenderHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.SymbolIcon StylingModelIcon;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image StylingModelPhoto;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StylingModelName;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StylingModelHint;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PickStylingModelButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ClearStylingModelButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox StylingGender;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ProductColorChoice;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ProductColorUnavailable;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button StyleSettingsButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.NumberBox OutfitsPerStyle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleResultStatus;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock FeeLabel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StyleTotalFee;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GenerationProgress;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressRing Activity;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GenerateButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RecoverButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button DirectorPlanButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button OpenDirectorPlanButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ProductNavigationPanel;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button PreviousProductButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductNavigationCount;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button NextProductButton;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///src/Pages/GarmentLibraryPage.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);

            Heading = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Heading");
            Subtitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("Subtitle");
            BackButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("BackButton");
            RenameButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("RenameButton");
            DeleteButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("DeleteButton");
            RestoreButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("RestoreButton");
            GroupStyleProgressButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("GroupStyleProgressButton");
            AddButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("AddButton");
            GroupDownloadPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("GroupDownloadPanel");
            GroupDownloadSpinner = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("GroupDownloadSpinner");
            GroupDownloadProgress = (global::Microsoft.UI.Xaml.Controls.ProgressBar)FindName("GroupDownloadProgress");
            GroupDownloadStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("GroupDownloadStatus");
            StatusText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StatusText");
            DetailText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("DetailText");
            CancelGroupDownloadButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CancelGroupDownloadButton");
            LibraryPanel = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("LibraryPanel");
            SearchBox = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("SearchBox");
            ProductCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ProductCount");
            ProductState = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ProductState");
            ProductSort = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ProductSort");
            ProductGroupFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ProductGroupFilter");
            RenameGroupButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RenameGroupButton");
            DeleteGroupButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DeleteGroupButton");
            GroupStyleTrashButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("GroupStyleTrashButton");
            DownloadGroupButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)FindName("DownloadGroupButton");
            ProductsList = (global::Microsoft.UI.Xaml.Controls.GridView)FindName("ProductsList");
            LibraryEmpty = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("LibraryEmpty");
            LibraryEmptyTitle = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LibraryEmptyTitle");
            LibraryEmptyDescription = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("LibraryEmptyDescription");
            MoreProductsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MoreProductsButton");
            DetailPanel = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("DetailPanel");
            SourceColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("SourceColumn");
            ActionColumn = (global::Microsoft.UI.Xaml.Controls.ColumnDefinition)FindName("ActionColumn");
            CatalogPairStrip = (global::Microsoft.UI.Xaml.Controls.Border)FindName("CatalogPairStrip");
            CatalogStripGrid = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("CatalogStripGrid");
            CatalogStripProducts = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("CatalogStripProducts");
            CatalogCollapseButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CatalogCollapseButton");
            CatalogPlus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CatalogPlus");
            CatalogPrimaryImage = (global::Microsoft.UI.Xaml.Controls.Image)FindName("CatalogPrimaryImage");
            CatalogPrimaryName = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CatalogPrimaryName");
            CatalogCompanionPanel = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("CatalogCompanionPanel");
            CatalogPairMode = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("CatalogPairMode");
            CatalogCompanionImage = (global::Microsoft.UI.Xaml.Controls.Image)FindName("CatalogCompanionImage");
            CatalogCompanionName = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("CatalogCompanionName");
            CatalogChooseButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CatalogChooseButton");
            CatalogRemoveButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CatalogRemoveButton");
            SourcePanel = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("SourcePanel");
            ProductTargetLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ProductTargetLabel");
            ProductAnalysisLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ProductAnalysisLabel");
            SourceTypeFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("SourceTypeFilter");
            SourceColorFilter = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("SourceColorFilter");
            SourceLibraryCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SourceLibraryCount");
            SourceImage = (global::Microsoft.UI.Xaml.Controls.Image)FindName("SourceImage");
            SourceSelectionLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SourceSelectionLabel");
            SourceThumbnails = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("SourceThumbnails");
            UploadButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("UploadButton");
            SourcePreviewButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SourcePreviewButton");
            SourceDeleteButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SourceDeleteButton");
            SourceCoverButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SourceCoverButton");
            BasicAttributesSummary = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("BasicAttributesSummary");
            BasicAttributesButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("BasicAttributesButton");
            ContentPanel = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("ContentPanel");
            Gallery = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("Gallery");
            ContentTabs = (global::Microsoft.UI.Xaml.Controls.Pivot)FindName("ContentTabs");
            ContentHeaderActions = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ContentHeaderActions");
            GroupActivityNotice = (global::Microsoft.UI.Xaml.Controls.Border)FindName("GroupActivityNotice");
            GroupActivityText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("GroupActivityText");
            ClearFailedRecordsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearFailedRecordsButton");
            ModelPhotoTools = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ModelPhotoTools");
            ModelPreviewSize = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ModelPreviewSize");
            ModelSelectPage = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ModelSelectPage");
            ModelClearSelection = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ModelClearSelection");
            ModelBatchCover = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ModelBatchCover");
            ModelBatchDelete = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ModelBatchDelete");
            ModelSelectionCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ModelSelectionCount");
            SourceExpandButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SourceExpandButton");
            StyleDrawerButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("StyleDrawerButton");
            ModelCoverFilterButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ModelCoverFilterButton");
            ModelCoverFilterIcon = (global::Microsoft.UI.Xaml.Controls.SymbolIcon)FindName("ModelCoverFilterIcon");
            ModelCoverFilterLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ModelCoverFilterLabel");
            DownloadModelPhotosButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DownloadModelPhotosButton");
            UploadModelPhotosButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("UploadModelPhotosButton");
            LookTrashButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("LookTrashButton");
            CatalogExpandButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CatalogExpandButton");
            GalleryScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("GalleryScroll");
            ContentEmpty = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ContentEmpty");
            ModelPhotoPagination = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ModelPhotoPagination");
            MaterialsPanel = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("MaterialsPanel");
            MaterialActions = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("MaterialActions");
            MaterialSearch = (global::Microsoft.UI.Xaml.Controls.TextBox)FindName("MaterialSearch");
            MaterialPackagesList = (global::Microsoft.UI.Xaml.Controls.ListView)FindName("MaterialPackagesList");
            MaterialItemsScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("MaterialItemsScroll");
            MaterialItems = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("MaterialItems");
            MaterialPreview = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("MaterialPreview");
            PreviousModelPhotoPage = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PreviousModelPhotoPage");
            ModelPhotoPageText = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ModelPhotoPageText");
            NextModelPhotoPage = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextModelPhotoPage");
            StyleDrawerBackdrop = (global::Microsoft.UI.Xaml.Controls.Button)FindName("StyleDrawerBackdrop");
            ActionPanel = (global::Microsoft.UI.Xaml.Controls.Border)FindName("ActionPanel");
            ActionContent = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("ActionContent");
            CloseStyleDrawerButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("CloseStyleDrawerButton");
            StylePanelScroll = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)FindName("StylePanelScroll");
            StyleChoicesHeading = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleChoicesHeading");
            StyleSelectedCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleSelectedCount");
            StyleBatchView = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("StyleBatchView");
            SelectAllStylesButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("SelectAllStylesButton");
            StyleChoices = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("StyleChoices");
            LibraryModeButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("LibraryModeButton");
            AnalyzeStyleOptions = (global::Microsoft.UI.Xaml.Controls.Grid)FindName("AnalyzeStyleOptions");
            SelectedStyleChips = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("SelectedStyleChips");
            AnalyzeButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("AnalyzeButton");
            MoreStyleOptionsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("MoreStyleOptionsButton");
            StyleCount = (global::Microsoft.UI.Xaml.Controls.NumberBox)FindName("StyleCount");
            LibraryStyleOptions = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("LibraryStyleOptions");
            ChooseLibraryStyleButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ChooseLibraryStyleButton");
            SelectedLibraryStylePhoto = (global::Microsoft.UI.Xaml.Controls.Image)FindName("SelectedLibraryStylePhoto");
            SelectedLibraryStyleName = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("SelectedLibraryStyleName");
            StylingGenderHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StylingGenderHint");
            StylingModelIcon = (global::Microsoft.UI.Xaml.Controls.SymbolIcon)FindName("StylingModelIcon");
            StylingModelPhoto = (global::Microsoft.UI.Xaml.Controls.Image)FindName("StylingModelPhoto");
            StylingModelName = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StylingModelName");
            StylingModelHint = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StylingModelHint");
            PickStylingModelButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PickStylingModelButton");
            ClearStylingModelButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("ClearStylingModelButton");
            StylingGender = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("StylingGender");
            ProductColorChoice = (global::Microsoft.UI.Xaml.Controls.ComboBox)FindName("ProductColorChoice");
            ProductColorUnavailable = (global::Microsoft.UI.Xaml.Controls.Border)FindName("ProductColorUnavailable");
            StyleSettingsButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("StyleSettingsButton");
            OutfitsPerStyle = (global::Microsoft.UI.Xaml.Controls.NumberBox)FindName("OutfitsPerStyle");
            StyleResultStatus = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleResultStatus");
            FeeLabel = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("FeeLabel");
            StyleTotalFee = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("StyleTotalFee");
            GenerationProgress = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("GenerationProgress");
            Activity = (global::Microsoft.UI.Xaml.Controls.ProgressRing)FindName("Activity");
            GenerateButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("GenerateButton");
            RecoverButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("RecoverButton");
            DirectorPlanButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("DirectorPlanButton");
            OpenDirectorPlanButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("OpenDirectorPlanButton");
            ProductNavigationPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)FindName("ProductNavigationPanel");
            PreviousProductButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("PreviousProductButton");
            ProductNavigationCount = (global::Microsoft.UI.Xaml.Controls.TextBlock)FindName("ProductNavigationCount");
            NextProductButton = (global::Microsoft.UI.Xaml.Controls.Button)FindName("NextProductButton");
            BackButton.Click += BackClick;
            RenameButton.Click += EditClick;
            DeleteButton.Click += DeleteClick;
            RestoreButton.Click += RestoreClick;
            var element1 = (global::Microsoft.UI.Xaml.Controls.AppBarButton)((global::Microsoft.UI.Xaml.Controls.CommandBar)((global::Microsoft.UI.Xaml.Controls.Grid)((global::Microsoft.UI.Xaml.Controls.Grid)this.Content).Children[0]).Children[1]).PrimaryCommands[4];
            element1.Click += RefreshClick;
            GroupStyleProgressButton.Click += GroupStyleProgressClick;
            AddButton.Click += AddClick;
            CancelGroupDownloadButton.Click += CancelGroupDownloadClick;
            SearchBox.TextChanged += SearchChanged;
            ProductState.SelectionChanged += ProductSortChanged;
            ProductSort.SelectionChanged += ProductSortChanged;
            ProductGroupFilter.SelectionChanged += ProductGroupChanged;
            RenameGroupButton.Click += RenameGroupClick;
            DeleteGroupButton.Click += DeleteGroupClick;
            GroupStyleTrashButton.Click += GroupStyleTrashClick;
            DownloadGroupButton.Click += DownloadGroupClick;
            var element2 = (global::Microsoft.UI.Xaml.Controls.AppBarButton)((global::Microsoft.UI.Xaml.Controls.CommandBar)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Grid)LibraryPanel.Children[0]).Children[1]).Children[6]).PrimaryCommands[0];
            element2.Click += SupplierImportClick;
            var element3 = (global::Microsoft.UI.Xaml.Controls.AppBarButton)((global::Microsoft.UI.Xaml.Controls.CommandBar)((global::Microsoft.UI.Xaml.Controls.StackPanel)((global::Microsoft.UI.Xaml.Controls.Grid)LibraryPanel.Children[0]).Children[1]).Children[6]).PrimaryCommands[1];
            element3.Click += QianchuanImportClick;
            ProductsList.ItemClick += ProductClick;
            var element4 = (global::Microsoft.UI.Xaml.Controls.Button)LibraryEmpty.Children[3];
            element4.Click += AddClick;
            MoreProductsButton.Click += MoreProductsClick;
            DetailPanel.SizeChanged += DetailSizeChanged;
            CatalogStripGrid.SizeChanged += CatalogStripSizeChanged;
            CatalogCollapseButton.Click += CatalogCollapseClick;
            CatalogPrimaryImage.Loaded += CatalogPrimaryImageLoaded;
            CatalogPairMode.SelectionChanged += CatalogPairMode_SelectionChanged;
            CatalogChooseButton.Click += CatalogChooseClick;
            CatalogRemoveButton.Click += CatalogRemoveClick;
            var element5 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.Grid)((global::Microsoft.UI.Xaml.Controls.StackPanel)SourcePanel.Content).Children[0]).Children[1];
            element5.Click += SourcePanelCollapseClick;
            SourceTypeFilter.SelectionChanged += SourceFilterChanged;
            SourceColorFilter.SelectionChanged += SourceFilterChanged;
            SourceImage.DoubleTapped += SourceImageDoubleTapped;
            UploadButton.Click += UploadClick;
            SourcePreviewButton.Click += SourcePreviewClick;
            SourceDeleteButton.Click += SourceDeleteClick;
            SourceCoverButton.Click += SourceCoverClick;
            BasicAttributesButton.Click += BasicAttributesClick;
            ContentTabs.SelectionChanged += TabChanged;
            var element6 = (global::Microsoft.UI.Xaml.Controls.Button)((global::Microsoft.UI.Xaml.Controls.StackPanel)GroupActivityNotice.Child).Children[2];
            element6.Click += GroupStyleProgressClick;
            ClearFailedRecordsButton.Click += ClearFailedRecordsClick;
            ModelPreviewSize.SelectionChanged += ModelPreviewSizeChanged;
            ModelSelectPage.Click += ModelSelectPageClick;
            ModelClearSelection.Click += ModelClearSelectionClick;
            ModelBatchCover.Click += ModelBatchCoverClick;
            ModelBatchDelete.Click += ModelBatchDeleteClick;
            SourceExpandButton.Click += SourcePanelExpandClick;
            StyleDrawerButton.Click += OpenStyleDrawerClick;
            ModelCoverFilterButton.Click += ModelCoverFilterClick;
            DownloadModelPhotosButton.Click += DownloadModelPhotosClick;
            UploadModelPhotosButton.Click += UploadModelPhotosClick;
            LookTrashButton.Click += LookTrashClick;
            CatalogExpandButton.Click += CatalogExpandClick;
            GalleryScroll.SizeChanged += GallerySizeChanged;
            MaterialSearch.TextChanged += MaterialSearchChanged;
            MaterialPackagesList.SelectionChanged += MaterialPackageChanged;
            PreviousModelPhotoPage.Click += PreviousModelPhotoPageClick;
            NextModelPhotoPage.Click += NextModelPhotoPageClick;
            StyleDrawerBackdrop.Click += CloseStyleDrawerClick;
            CloseStyleDrawerButton.Click += CloseStyleDrawerClick;
            StyleBatchView.SelectionChanged += StyleBatchChanged;
            SelectAllStylesButton.Click += SelectAllStylesClick;
            LibraryModeButton.Click += StyleSourceModeClick;
            AnalyzeStyleOptions.SizeChanged += AnalyzeStyleOptionsSizeChanged;
            AnalyzeButton.Click += AnalyzeClick;
            var element7 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)((global::Microsoft.UI.Xaml.Controls.MenuFlyout)MoreStyleOptionsButton.Flyout).Items[0];
            element7.Click += AnalyzeStyleModeClick;
            StyleCount.ValueChanged += CountChanged;
            ChooseLibraryStyleButton.Click += ChooseLibraryStyleClick;
            PickStylingModelButton.Click += PickStylingModelClick;
            ClearStylingModelButton.Click += ClearStylingModelClick;
            StylingGender.SelectionChanged += StylingGenderChanged;
            ProductColorChoice.SelectionChanged += ProductColorChanged;
            StyleSettingsButton.Click += ShowStylingSettingsClick;
            OutfitsPerStyle.ValueChanged += CountChanged;
            GenerateButton.Click += GenerateClick;
            RecoverButton.Click += RecoverClick;
            DirectorPlanButton.Click += DirectorPlanClick;
            OpenDirectorPlanButton.Click += OpenDirectorPlanClick;
            PreviousProductButton.Click += PreviousProductClick;
            NextProductButton.Click += NextProductClick;
        }

        // The elements are hooked in InitializeComponent above, so there is nothing to connect by id.
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        public void Connect(int connectionId, object target)
        {
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
    }
}
#pragma warning restore 1591
