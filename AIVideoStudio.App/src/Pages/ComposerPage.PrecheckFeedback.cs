/*
 * Keeps at most one precheck feedback entry on the view model: the begin method creates it and
 * sets its first message, the message setter updates it while it exists, and dismissal returns it
 * to the view model and clears the field. A property also decides when submission locks composer
 * input.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using VirtualKey = Windows.System.VirtualKey;
using Windows.ApplicationModel;
using WinRT.Interop;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Microsoft.Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private void BeginPrecheckFeedback()
    {
        // Repeated calls keep the existing entry rather than opening a second one.
        if (_precheckFeedback is not null) return;
        _precheckFeedback = ViewModel.BeginClientShootFeedback("拍摄准备");
        SetPrecheckMessage("正在检查人物与风格参考…");
    }

    private void SetPrecheckMessage(string message)
    {
        if (_precheckFeedback is not null) _precheckFeedback.Message = message;
    }

    private void DismissPrecheckFeedback()
    {
        // Clearing the field after dismissal lets a later begin create a fresh entry.
        if (_precheckFeedback is null) return;
        ViewModel.DismissSubmissionFeedback(_precheckFeedback);
        _precheckFeedback = null;
    }

    /// <summary>
    /// Input locks only while submitting either an image task with a photo batch or a video batch.
    /// </summary>
    private bool IsComposerInputLockedBySubmission
        => ViewModel.IsSubmitting && ((ViewModel.IsImageTask && ViewModel.HasPhotoBatch) || ViewModel.IsVideoBatch);
}
