using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Views;

/// <summary>The workspace's state and the controls its code builds and updates.</summary>
public sealed partial class DigitalHumanStudioPage
{
    private readonly CloudModelPortraitClient _client;
    private readonly CloudModelLibraryClient _library;
    private readonly string _session;
    private readonly Func<string> _currentSession;
    private readonly Func<Task> _onSaved;
    private readonly Action<ModelPortraitJob?> _onJob;
    private (LibraryModel Model, string Path)? _initialSource;
    private LibraryModel? _editTarget;
    private readonly bool _hasExistingModel;

    private CancellationTokenSource _lifetime = new();
    private int _epoch, _resultRequest, _headRequest;
    private bool _applying, _closed, _invalidated, _working, _loadingResult, _headLoading, _recoveryReady, _headSaved;
    private Task? _tracking;
    private ModelPortraitJob? _job;
    private GenerationSnapshot? _generated;
    private DigitalHumanCapabilities? _quote;
    private PortraitScope _scope = PortraitScope.Full;
    private string _module = "body";
    private string _sourceModelId = "", _displayedResultJob = "", _verifiedSha = "", _displayedHeadJob = "", _verifiedHeadSha = "";
    private string? _resultPath, _headPath;

    private readonly Grid _root = new(), _workspace = new(), _footer = new() { ColumnSpacing = 16 }, _footerActions = new() { ColumnSpacing = 8 },
        _resultColumns = new() { ColumnSpacing = 12, RowSpacing = 12 }, _stage = new();
    private readonly ScrollViewer _workspaceScroll = new(), _leftScroll = new(), _centerScroll = new(), _rightScroll = new();
    private readonly StackPanel _left = new() { Spacing = 12, Padding = new Thickness(16) }, _navPanel = new() { Spacing = 8 },
        _sourcesPanel = new() { Spacing = 10 }, _center = new() { Spacing = 12, Padding = new Thickness(16) },
        _footerCopy = new() { Spacing = 4 }, _bodyResultPanel = new() { Spacing = 8 }, _headResultPanel = new() { Spacing = 8 };
    private readonly TextBlock _summary = Text("", 12, true), _stageHint = Text("", 12, true), _resultTitle = Text("完整数字人生成结果", 16, false, true),
        _stageProgress = Text("", 12, true), _resultMessage = Text("尚未载入生成结果。", 12, true), _headMessage = Text("", 12, true),
        _quoteText = Text("正在获取制作费用…", 14, false, true), _quoteDetail = Text("", 12, true), _status = Text("", 12, true),
        _headerState = Text("", 12, true), _makeupModeHint = Text("", 12, true), _hairModeHint = Text("", 12, true);
    private readonly ComboBox _view = new(), _angle = new(), _resultSelector = new(), _scopeSelector = new(),
        _gender = Choices(("FEMALE", "女"), ("MALE", "男")),
        _identity = Choices(("new", "全新原创五官"), ("preserve", "保留参考人物的五官")),
        _bodyPreset = Choices(("natural", "自然身形"), ("slender", "纤细"), ("athletic", "运动"), ("fuller", "丰满"), ("pear", "梨形"), ("custom", "自定义")),
        _makeup = Choices(("natural", "自然妆"), ("preserve", "按参考图上妆")),
        _hairstyle = Choices(("preserve", "沿用参考发型")),
        _hairColor = Choices(("preserve", "沿用参考发色"));
    private readonly NumberBox _height = new()
    {
        Header = "身高 (cm)", Minimum = DigitalHumanMeasurements.MinHeightCm, Maximum = DigitalHumanMeasurements.MaxHeightCm,
        SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, Value = 172,
    };
    private readonly TextBox _name = new() { Header = "数字人名称" }, _notes = new() { Header = "补充说明", AcceptsReturn = true, MaxLength = 500 };
    private readonly CheckBox _authorized = new() { Content = "我已获得照片中人物的肖像授权" }, _guides = new() { Content = "显示比例辅助线", IsChecked = true },
        _completeInOneGo = new() { Content = "头肩完成后自动继续全身", IsChecked = true };
    private readonly Image _resultImage = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform }, _headImage = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
    private readonly Button _openResult = Button("放大全身三视图原图"), _reloadResult = Button("重新载入结果"), _openHead = Button("放大头肩六视图原图"),
        _reloadHead = Button("重新载入头肩"), _saveHead = Button("保存头肩数字人 · 不收费"), _restore = Button("恢复到已生成的方案"),
        _generate = Button("等待报价"), _save = Button("保存新数字人 · 不收费"), _freshGenerate = Button("重做两张结果"),
        _refresh = Button("查询原任务"), _quoteRefresh = Button("重新获取报价");
    private readonly ProgressBar _progress = new() { IsIndeterminate = true, Visibility = Visibility.Collapsed };
    private readonly DigitalHumanFigure _figure = new();
    private readonly ListBox _navigation = new();
    private readonly Dictionary<string, Slider> _sliders = new();
    private readonly Dictionary<string, TextBlock> _sliderValues = new();
    private readonly Dictionary<string, FrameworkElement> _panels = new();
    private readonly Dictionary<string, ReferenceSlot> _slots = new();
    private readonly List<Control> _editControls = new();

    /// <summary>Editing is open while the session is live and nothing runs or loads.</summary>
    private bool CanEdit => IsSessionCurrent && !_working && !_loadingResult && !_headLoading && _job?.IsPending != true;

    private static ComboBox Choices(params (string Value, string Label)[] choices)
    {
        var box = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var (value, label) in choices) box.Items.Add(new ComboBoxItem { Content = label, Tag = value });
        box.SelectedIndex = 0;
        return box;
    }

    /// <summary>Selects the item tagged <paramref name="value"/>; an unknown value leaves the selection.</summary>
    private static void Select(ComboBox box, string value)
    {
        if (box.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == value) is { } item) box.SelectedItem = item;
    }

    private static string Selected(ComboBox box, string fallback) => (box.SelectedItem as ComboBoxItem)?.Tag as string ?? fallback;
}
