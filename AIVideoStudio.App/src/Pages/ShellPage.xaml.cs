/*
 * Locks the shell behind cloud sign-in, opens an admin-only dialog that lists account permissions,
 * and runs the guided-tour help panel. Most guide entry points call EnsureGuideScope first, so the
 * progress store and document match the current settings scope before any tour state is touched.
 * Changes are then written back with PersistGuidedHelp. RenderGuidedTour redraws only when a key
 * built from its inputs changes, and a timer calls it repeatedly. Callers that must force a redraw
 * clear _guideRenderKey to "" first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page
{
    /// <summary>
    /// Runs only for a signed-in admin with a non-blank token, and the AIVIDEO_CLOUD_BASE_URL
    /// environment variable overrides the configured base URL. The dialog is built in code:
    /// accounts are fetched once when it opens, and searching filters that cached list without
    /// another request.
    /// </summary>
    private async void OnOpenAccountAccess(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (!CloudAdmin.IsSignedInAsAdmin(Services.Settings)) return;
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) return;
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
        var client = new CloudEntitlementsClient(Services.HttpClient, baseUrl, token, Services.Logger.Write);
        var search = new TextBox { Header = "搜索账号", PlaceholderText = "邮箱或名称", MaxLength = 120 };
        var list = new StackPanel { Spacing = 6 };
        var scroller = new ScrollViewer { Content = list, MinHeight = 160, MaxHeight = 380,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var progress = new ProgressBar { IsIndeterminate = true, Height = 4, Visibility = Visibility.Collapsed };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        // Panel width is the window width minus 140, kept between 360 and 560. An 800-wide window
        // gives 660, capped to 560. A 400-wide window gives 260, raised to 360.
        var panel = new StackPanel { Spacing = 10, Width = Math.Max(360, Math.Min(560, XamlRoot.Size.Width - 140)) };
        panel.Children.Add(search);
        panel.Children.Add(progress);
        panel.Children.Add(scroller);
        panel.Children.Add(status);
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
            Title = "账号权限 · 千川素材",
            Content = panel,
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.None
        };
        // Raises the dialog's width cap to 640, or to window width minus 32 when that is smaller
        // (a 500-wide window gives 468).
        dialog.Resources["ContentDialogMaxWidth"] = Math.Min(640, XamlRoot.Size.Width - 32);
        var accounts = new List<CloudAccountAccess>();
        // While a load is in flight, a second call to Load returns at once instead of starting
        // another request.
        var busy = false;
        async Task Load()
        {
            if (busy) return;
            busy = true;
            progress.Visibility = Visibility.Visible;
            status.Text = "正在加载账号权限…";
            try
            {
                var data = await client.QianchuanAccountsAsync();
                // Keeps only entries whose Status is exactly "active" (case-sensitive) and
                // replaces the cached list that Render reads.
                accounts = data.Where(x => x.Status == "active").ToList();
                Render();
                // The count reports all active accounts, not only those matching the current
                // search.
                status.Text = $"共 {accounts.Count} 个可用账号。";
            }
            catch (Exception ex)
            {
                // On failure the earlier list and rendered rows stay; only the status line
                // changes.
                status.Text = $"加载失败：{ex.Message}";
            }
            finally { busy = false; progress.Visibility = Visibility.Collapsed; }
        }
        void Render()
        {
            list.Children.Clear();
            // Blank search shows everything; otherwise it does a case-insensitive substring match
            // on owner email or display name, so "abc" matches "ABC@host".
            var owner = search.Text.Trim();
            var visible = string.IsNullOrWhiteSpace(owner)
                ? accounts
                : accounts.Where(x => x.OwnerEmail.Contains(owner, StringComparison.OrdinalIgnoreCase)
                    || x.DisplayName.Contains(owner, StringComparison.OrdinalIgnoreCase)).ToList();
            // Shows the empty-state line both when nothing matches and when there are no active
            // accounts.
            if (visible.Count == 0)
                list.Children.Add(new TextBlock { Text = "未找到匹配账号。", Foreground = ShellTheme.MutedBrush, FontSize = 12 });
            foreach (var account in visible)
            {
                var header = new Grid { ColumnSpacing = 10 };
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var mail = new TextBlock
                {
                    Text = account.OwnerEmail,
                    FontSize = 12,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                ToolTipService.SetToolTip(mail, account.OwnerEmail);
                var count = new TextBlock
                {
                    Text = $"{account.MaterialAccountCount}/{account.MaterialAccountLimit}",
                    Foreground = ShellTheme.MutedBrush,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(count, 1);
                header.Children.Add(mail);
                header.Children.Add(count);
                list.Children.Add(header);
                // An owner with no authorized ad accounts gets a single note line and no entry
                // rows.
                if (account.Accounts.Count == 0)
                {
                    list.Children.Add(new TextBlock { Text = "该账号暂未授权千川账户。", Foreground = ShellTheme.MutedBrush, FontSize = 11 });
                    continue;
                }
                foreach (var item in account.Accounts)
                {
                    // Exact match on the region code: "US" is shown as "BC", "CN" gets its own
                    // label, and any other code is shown as stored.
                    var region = item.Region == "US" ? "BC" : item.Region == "CN" ? "巨量" : item.Region;
                    // The separator and note are appended only when the note is not blank.
                    var note = string.IsNullOrWhiteSpace(item.Note) ? "" : " · " + item.Note;
                    var line = new TextBlock
                    {
                        Text = $"{region} · {item.AdvertiserId.Trim()}{note}",
                        Foreground = ShellTheme.MutedBrush,
                        FontSize = 11,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    ToolTipService.SetToolTip(line, item.AdvertiserId.Trim());
                    list.Children.Add(line);
                }
            }
        }
        // Typing re-filters the cached accounts without calling the server again.
        search.TextChanged += (_, _) => Render();
        // Loading starts once the dialog has opened, and this method does not return until
        // ShowDialogAsync completes.
        dialog.Opened += async (_, _) => await Load();
        await ShowDialogAsync(dialog);
    }

    /// <summary>真实客户端门禁：登录前框架锁定，主动监听登出并自动退回登录界面。</summary>
    private void InitializeClientAccess()
    {
        ApplyClientAccess();
        // Applies again on Loaded because the branch that restores a page only runs when IsLoaded
        // is true.
        Loaded += (_, _) => ApplyClientAccess();
        Services.SettingsChanged += OnClientAccessSettingsChanged;
        Unloaded += (_, _) => Services.SettingsChanged -= OnClientAccessSettingsChanged;
    }

    /// <summary>
    /// Queues the update on the page's dispatcher so the controls are changed on their own thread.
    /// </summary>
    private void OnClientAccessSettingsChanged() =>
        DispatcherQueue.TryEnqueue(ApplyClientAccess);

    private void ApplyClientAccess()
    {
        // Signed out, every menu item, the output-folder button and the content frame are disabled
        // and the login gate covers the page. The contact button stays enabled either way.
        var signedIn = CloudIdentity.IsSignedIn(Services.Settings);
        foreach (var item in Nav.MenuItems.OfType<NavigationViewItem>())
            item.IsEnabled = signedIn;
        ContactButton.IsEnabled = true;
        OutputDirectoryButton.IsEnabled = signedIn;
        ContentFrame.IsEnabled = signedIn;
        LoginGate.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;

        if (!signedIn)
        {
            CloseGuideTip();
            // Drops the current page so nothing from it stays behind the gate. If the guide pane
            // is open, it switches to the account tour.
            if (ContentFrame.Content != null) ContentFrame.Content = null;
            if (_guideLoaded && GuidePane.Visibility == Visibility.Visible)
                StartGuidedTour("account");
        }
        else if (IsLoaded && ContentFrame.Content == null)
        {
            var selected = Nav.SelectedItem as NavigationViewItem;
            var target = selected?.Visibility == Visibility.Visible && selected.Tag is string tag
                ? tag
                : "studio";
            Nav.SelectedItem = null;
            SelectByTag(target);
        }
    }

    /// <summary>
    /// Returns true when signed in. Otherwise it posts a status message, starts the account tour
    /// once the guide has loaded, and returns false.
    /// </summary>
    private bool RequireClientSignIn()
    {
        if (CloudIdentity.IsSignedIn(Services.Settings)) return true;
        ViewModel.StatusBar = "请先登录或注册账号，再使用创作功能。操作引导仍可打开。";
        if (_guideLoaded)
            StartGuidedTour("account");
        return false;
    }

    private void OnLoginGateLogin(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        OpenGuidedAccount(register: false);

    private void OnLoginGateRegister(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        OpenGuidedAccount(register: true);

    private void OnLoginGateGuide(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        StartGuidedTour("account");

    private void RenderGuideCenter()
    {
        // The "flatlay" hint is passed only on the shoot-photo page while product-photo mode is
        // on.
        GuidePanel.ShowCenter(
            _guideDocument,
            GuideDestination,
            CloudIdentity.IsSignedIn(Services.Settings),
            GuideDestination == "shoot-photo" && ViewModel.Composer.IsProductPhoto ? "flatlay" : null);
    }

    private void UpdateGuideInvitation()
    {
        var signedIn = CloudIdentity.IsSignedIn(Services.Settings);
        // Invitation text depends on sign-in state; UpdateGuideInvitation is called whenever
        // EnsureGuideScope reloads the document.
        GuideInvitation.Title = signedIn ? "跟着操作，快速开始" : "第一步：登录或注册";
        GuideInvitation.Message = signedIn
            ? "选择一个任务，边操作边学习；也可以先免费演练。以后随时点“带我操作”。"
            : "请先登录或使用管理员提供的邀请码注册。登录前业务页面已锁定，操作引导仍可查看。";
    }

    private void OnGuideInvitationStart(object? sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (CloudIdentity.IsSignedIn(Services.Settings)) OpenGuidedHelp();
        else StartGuidedTour("account");
    }

    /// <summary>
    /// Already signed in, it only redraws. Otherwise it makes sure the account tour is active and
    /// awaits the login dialog. It then calls EnsureGuideScope again, because sign-in can change
    /// the scope, which reloads progress and may restart the account tour.
    /// </summary>
    private async void OpenGuidedAccount(bool register)
    {
        EnsureGuideScope();
        if (CloudIdentity.IsSignedIn(Services.Settings))
        {
            RenderGuidedTour();
            return;
        }
        if (_guideSession?.Definition.Id != "account")
            StartGuidedTour("account");
        CloseGuideTip();
        await ShowCloudLoginDialogAsync(register);
        EnsureGuideScope();
        // Clears the key so the redraw happens even when the inputs look unchanged.
        _guideRenderKey = "";
        RenderGuidedTour();
    }

    /// <summary>
    /// Tag of the selected nav item, or "studio" when nothing tagged is selected.
    /// </summary>
    private string GuideDestination =>
        (Nav.SelectedItem as NavigationViewItem)?.Tag as string ?? "studio";

    /// <summary>账号引导具有更高优先级；即使暂时停留在其他页，也按账号步骤定位。</summary>
    private string? GuideStepDestination =>
        _guideSession?.Definition.Id == "account"
            ? GuideDestination
            : _guideSession?.CurrentStep?.Destination ?? _guideSession?.Definition.Destination;

    /// <summary>
    /// Wires the panel's requests to the tour methods. Back and Restart go through
    /// ChangeGuidedTour, so they share its persist-and-redraw steps.
    /// </summary>
    private void InitializeGuidedHelp()
    {
        GuidePanel.TourRequested += StartGuidedTour;
        GuidePanel.CenterRequested += OpenGuidedHelp;
        GuidePanel.NextRequested += AdvanceGuidedTour;
        GuidePanel.BackRequested += () => ChangeGuidedTour(() => _guideSession?.Back());
        GuidePanel.RestartRequested += () => ChangeGuidedTour(() => _guideSession?.Restart());
        GuidePanel.PauseRequested += PauseGuidedTour;
        GuidePanel.ResumeRequested += () =>
        {
            EnsureGuideScope();
            _guidePaused = false;
            _guideRenderKey = "";
            RenderGuidedTour();
        };
        GuidePanel.LocateRequested += LocateGuidedStep;
        GuidePanel.CloseRequested += CloseGuidedHelp;
        GuidePanel.LoginRequested += () => OpenGuidedAccount(register: false);
        GuidePanel.RegisterRequested += () => OpenGuidedAccount(register: true);
        // Rehearsal needs sign-in. It saves progress, drops the session and sets _guideRehearsal,
        // which makes RenderGuidedTour return early so the rehearsal view is not replaced.
        GuidePanel.RehearsalRequested += () =>
        {
            if (!RequireClientSignIn()) return;
            EnsureGuideScope();
            PersistGuidedHelp();
            _guideSession = null;
            _guideRehearsal = true;
            CloseGuideTip();
            GuidePanel.ShowRehearsal();
        };
        // Each tick re-reads the state. Because of the render key, a tick redraws only when
        // observations or tour state have changed.
        _guideTimer.Tick += (_, _) => RenderGuidedTour();

        Loaded += OnGuidedHelpLoaded;
        // On unload the timer stops, progress is saved, and the settings and model-selection
        // handlers are detached.
        Unloaded += (_, _) =>
        {
            _guideTimer.Stop();
            CloseGuideTip();
            PersistGuidedHelp();
            Services.SettingsChanged -= OnGuideSettingsChanged;
            if (_guideModels != null) _guideModels.SelectionUpdated -= OnGuidedModelSelectionUpdated;
        };
        // Remembers the last studio and model-library pages. The selection handler moves from the
        // old models page to the new one, so only one page is subscribed at a time.
        ContentFrame.Navigated += (_, _) =>
        {
            CloseGuideTip();
            if (ContentFrame.Content is StudioPage theStudio) _guideStudio = theStudio;
            if (ContentFrame.Content is ModelLibraryPage theModels)
            {
                if (_guideModels != null) _guideModels.SelectionUpdated -= OnGuidedModelSelectionUpdated;
                _guideModels = theModels;
                theModels.SelectionUpdated += OnGuidedModelSelectionUpdated;
            }
            _guideRenderKey = "";
            RenderGuidedTour();
        };
    }

    /// <summary>
    /// _guideLoaded makes this body run only once, even if Loaded fires again.
    /// </summary>
    private void OnGuidedHelpLoaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_guideLoaded) return;
        _guideLoaded = true;
        Services.SettingsChanged += OnGuideSettingsChanged;
        EnsureGuideScope();
        GuideInvitation.IsOpen = !_guideDocument.InvitationDismissed;
    }

    /// <summary>
    /// Does nothing while the scope is unchanged and a store exists. Otherwise it saves the old
    /// scope's progress, loads the new scope's document and resets all session state.
    /// </summary>
    private void EnsureGuideScope()
    {
        var scope = GuidedTourScope.ForSettings(Services.Settings);
        if (scope == _guideScope && _guideStore != null) return;
        var signedIn = CloudIdentity.IsSignedIn(Services.Settings);
        // Computed before _guideSignedIn is updated: true only when the account tour was running,
        // the previous state was signed out, and the current state is signed in.
        var restartAfterLogin = _guideSession?.Definition.Id == "account" && !_guideSignedIn && signedIn;
        // Runs while _guideScope still holds the old scope, so the old progress is saved under it.
        PersistGuidedHelp();
        CloseGuideTip();
        _guideScope = scope;
        _guideSignedIn = signedIn;
        _guideStore = new GuidedTourProgressStore(Path.Combine(AppPaths.RootDirectory, "help", "guided-tours.json"));
        // A read failure falls back to an empty document, so guides still work without saved
        // progress.
        try { _guideDocument = _guideStore.Load(scope); }
        catch (Exception ex)
        {
            _guideDocument = new GuidedTourDocument();
            Services.Logger.Write("读取引导进度失败：" + ex.Message);
            ViewModel.StatusBar = "引导进度暂时无法读取，仍可使用引导。";
        }
        _guideSession = null;
        _guidePaused = false;
        _guideRehearsal = false;
        _guideRenderKey = "";
        UpdateGuideInvitation();
        // After login, the account tour resumes in the new scope with satisfied steps skipped
        // (account.signed-in is now observed), and the invitation is marked dismissed.
        if (restartAfterLogin)
        {
            var definition = GuidedTours.Find("account")!;
            if (!_guideDocument.Tours.TryGetValue("account", out var progress))
                _guideDocument.Tours["account"] = progress = new GuidedTourProgress();
            _guideSession = new GuidedTourSession(definition, progress);
            _guideSession.SkipSatisfied(GuideObservations());
            _guideDocument.InvitationDismissed = true;
            PersistGuidedHelp();
        }
        // The invitation is only toggled after Loaded, because OnGuidedHelpLoaded sets it the
        // first time.
        if (_guideLoaded) GuideInvitation.IsOpen = !_guideDocument.InvitationDismissed;
        // An open pane with no running tour shows the newly loaded center.
        if (GuidePane.Visibility == Visibility.Visible && _guideSession == null)
            RenderGuideCenter();
    }

    private void OnGuideSettingsChanged()
    {
        DispatcherQueue.TryEnqueue(EnsureGuideScope);
    }

    /// <summary>
    /// While the models page is on the ModelActionsButton step, a selection change points the tip
    /// at the target again.
    /// </summary>
    private void OnGuidedModelSelectionUpdated()
    {
        if (GuidePane.Visibility == Visibility.Visible && !_guidePaused
            && ContentFrame.Content == _guideModels
            && _guideSession?.CurrentStep?.Target == "ModelActionsButton")
            LocateGuidedStep();
    }

    /// <summary>
    /// Nothing is saved without a store or with an empty scope. A save failure is logged and
    /// reported in the status bar, and it does not stop the caller.
    /// </summary>
    private void PersistGuidedHelp()
    {
        if (_guideStore == null || _guideScope.Length == 0) return;
        try { _guideStore.Save(_guideScope, _guideDocument); }
        catch (Exception ex)
        {
            Services.Logger.Write("保存引导进度失败：" + ex.Message);
            ViewModel.StatusBar = "引导进度未能保存；当前操作不受影响，稍后可重新打开引导。";
        }
    }

    private void OnGuideInvitationDismissed(InfoBar sender, object args) => DismissGuideInvitation();

    private void DismissGuideInvitation()
    {
        EnsureGuideScope();
        _guideDocument.InvitationDismissed = true;
        GuideInvitation.IsOpen = false;
        PersistGuidedHelp();
    }

    /// <summary>
    /// Returns to the help center: any tour, rehearsal or message is dropped, and the session's
    /// progress stays in the saved document.
    /// </summary>
    private void OpenGuidedHelp()
    {
        EnsureGuideScope();
        DismissGuideInvitation();
        PersistGuidedHelp();
        _guideSession = null;
        _guideRehearsal = false;
        _guideMessage = null;
        CloseGuideTip();
        ShowGuidePane();
        RenderGuideCenter();
    }

    /// <summary>
    /// Picks the tour for the current page, with flatlay on shoot-photo in product-photo mode. When
    /// no tour matches the page, it opens the center.
    /// </summary>
    private void OnContextGuide(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (!CloudIdentity.IsSignedIn(Services.Settings))
        {
            StartGuidedTour("account");
            return;
        }
        var definition = GuideDestination == "shoot-photo" && ViewModel.Composer.IsProductPhoto
            ? GuidedTours.Find("flatlay")
            : GuidedTours.ForDestination(GuideDestination);
        if (definition == null)
        {
            OpenGuidedHelp();
            return;
        }
        StartGuidedTour(definition.Id);
    }

    /// <summary>
    /// When signed out, every request becomes the account tour. An unknown id does nothing.
    /// </summary>
    private void StartGuidedTour(string id)
    {
        EnsureGuideScope();
        if (!CloudIdentity.IsSignedIn(Services.Settings))
            id = "account";
        var definition = GuidedTours.Find(id);
        if (definition == null) return;
        DismissGuideInvitation();
        _guideRehearsal = false;
        _guideMessage = null;
        _guidePaused = false;
        if (!_guideDocument.Tours.TryGetValue(id, out var progress))
            _guideDocument.Tours[id] = progress = new GuidedTourProgress();
        _guideSession = new GuidedTourSession(definition, progress);
        // A completed tour other than account starts again from the beginning; a completed account
        // tour is left as it is.
        if (progress.Completed && id != "account")
            _guideSession.Restart();
        // Unfinished progress jumps past steps whose conditions already hold.
        if (!progress.Completed)
            _guideSession.SkipSatisfied(GuideObservations());
        PersistGuidedHelp();
        ShowGuidePane();
        _guideRenderKey = "";
        RenderGuidedTour();
        LocateGuidedStep();
    }

    /// <summary>
    /// Showing the pane starts the timer that keeps the tour view current.
    /// </summary>
    private void ShowGuidePane()
    {
        GuidePane.Visibility = Visibility.Visible;
        UpdateGuidanceLayout();
        _guideTimer.Start();
    }

    /// <summary>
    /// Hides the pane and stops the timer. _guideSession is not cleared here.
    /// </summary>
    private void CloseGuidedHelp()
    {
        EnsureGuideScope();
        PersistGuidedHelp();
        _guideTimer.Stop();
        CloseGuideTip();
        GuidePane.Visibility = Visibility.Collapsed;
        _guideRehearsal = false;
        UpdateGuidanceLayout();
    }

    /// <summary>
    /// Pausing hides the tip. AdvanceGuidedTour ignores requests while _guidePaused is set.
    /// </summary>
    private void PauseGuidedTour()
    {
        EnsureGuideScope();
        _guidePaused = true;
        CloseGuideTip();
        PersistGuidedHelp();
        _guideRenderKey = "";
        RenderGuidedTour();
    }

    /// <summary>
    /// Does nothing without a session. Otherwise it applies the step change, unpauses, clears the
    /// message, saves, then redraws and locates the step.
    /// </summary>
    private void ChangeGuidedTour(Action change)
    {
        EnsureGuideScope();
        if (_guideSession == null) return;
        change();
        _guidePaused = false;
        _guideMessage = null;
        PersistGuidedHelp();
        CloseGuideTip();
        _guideRenderKey = "";
        RenderGuidedTour();
        LocateGuidedStep();
    }

    private void AdvanceGuidedTour()
    {
        EnsureGuideScope();
        // Advances only while unpaused and only when the current page is the step's destination.
        if (_guideSession == null || _guidePaused || GuideStepDestination != GuideDestination) return;
        // If Advance returns false, no state changes and nothing is redrawn.
        if (!_guideSession.Advance(GuideObservations())) return;
        _guideMessage = null;
        PersistGuidedHelp();
        CloseGuideTip();
        _guideRenderKey = "";
        RenderGuidedTour();
        // The tip is placed only while a step remains.
        if (_guideSession?.CurrentStep != null) LocateGuidedStep();
    }

    /// <summary>
    /// Builds the set of ordinal string flags that tour steps check against. The set is empty while
    /// signed out, so every sign-in-dependent step counts as unmet.
    /// </summary>
    private HashSet<string> GuideObservations()
    {
        var observations = new HashSet<string>(StringComparer.Ordinal);
        if (!CloudIdentity.IsSignedIn(Services.Settings)) return observations;
        observations.Add("account.signed-in");
        var composer = ViewModel.Composer;
        if (composer.IsImageTask && composer.IsProductPhoto)
            observations.Add("flatlay.mode");
        if (composer.Image.IsValid && composer.AllImagePaths.Count > 0)
        {
            observations.Add("photo.materials");
            observations.Add("style.materials");
            observations.Add("flatlay.materials");
            // video.materials needs one image for single-image video and two otherwise. With two
            // images and a non-single task it is added; with one, it is not.
            if (composer.AllImagePaths.Count >= (composer.IsVideoSingle ? 1 : 2))
                observations.Add("video.materials");
        }
        // Product-photo mode always counts as having an identity. Otherwise mode 1 uses the
        // appearance image, mode 2 needs a reference image that exists on disk and is not the add
        // placeholder, and any other mode uses the main image.
        var photoHasIdentity = composer.IsProductPhoto || composer.ImageIdentityModeIndex switch
        {
            1 => composer.AppearanceImage.IsValid,
            2 => composer.StyleReferenceImages.Any(x => !x.IsAddPlaceholder && File.Exists(x.Path)),
            _ => composer.Image.IsValid
        };
        if (photoHasIdentity) observations.Add("photo.identity");
        var videoHasIdentity = composer.VideoUsesSpecifiedModel ? composer.AppearanceImage.IsValid : composer.Image.IsValid;
        if (videoHasIdentity) observations.Add("video.identity");
        if (composer.StyleReferenceImages.Any(x => !x.IsAddPlaceholder && File.Exists(x.Path)))
        {
            observations.Add("photo.reference");
            observations.Add("flatlay.reference");
        }
        if (composer.Video.IsValid && composer.IsReferenceEditVideo) observations.Add("video.reference");
        // The last studio page seen may add its own flags, even when another page is showing.
        _guideStudio?.ObserveGuidance(observations);
        if (_guideModels?.Selected != null) observations.Add("models.selected");
        return observations;
    }

    private void RenderGuidedTour()
    {
        // Nothing renders before load, while the pane is hidden, or during rehearsal.
        if (!_guideLoaded || GuidePane.Visibility != Visibility.Visible) return;
        EnsureGuideScope();
        if (_guideRehearsal) return;
        if (_guideSession == null)
        {
            // The center is redrawn only when the page or product-photo mode changes.
            var centerKey = "center|" + GuideDestination + "|" + ViewModel.Composer.IsProductPhoto;
            if (_guideRenderKey != centerKey)
            {
                _guideRenderKey = centerKey;
                RenderGuideCenter();
            }
            return;
        }
        // A step counts as in scope when the tour has no current step or its destination is the
        // page showing now.
        var inScope = _guideSession.CurrentStep == null || GuideStepDestination == GuideDestination;
        var observations = GuideObservations();
        if (_guideSession.Definition.SkipWhenSatisfied
            && observations.Contains("account.signed-in"))
        {
            _guideSession.SkipSatisfied(observations);
            // When skipping finishes the tour, the view returns to the center.
            if (_guideSession.Progress.Completed) { OpenGuidedHelp(); return; }
        }
        // The shot-settings summary is gathered only for the style tour's settings step on a
        // studio page.
        string? setupSummary = inScope
            && _guideSession.Definition.Id == "style"
            && _guideSession.CurrentStep?.Id == "settings"
            && ContentFrame.Content is StudioPage studio
            ? studio.GuidanceShotSettingsSummary() : null;
        // Observations are sorted, so the same set always produces the same key. When the key is
        // unchanged, the timer tick does nothing.
        var key = string.Join("|", _guideSession.Definition.Id,
            _guideSession.Progress.StepIndex, _guideSession.Progress.Completed, _guidePaused,
            GuideDestination, string.Join(",", observations.Order()), _guideMessage, setupSummary);
        if (key == _guideRenderKey) return;
        _guideRenderKey = key;
        // When the user is on another page, the tip closes but the panel still shows the tour.
        if (!inScope) CloseGuideTip();
        GuidePanel.ShowTour(_guideSession, observations, inScope, _guidePaused, _guideMessage, setupSummary);
    }
}
