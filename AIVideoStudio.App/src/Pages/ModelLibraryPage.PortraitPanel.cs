/*
 * Holds the AI-portrait panel's state as plain fields: its owning page, a cancellation source for
 * the panel's lifetime, cloud clients, the account session it was built for, and its widgets. The
 * handlers here read these fields and then call UpdateControls to refresh the widgets. Double-taps
 * open either the full result or the cropped head shot in a viewer.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    // The AI-portrait panel's state: ShowPortraitStudioAsync builds its controls and fills it; its
    // parts name the page owner and page.
    private sealed partial class PortraitPanel
    {
        public ModelLibraryPage owner = null!;
        public CancellationTokenSource panelLifetime = null!;
        public CloudModelPortraitClient client = null!;
        public CloudModelLibraryClient library = null!;
        /// <summary>
        /// Handlers compare this with the page's Session, and a mismatch means the account switched
        /// after the panel was built.
        /// </summary>
        public string panelSession = "";
        public string? chosen, resultPath, shownJob, avatarPath;
        public bool working, loadingResult;
        public ComboBox mode = null!, gender = null!;
        public TextBox appearance = null!, name = null!;
        public Image source = null!, output = null!, avatarOutput = null!;
        public Button pick = null!, openOutput = null!, save = null!, generate = null!, retryOutput = null!;
        public TextBlock sourceNote = null!, message = null!, avatarStatus = null!;
        public CheckBox authorized = null!;
        public StackPanel details = null!;
        public ProgressRing progress = null!;

        private ModelLibraryPage page => owner;

        private void Busy() => UpdateControls();

        internal void ShowIdle()
        {
            message.Text = "选择一张照片并确认授权后即可开始制作。";
            UpdateControls();
        }

        /// <summary>
        /// The returned task is discarded, so the tap handler never waits for the view to finish.
        /// </summary>
        internal void OnOutputDoubleTapped(object sender, DoubleTappedRoutedEventArgs e) => _ = ViewResultAsync();

        internal void OnAvatarDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            // Opens the head shot only when one has loaded, the panel is still open, and the
            // account session is unchanged.
            if (avatarPath is not null && !panelLifetime.IsCancellationRequested && panelSession == Session)
                _ = Controls.ImageViewer.ShowAsync(page.XamlRoot, avatarPath, null);
        }
    }
}
