using System.Text.Json;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Text;
using Windows.Storage;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// Reusable model selection surface for batch production.
/// </summary>
public sealed class BatchPersonSelector
{
    private readonly ComboBox _gender = new() { Header = "搭配性别", HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly Button _pick = new()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Left
    };
    private readonly Button _clear = new() { Content = "取消指定", Visibility = Visibility.Collapsed };
    private readonly Image _photo = new()
    {
        Width = 48,
        Height = 48,
        Stretch = Stretch.UniformToFill,
        Visibility = Visibility.Collapsed
    };
    private readonly TextBlock _name = new()
    {
        Text = "从模特库选择头像",
        TextWrapping = TextWrapping.Wrap,
        VerticalAlignment = VerticalAlignment.Center
    };
    private LibraryModel? _model;
    private readonly bool _required;
    private readonly bool _largePreview;
    private bool _referenceVerified;
    private string? _photoPath;
    private readonly Button _preview = new()
    {
        Content = "放大模特原图",
        Visibility = Visibility.Collapsed
    };
    private Func<Task>? _restoreInitial;
    private readonly Button _reload = new()
    {
        Content = "重新读取上次模特",
        Visibility = Visibility.Collapsed
    };
    private CloudGarmentClient.BoardModelReference? _initialReference;

    public StackPanel Panel { get; }
    /// <summary>
    /// The chosen model's gender wins over the combo; the combo only matters while no model is set.
    /// </summary>
    public string Gender => _model?.Gender ?? (_gender.SelectedIndex == 1 ? "MALE" : "FEMALE");
    /// <summary>
    /// With nothing picked this falls back to the carried-over reference, so a batch keeps the
    /// previous model even before (or without) any restore.
    /// </summary>
    public CloudGarmentClient.BoardModelReference? Model =>
        _model == null
            ? _initialReference
            : new CloudGarmentClient.BoardModelReference(_model.ModelId, _model.Sha256);
    public LibraryModel? SelectedModel => _model;
    /// <summary>
    /// In large-preview mode a carried-over reference alone does not count as usable; it needs a
    /// successful restore or a fresh pick to set _referenceVerified.
    /// </summary>
    public bool HasUsableModel => Model != null && (!_largePreview || _referenceVerified);

    public BatchPersonSelector(
        string gender = "FEMALE",
        bool required = false,
        CloudGarmentClient.BoardModelReference? initialReference = null,
        bool largePreview = false)
    {
        _required = required;
        _largePreview = largePreview;
        _initialReference = initialReference;
        _gender.Items.Add("女装");
        _gender.Items.Add("男装");
        _gender.SelectedIndex = gender == "MALE" ? 1 : 0;

        if (largePreview)
        {
            var layout = new Grid { ColumnSpacing = 12 };
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(144) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layout.Children.Add(_photo);
            Grid.SetColumn(_name, 1);
            layout.Children.Add(_name);
            _pick.Content = layout;
        }
        else
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            row.Children.Add(_photo);
            row.Children.Add(_name);
            _pick.Content = row;
        }

        Panel = new StackPanel { Spacing = 8 };
        Panel.Children.Add(_gender);
        Panel.Children.Add(new TextBlock
        {
            Text = required ? "指定模特头像（必选）" : "指定模特头像（可选）",
            FontWeight = FontWeights.SemiBold
        });
        Panel.Children.Add(_pick);
        Panel.Children.Add(_clear);
        if (largePreview)
        {
            _photo.Width = 144;
            _photo.Height = 176;
            _pick.MinHeight = 192;
            _pick.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            _pick.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["GlassButtonStyle"];
            _clear.Style = _preview.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["GlassButtonStyle"];
            Panel.Children.Add(_preview);
            _reload.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["GlassButtonStyle"];
            Panel.Children.Add(_reload);
            _reload.Click += async (_, _) =>
            {
                // Cancellation while reloading is silent; other failures are already shown by
                // RestoreInitialAsync.
                try { if (_restoreInitial is { } restore) await restore(); }
                catch (OperationCanceledException) { }
            };
        }
        Panel.Children.Add(new TextBlock
        {
            Text = required
                ? "整批使用同一模特，选定后性别跟随模特。"
                : "整批使用同一模特；选定后性别跟随模特。未指定时自动生成模特。",
            TextWrapping = TextWrapping.Wrap,
            Opacity = .7
        });
        // Restore optimistically; no network call is made while constructing.
        if (initialReference != null)
        {
            // The compact layout shows the id right away. The large layout waits for
            // RestoreInitialAsync to load the photo.
            _name.Text = largePreview ? "正在读取上次模特…" : $"沿用上次模特 · {initialReference.ModelId}";
            _clear.Visibility = Visibility.Visible;
            // The reference fixes the gender, so the combo stays locked until the user clears it.
            _gender.IsEnabled = false;
        }

        _clear.Click += (_, _) =>
        {
            // Clearing drops both the picked model and the carried-over reference, so Model
            // becomes null and Gender reads the combo again.
            _model = null;
            _initialReference = null;
            _referenceVerified = false;
            _photoPath = null;
            _gender.IsEnabled = true;
            _photo.Source = null;
            _photo.Visibility = Visibility.Collapsed;
            _name.Text = "从模特库选择头像";
            _clear.Visibility = _preview.Visibility = _reload.Visibility = Visibility.Collapsed;
        };
    }

    public async Task RestoreInitialAsync(CloudModelLibraryClient client, Action checkIdentity, CancellationToken ct)
    {
        if (!_largePreview || _initialReference is not { } reference) return;
        // Keep this call so the reload button can retry with the same client, identity check and
        // token.
        _restoreInitial = () => RestoreInitialAsync(client, checkIdentity, ct);
        // Block pick, clear and reload while loading so the user cannot race the restore.
        _pick.IsEnabled = _clear.IsEnabled = _reload.IsEnabled = false;
        try
        {
            // Both library listings are fetched in parallel and merged before the reference is
            // looked up. If either call fails, the whole restore goes to the error branch.
            var groups = await Task.WhenAll(client.ListAsync(ct, false), client.ListAsync(ct, true));
            ct.ThrowIfCancellationRequested();
            // checkIdentity runs after every await and is expected to throw when the owner no
            // longer matches. Fields are assigned only after the last check, so an aborted restore
            // leaves no half-applied state.
            checkIdentity();
            // A null result means the reference no longer matches the library, and that is
            // reported to the user as an error.
            var original = BatchPersonIdentity.Original(reference, groups.SelectMany(x => x))
                ?? throw new InvalidOperationException("上次模特已不可用或原图已变更，请重新选择模特。");
            // Use the avatar when the model has an avatar hash, otherwise the full photo.
            var path = string.IsNullOrWhiteSpace(original.AvatarSha256)
                ? await client.PhotoAsync(original, ct)
                : await client.AvatarAsync(original, ct);
            ct.ThrowIfCancellationRequested();
            checkIdentity();
            var bitmap = await LocalBitmap.LoadAsync(path, 440, ct);
            ct.ThrowIfCancellationRequested();
            checkIdentity();
            _model = original;
            _referenceVerified = true;
            _photoPath = path;
            _photo.Source = bitmap;
            _photo.Visibility = _preview.Visibility = Visibility.Visible;
            _name.Text = original.Name + "\n沿用上次模特 · 点击更换";
            _reload.Visibility = Visibility.Collapsed;
            // _model is what Gender and SelectedModel use; keep the combo in sync with it.
            _gender.SelectedIndex = original.Gender == "MALE" ? 1 : 0;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // If cancellation or an identity change happens during a failure, rethrow instead of
            // writing the error into a control that belongs to a stale owner.
            ct.ThrowIfCancellationRequested();
            checkIdentity();
            _name.Text = ex.Message;
            // After a failure, reload is the way to retry.
            _reload.Visibility = Visibility.Visible;
        }
        finally
        {
            // A cancelled owner must not touch the controls any more.
            if (!ct.IsCancellationRequested)
            {
                try
                {
                    checkIdentity();
                    _pick.IsEnabled = _clear.IsEnabled = _reload.IsEnabled = true;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }

    public async Task<ContentDialogResult> ShowAsync(
        ContentDialog dialog,
        Action checkIdentity,
        CancellationToken ct = default)
    {
        var original = dialog.Content;
        var picking = false;
        // Clicking the pick button hides the dialog so dialog.ShowAsync returns. The loop below
        // then opens the library picker and shows the dialog again.
        void onPick(object sender, RoutedEventArgs args)
        {
            picking = true;
            dialog.Hide();
        }
        void onDialog(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The secondary button cannot close the dialog while a required model is missing or
            // still unverified.
            if (_required && !HasUsableModel)
            {
                args.Cancel = true;
                _name.Text = _largePreview ? "请先选择可用的模特原图，再继续。" : "请先从模特库选择头像，再继续。";
            }
        }
        void onPreview(object sender, RoutedEventArgs args)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                checkIdentity();
                if (_photoPath is { } path) ImageViewer.ShowAsync(dialog.XamlRoot, path);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { _name.Text = ex.Message; }
        }
        _pick.Click += onPick;
        _preview.Click += onPreview;
        dialog.SecondaryButtonClick += onDialog;
        try
        {
            while (true)
            {
                picking = false;
                // Put back the content the caller set, so every reopening shows the same panel.
                dialog.Content = original;
                ct.ThrowIfCancellationRequested();
                var result = await dialog.ShowAsync();
                ct.ThrowIfCancellationRequested();
                checkIdentity();
                // The dialog was closed by one of its own buttons, not by a pick, so hand that
                // result back to the caller.
                if (!picking) return result;
                var picked = await ModelLibraryPage.PickAsync(dialog.XamlRoot);
                ct.ThrowIfCancellationRequested();
                checkIdentity();
                // A dismissed picker just reopens the dialog and keeps the current choice.
                if (picked == null) continue;

                var photoPath = await ModelLibraryIdentity.ResolveThumbnailForAppAsync(
                    picked.Value.Model, picked.Value.Path, ct);
                ct.ThrowIfCancellationRequested();
                checkIdentity();
                // Decode at a larger size for the large preview; both sizes exceed the displayed
                // box.
                var bitmap = await LocalBitmap.LoadAsync(photoPath, _largePreview ? 440 : 112, ct);
                ct.ThrowIfCancellationRequested();
                checkIdentity();
                _model = picked.Value.Model;
                _photo.Source = bitmap;
                _photo.Visibility = Visibility.Visible;
                _referenceVerified = true;
                _photoPath = photoPath;
                // A fresh pick supersedes the carried-over reference, so Model is now built from
                // _model.
                _initialReference = null;
                _reload.Visibility = Visibility.Collapsed;
                _name.Text = _model.Name + (_largePreview ? "\n已指定 · 点击更换" : "");
                _clear.Visibility = Visibility.Visible;
                if (_largePreview) _preview.Visibility = Visibility.Visible;
                // The gender is locked to the picked model; only clearing re-enables the combo.
                _gender.SelectedIndex = _model.Gender == "MALE" ? 1 : 0;
                _gender.IsEnabled = false;
            }
        }
        finally
        {
            // Detach the handlers so repeated ShowAsync calls on this selector do not stack them.
            _pick.Click -= onPick;
            _preview.Click -= onPreview;
            dialog.SecondaryButtonClick -= onDialog;
        }
    }

#if false // second copies: the constructor hooks _reload.Click and _clear.Click to the same steps
    private async void RestoreInitial(object _, RoutedEventArgs e)
    {
        try { if (_restoreInitial is { } restore) await restore(); }
        catch (OperationCanceledException) { }
    }

    private void ClearAuthorized(object _, RoutedEventArgs e)
    {
        _model = null;
        _initialReference = null;
        _referenceVerified = false;
        _photoPath = null;
        _gender.IsEnabled = true;
        _photo.Source = null;
        _photo.Visibility = Visibility.Collapsed;
        _name.Text = "从模特库选择头像";
        _clear.Visibility = _preview.Visibility = _reload.Visibility = Visibility.Collapsed;
    }
#endif

    public static string Summary(JsonElement batch)
    {
        static string Read(JsonElement value, string key) =>
            value.ValueKind is JsonValueKind.Object &&
            value.TryGetProperty(key, out var property) &&
            property.ValueKind == JsonValueKind.String
                ? property.GetString() ?? ""
                : "";
        // A non-object batch produces an empty summary rather than an exception.
        if (batch.ValueKind is not JsonValueKind.Object) return "";
        // Settings may be nested under an object "style"; otherwise the batch object itself is
        // read.
        var production = batch.TryGetProperty("style", out var style) && style.ValueKind == JsonValueKind.Object ? style : batch;
        // Gender in the nested settings takes priority, then the top-level value. Anything other
        // than "MALE", including empty, is labelled as women's wear.
        var gender = Read(production, "gender") is { Length: > 0 } g ? g : Read(batch, "gender");
        var genderLabel = gender == "MALE" ? "男装" : "女装";
        // A non-object or missing reference yields an empty or default element, for which Read
        // returns "".
        var reference =
            production.TryGetProperty("model_reference", out var first) && first.ValueKind == JsonValueKind.Object
                ? first
                : batch.TryGetProperty("model_reference", out var second)
                    ? second
                    : default;
        var name = Read(reference, "name");
        var modelId = Read(reference, "model_id");
        // The name is preferred, then the id. For example, model_id "m42" with no name gives "已指定
        // · m42", and neither field gives "自动生成".
        var model = name.Length > 0 ? name : modelId.Length > 0 ? "已指定 · " + modelId : "自动生成";
        return "搭配性别：" + genderLabel + " · 模特：" + model;
    }
}
