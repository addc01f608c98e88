/*
 * Wraps one image path with its file name, an editable role and a selection flag; setting either
 * of those two raises PropertyChanged only when the value actually differs.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using System.IO;

namespace AIVideoStudio.App.Controls;

public sealed class LongVideoImageTile : INotifyPropertyChanged
{
    private bool _isSelected;
    private string _role = "待分析";

    public LongVideoImageTile(string path)
    {
        Path = path;
        FileName = System.IO.Path.GetFileName(path);
    }

    public string Path { get; }
    public string FileName { get; }
    /// <summary>
    /// Checked against the disk on each read and never announced, so bindings won't refresh if the
    /// file appears or disappears.
    /// </summary>
    public bool HasFile => System.IO.File.Exists(Path);
    public string Role
    {
        get => _role;
        // Ordinal comparison, so a case-only difference still counts as a change.
        set { if (string.Equals(_role, value, StringComparison.Ordinal)) return; _role = value; PropertyChanged?.Invoke(this, new(nameof(Role))); }
    }
    public bool IsSelected
    {
        get => _isSelected;
        set { if (_isSelected == value) return; _isSelected = value; PropertyChanged?.Invoke(this, new(nameof(IsSelected))); }
    }
    public event PropertyChangedEventHandler? PropertyChanged;
}
