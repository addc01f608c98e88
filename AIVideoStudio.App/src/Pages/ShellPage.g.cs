#pragma warning disable CS1591
#pragma warning disable CS0108
namespace AIVideoStudio.App.Pages {
    
    
    /// <summary>
    /// ShellPage
    /// </summary>
    public sealed partial class ShellPage : 
        global::Microsoft.UI.Xaml.Controls.Page, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                {
                    this.Nav = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationView>(target);
                    (this.Nav).ItemInvoked += this.OnNavItemInvoked;
                    (this.Nav).SelectionChanged += this.OnNavSelectionChanged;
                }
                break;
            case 3:
                {
                    this.SessionExpiredDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                }
                break;
            case 4:
                {
                    this.CloudLoginDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.CloudLoginDialog.PrimaryButtonClick += this.OnCloudDialogSubmit;
                }
                break;
            case 5:
                {
                    this.ChangePasswordDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.ChangePasswordDialog.PrimaryButtonClick += this.OnChangePasswordSubmit;
                }
                break;
            case 6:
                {
                    this.UserAgreementDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                }
                break;
            case 7:
                {
                    this.SubaccountAdminDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                }
                break;
            case 8:
                {
                    this.UpdateDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.UpdateDialog.PrimaryButtonClick += this.OnUpdateDialogPrimary;
                    this.UpdateDialog.SecondaryButtonClick += this.OnUpdateDialogOpenPage;
                    this.UpdateDialog.Closing += this.OnUpdateDialogClosing;
                }
                break;
            case 9:
                {
                    this.AutoUpdateDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.AutoUpdateDialog.PrimaryButtonClick += this.OnAutoUpdateDialogPrimary;
                    this.AutoUpdateDialog.Closing += this.OnAutoUpdateDialogClosing;
                }
                break;
            case 10:
                {
                    this.ReconciliationDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.ReconciliationDialog.PrimaryButtonClick += this.OnReconciliationRefresh;
                }
                break;
            case 11:
                {
                    this.TopUpDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                    this.TopUpDialog.PrimaryButtonClick += this.OnTopUpPrimaryButtonClick;
                    this.TopUpDialog.SecondaryButtonClick += this.OnTopUpQuery;
                    this.TopUpDialog.Closed += this.OnTopUpClosed;
                }
                break;
            case 12:
                {
                    this.ContactDialog = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentDialog>(target);
                }
                break;
            case 13:
                {
                    this.ContactSubtitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 14:
                {
                    this.ContactStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 15:
                {
                    this.ContactQrImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 16:
                {
                    this.ContactQrLoading = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 17:
                {
                    this.TopUpEnvText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 18:
                {
                    this.TopUpAmount = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 19:
                {
                    this.TopUpQrPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 20:
                {
                    this.TopUpStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 21:
                {
                    this.TopUpBrowserLink = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.TopUpBrowserLink).Click += this.OpenTopUpInBrowser;
                }
                break;
            case 22:
                {
                    this.TopUpQrHint = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 23:
                {
                    this.TopUpQrImage = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 24:
                {
                    this.TopUpPreset100 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPreset100).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 25:
                {
                    this.TopUpPreset500 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPreset500).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 26:
                {
                    this.TopUpPreset1000 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPreset1000).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 27:
                {
                    this.TopUpPreset2000 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPreset2000).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 28:
                {
                    this.TopUpPreset5000 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPreset5000).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 29:
                {
                    this.TopUpPresetCustom = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RadioButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.TopUpPresetCustom).Checked += this.OnTopUpPresetChanged;
                }
                break;
            case 30:
                {
                    this.RecAccountLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 31:
                {
                    this.RecSummaryLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 32:
                {
                    this.RecStatusLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 35:
                {
                    this.RecList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                }
                break;
            case 57:
                {
                    this.AutoUpdVersionLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 58:
                {
                    this.AutoUpdProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                }
                break;
            case 59:
                {
                    this.AutoUpdStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 60:
                {
                    this.AutoUpdExplain = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 61:
                {
                    this.UpdVersionLine = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 62:
                {
                    this.UpdProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                }
                break;
            case 63:
                {
                    this.UpdStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 64:
                {
                    this.UpdNotesScroll = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 65:
                {
                    this.UpdExplain = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 66:
                {
                    this.UpdNotes = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 67:
                {
                    this.AdmIntroText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 68:
                {
                    this.AdmList = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.AdmList).SelectionChanged += this.OnAdmSelectionChanged;
                }
                break;
            case 69:
                {
                    this.AdmEmptyHint = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 70:
                {
                    this.AdmStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 71:
                {
                    this.AdmEditSection = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 72:
                {
                    this.AdmRestoreSection = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 73:
                {
                    this.AdmRestoreButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmRestoreButton).Click += this.OnAdmRestore;
                }
                break;
            case 74:
                {
                    this.AdmSelectedTitle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 75:
                {
                    this.AdmRenameBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 76:
                {
                    this.AdmRenameButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmRenameButton).Click += this.OnAdmRename;
                }
                break;
            case 77:
                {
                    this.AdmQuotaBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 78:
                {
                    this.AdmQuotaButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmQuotaButton).Click += this.OnAdmSaveQuota;
                }
                break;
            case 79:
                {
                    this.AdmQianchuanBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 80:
                {
                    this.AdmQianchuanButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmQianchuanButton).Click += this.OnAdmSaveQianchuan;
                }
                break;
            case 81:
                {
                    this.AdmEmailBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 82:
                {
                    this.AdmPasswordBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 83:
                {
                    this.AdmCredentialsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmCredentialsButton).Click += this.OnAdmSaveCredentials;
                }
                break;
            case 84:
                {
                    this.AdmToggleEnabledButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmToggleEnabledButton).Click += this.OnAdmToggleEnabled;
                }
                break;
            case 85:
                {
                    this.AdmDeleteButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmDeleteButton).Click += this.OnAdmDelete;
                }
                break;
            case 86:
                {
                    this.AdmNewName = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 87:
                {
                    this.AdmNewEmail = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 88:
                {
                    this.AdmNewPassword = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 89:
                {
                    this.AdmNewQuota = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                }
                break;
            case 90:
                {
                    this.AdmCreateButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmCreateButton).Click += this.OnAdmCreate;
                }
                break;
            case 91:
                {
                    this.AdmToggleDeletedButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmToggleDeletedButton).Click += this.OnAdmToggleDeleted;
                }
                break;
            case 92:
                {
                    this.AdmRefreshButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AdmRefreshButton).Click += this.OnAdmRefresh;
                }
                break;
            case 93:
                {
                    this.UserAgreementDialogText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 94:
                {
                    this.ChangePasswordWho = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 95:
                {
                    this.PwdCurrent = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 96:
                {
                    this.PwdNew = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 97:
                {
                    this.PwdNew2 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 98:
                {
                    this.PwdStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 99:
                {
                    this.SectionLogin = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 100:
                {
                    this.SectionRegister = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 101:
                {
                    this.DlgStatus = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 102:
                {
                    this.DlgRegEmail = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 103:
                {
                    this.DlgRegPassword = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 104:
                {
                    this.DlgRegConfirm = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 105:
                {
                    this.DlgRegInvite = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 106:
                {
                    this.DlgRegAgree = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target);
                }
                break;
            case 107:
                {
                    this.DlgRegAgreementToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DlgRegAgreementToggle).Click += this.OnToggleRegistrationAgreement;
                }
                break;
            case 108:
                {
                    this.DlgRegAgreementPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 109:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element109).Click += this.OnSwitchToLogin;
                }
                break;
            case 110:
                {
                    this.DlgRegAgreementText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 111:
                {
                    this.DlgEmail = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 112:
                {
                    this.DlgPassword = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                }
                break;
            case 113:
                {
                    global::Microsoft.UI.Xaml.Controls.HyperlinkButton element113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element113).Click += this.OnSwitchToRegister;
                }
                break;
            case 117:
                {
                    this.OutputDirectoryButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.OutputDirectoryButton).Click += this.OnOpenOutput;
                }
                break;
            case 119:
                {
                    this.ContactButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ContactButton).Click += this.OnContactButtonClick;
                }
                break;
            case 120:
                {
                    this.AccountButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.AccountButton).Click += this.OnOpenCloudAccount;
                }
                break;
            case 125:
                {
                    this.ReconciliationItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    this.ReconciliationItem.Click += this.OnOpenReconciliation;
                }
                break;
            case 126:
                {
                    this.ManageAccountsItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    this.ManageAccountsItem.Click += this.OnManageSubaccounts;
                }
                break;
            case 127:
                {
                    this.AccountAccessItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    this.AccountAccessItem.Click += this.OnOpenAccountAccess;
                }
                break;
            case 128:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element128.Click += this.OnChangePassword;
                }
                break;
            case 129:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element129.Click += this.OnTopUp;
                }
                break;
            case 130:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element130.Click += this.OnRefreshAccount;
                }
                break;
            case 131:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element131.Click += this.OnShowUserAgreement;
                }
                break;
            case 132:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element132.Click += this.OnSignOut;
                }
                break;
            case 135:
                {
                    this.ContextGuideButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ContextGuideButton).Click += this.OnContextGuide;
                }
                break;
            case 136:
                {
                    this.GuideCenterButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.GuideCenterButton).Click += this.OnOpenGuide;
                }
                break;
            case 137:
                {
                    this.DouyinNavItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItem>(target);
                }
                break;
            case 138:
                {
                    this.QianchuanNavItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItem>(target);
                }
                break;
            case 139:
                {
                    this.ManageNavHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader>(target);
                }
                break;
            case 140:
                {
                    this.SubaccountsNavItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItem>(target);
                }
                break;
            case 141:
                {
                    this.OwnerTasksNavItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItem>(target);
                }
                break;
            case 142:
                {
                    this.VipNavSeparator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator>(target);
                }
                break;
            case 143:
                {
                    this.VipNavHeader = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader>(target);
                }
                break;
            case 144:
                {
                    this.PrintCenterNavItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NavigationViewItem>(target);
                }
                break;
            case 145:
                {
                    this.GuidanceHost = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.GuidanceHost).SizeChanged += this.OnGuidanceSizeChanged;
                }
                break;
            case 146:
                {
                    this.GuideInvitation = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                    this.GuideInvitation.CloseButtonClick += this.OnGuideInvitationDismissed;
                }
                break;
            case 147:
                {
                    this.GuidanceWorkspace = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 148:
                {
                    this.GuideColumn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ColumnDefinition>(target);
                }
                break;
            case 149:
                {
                    this.GuideRow = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.RowDefinition>(target);
                }
                break;
            case 150:
                {
                    this.ContentFrame = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Frame>(target);
                }
                break;
            case 151:
                {
                    this.LoginGate = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 152:
                {
                    this.GuidePane = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 153:
                {
                    this.GuidePanel = global::WinRT.CastExtensions.As<global::AIVideoStudio.App.Controls.GuidedHelpPanel>(target);
                }
                break;
            case 154:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element154 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element154).Click += this.OnLoginGateGuide;
                }
                break;
            case 155:
                {
                    this.LoginGateLoginButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.LoginGateLoginButton).Click += this.OnLoginGateLogin;
                }
                break;
            case 156:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element156).Click += this.OnLoginGateRegister;
                }
                break;
            case 157:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element157 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element157).Click += this.OnGuideInvitationStart;
                }
                break;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
#pragma warning restore CS0108
