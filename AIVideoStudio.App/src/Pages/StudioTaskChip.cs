/*
 * Wraps a job view model as a bindable chip. The constructor captures the id, a shortened title
 * and the image count once. Status text and brush are recomputed by Refresh and raise
 * PropertyChanged, so bound UI updates. Selection switches between two static brush pairs. Because
 * ChipBackground and ChipBorderBrush are computed, the IsSelected setter raises their
 * notifications as well.
 */
using System;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Storage;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed class StudioTaskChip : INotifyPropertyChanged
{
    /// <summary>
    /// Title and Meta are fixed here. Only the status follows later changes to the job, through
    /// Refresh.
    /// </summary>
    public StudioTaskChip(JobItemViewModel job)
    {
        JobId = job.Id;
        Title = CompactTitle(job.Title);
        // Meta is the record's image generation count followed by a fixed suffix.
        Meta = $"{job.Record.ImageGenerationCount} 张";
        // Backing fields are assigned directly, so no change events fire during construction.
        _statusText = StatusFor(job);
        _statusBrush = BrushFor(job.StatusTone);
    }

    public string JobId { get; }
    public string Title { get; }
    public string Meta { get; }

    private string _statusText;
    public string StatusText
    {
        get => _statusText;
        private set
        {
            if (_statusText == value) return;
            _statusText = value;
            OnPropertyChanged();
        }
    }

    private SolidColorBrush _statusBrush;
    public SolidColorBrush StatusBrush
    {
        get => _statusBrush;
        private set
        {
            // A reference check is enough because BrushFor only returns shared static instances.
            // An unchanged tone yields the same object and raises no event.
            if (ReferenceEquals(_statusBrush, value)) return;
            _statusBrush = value;
            OnPropertyChanged();
        }
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged();
            // ChipBackground and ChipBorderBrush have no setters of their own. Without these
            // raises, bound chips would keep their old colors after selection changes.
            OnPropertyChanged(nameof(ChipBackground));
            OnPropertyChanged(nameof(ChipBorderBrush));
        }
    }

    public SolidColorBrush ChipBackground => IsSelected ? SelectedBackground : NormalBackground;

    public SolidColorBrush ChipBorderBrush => IsSelected ? SelectedBorder : NormalBorder;

    /// <summary>
    /// Each setter skips its event when the value is unchanged, so calling this repeatedly with an
    /// unchanged job is quiet.
    /// </summary>
    public void Refresh(JobItemViewModel job)
    {
        StatusText = StatusFor(job);
        StatusBrush = BrushFor(job.StatusTone);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private static string StatusFor(JobItemViewModel job)
    {
        // Completed jobs show a fixed label instead of StatusDisplay. Every other status uses the
        // view model's text.
        return job.Record.Status == JobStatus.Completed ? "成功" : job.StatusDisplay;
    }

    /// <summary>
    /// The prefix is removed only on an ordinal match at the very start. For example, the prefix
    /// followed by "A" becomes "A". Any other title is returned unchanged.
    /// </summary>
    private static string CompactTitle(string title)
    {
        const string prefix = "拍摄 · ";
        return title.StartsWith(prefix, StringComparison.Ordinal)
            ? title[prefix.Length..]
            : title;
    }

    private static SolidColorBrush BrushFor(JobStatusTone tone)
    {
        // Any tone not listed here falls back to the neutral brush.
        return tone switch
        {
            JobStatusTone.Busy => BusyBrush,
            JobStatusTone.Ok => OkBrush,
            JobStatusTone.Warn => WarnBrush,
            JobStatusTone.Danger => DangerBrush,
            _ => NeutralBrush
        };
    }

    /// <summary>
    /// The three-byte overload is fully opaque. The four-byte overload takes alpha first.
    /// </summary>
    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromArgb(255, r, g, b));
    private static SolidColorBrush Brush(byte a, byte r, byte g, byte b) => new(Color.FromArgb(a, r, g, b));

    private static readonly SolidColorBrush BusyBrush = Brush(156, 141, 246);
    private static readonly SolidColorBrush OkBrush = Brush(111, 211, 155);
    private static readonly SolidColorBrush WarnBrush = Brush(240, 180, 94);
    private static readonly SolidColorBrush DangerBrush = Brush(255, 122, 122);
    private static readonly SolidColorBrush NeutralBrush = Brush(154, 163, 178);
    private static readonly SolidColorBrush NormalBackground = Brush(20, 255, 255, 255);
    private static readonly SolidColorBrush NormalBorder = Brush(46, 255, 255, 255);
    /// <summary>
    /// The selected colors reuse the busy brush's RGB at lower alpha.
    /// </summary>
    private static readonly SolidColorBrush SelectedBackground = Brush(46, 156, 141, 246);
    private static readonly SolidColorBrush SelectedBorder = Brush(153, 156, 141, 246);
}
