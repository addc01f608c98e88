using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The own-voice library list (.7's RefreshAsync): what the dialog holds for it.
public sealed partial class ComposerPage
{
    private sealed partial class VoiceLibraryContext
    {
        public CloudVideoWorkflowClient client = null!;
        public CancellationTokenSource lifetime = null!;
        public ComboBox list = null!;
        public string owner = "";
        public string? previous;
        public bool closed;
        public bool configured;
        public string unavailableReason = "";
        public int? previewCent;

        // A refresh belongs to the account the dialog opened under; the subaccount and account tokens both count.
        internal bool IsCurrent() => owner == Services.Settings.CloudSubaccountToken + "|" + Services.Settings.CloudAccountToken;

        // The voice chosen before the list was reloaded, by its text, while it is still offered.
        internal bool MatchesPrevious(ComboBoxItem item) => item.IsEnabled && item.Content?.ToString() == previous;
    }
}
