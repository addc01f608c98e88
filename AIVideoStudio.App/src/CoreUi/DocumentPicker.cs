using System.Runtime.InteropServices;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The classic modal open-file dialog, for code that must wait for the answer in place. It is
/// parented to the active window of the calling (UI) thread.
/// </summary>
public static class DocumentPicker
{
    private const int MaxPath = 32768;
    private const int Explorer = 0x00080000, FileMustExist = 0x00001000, PathMustExist = 0x00000800, NoChangeDir = 0x00000008;

    /// <summary>The picked file, or null when the user cancels.</summary>
    public static FileInfo? PickFile(string title, params string[] extensions)
    {
        var pattern = string.Join(';', extensions.Select(extension => "*" + extension));
        var buffer = Marshal.AllocCoTaskMem(MaxPath * 2);
        try
        {
            Marshal.WriteInt16(buffer, 0);
            var dialog = new OpenFileName
            {
                Size = Marshal.SizeOf<OpenFileName>(),
                Owner = GetActiveWindow(),
                // Pairs of "label\0pattern\0", ended by an empty pair.
                Filter = $"{pattern}\0{pattern}\0\0",
                File = buffer,
                MaxFile = MaxPath,
                Title = title,
                Flags = Explorer | FileMustExist | PathMustExist | NoChangeDir,
            };
            return GetOpenFileNameW(ref dialog) ? new FileInfo(Marshal.PtrToStringUni(buffer)!) : null;
        }
        finally
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetOpenFileNameW(ref OpenFileName dialog);

    [DllImport("user32.dll")]
    private static extern nint GetActiveWindow();

    /// <summary>OPENFILENAMEW; field order and sizes must match the native struct.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int Size;
        public nint Owner;
        public nint Instance;
        public string Filter;
        public nint CustomFilter;
        public int MaxCustomFilter;
        public int FilterIndex;
        public nint File;
        public int MaxFile;
        public nint FileTitle;
        public int MaxFileTitle;
        public string? InitialDir;
        public string Title;
        public int Flags;
        public short FileOffset;
        public short FileExtension;
        public string? DefaultExtension;
        public nint CustomData;
        public nint Hook;
        public string? TemplateName;
        public nint Reserved;
        public int ReservedInt;
        public int FlagsEx;
    }
}
