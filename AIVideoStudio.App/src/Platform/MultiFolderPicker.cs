/*
 * Shows the Windows shell open dialog in folder-picking, multi-select mode over an owner window
 * and returns the full paths of the chosen folders. The private COM interfaces below declare the
 * dialog and its item array so the shell object can be called directly. Cancelling returns an
 * empty list, while any other failing result or invalid selection throws. Each COM object and each
 * shell-allocated name buffer is released in a finally block, so nothing leaks when validation
 * throws partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// Windows multi-folder workbench import through the modal shell folder dialog.
/// </summary>
internal static partial class MultiFolderPicker
{
    /// <summary>
    /// Show returns this result when the user closes the dialog without choosing. It is treated as
    /// an empty selection rather than an error.
    /// </summary>
    private const int Cancelled = unchecked((int)0x800704C7);
    /// <summary>
    /// These flags are ORed into the dialog's existing options before it is shown.
    /// </summary>
    private const uint PickFolders = 0x00000020;
    private const uint ForceFileSystem = 0x00000040;
    private const uint AllowMultiSelect = 0x00000200;
    private const uint PathMustExist = 0x00000800;
    /// <summary>
    /// Passed to GetDisplayName to ask for a file-system path rather than a display label.
    /// </summary>
    private const uint SigdnFileSystemPath = 0x80058000;

    /// <summary>
    /// The owner handle makes the dialog modal to that window. The call blocks until the dialog
    /// closes.
    /// </summary>
    public static IReadOnlyList<string> Pick(IntPtr owner)
    {
        IFileOpenDialog? dialog = null;
        try
        {
            dialog = (IFileOpenDialog)new FileOpenDialogCom();
            // The current options are read first so the dialog's defaults are kept alongside the
            // added flags.
            dialog.GetOptions(out var options);
            dialog.SetOptions(options | PickFolders | ForceFileSystem | AllowMultiSelect | PathMustExist);
            var result = dialog.Show(owner);
            if (result == Cancelled)
            {
                return [];
            }
            // Any failing result other than cancellation becomes an exception here.
            Marshal.ThrowExceptionForHR(result);

            dialog.GetResults(out var items);
            try
            {
                items.GetCount(out var count);
                // A selection of zero or more than 100 folders is rejected as a whole rather than
                // truncated.
                if (count < 1 || count > 100)
                {
                    throw new System.InvalidOperationException("一次最多选择100个商品文件夹。");
                }
                var paths = new List<string>((int)count);
                for (uint index = 0; index < count; index++)
                {
                    items.GetItemAt(index, out var item);
                    try
                    {
                        // The shell allocates the returned string. The finally block frees it even
                        // when validation below throws.
                        item.GetDisplayName(SigdnFileSystemPath, out var pointer);
                        try
                        {
                            var path = Marshal.PtrToStringUni(pointer);
                            // One invalid item fails the entire pick: it must be a non-empty,
                            // fully qualified path to an existing directory.
                            if (string.IsNullOrWhiteSpace(path)
                                || !System.IO.Path.IsPathFullyQualified(path)
                                || !System.IO.Directory.Exists(path))
                            {
                                throw new System.InvalidOperationException("文件夹选择器返回了无效的本地路径。");
                            }
                            var attributes = System.IO.File.GetAttributes(path);
                            // Symbolic links and other reparse points are rejected instead of
                            // being followed.
                            if ((attributes & System.IO.FileAttributes.ReparsePoint) != 0)
                            {
                                throw new System.InvalidOperationException("不能选择符号链接或重解析点：" + path);
                            }
                            paths.Add(System.IO.Path.GetFullPath(path));
                        }
                        finally
                        {
                            Marshal.FreeCoTaskMem(pointer);
                        }
                    }
                    finally
                    {
                        if (Marshal.IsComObject(item))
                        {
                            Marshal.ReleaseComObject(item);
                        }
                    }
                }
                // Duplicates are compared without regard to case, so C:\A and c:\a collapse into
                // the first one seen.
                return paths.Distinct(System.StringComparer.OrdinalIgnoreCase).ToArray();
            }
            finally
            {
                if (Marshal.IsComObject(items))
                {
                    Marshal.ReleaseComObject(items);
                }
            }
        }
        finally
        {
            if (dialog is not null && Marshal.IsComObject(dialog))
            {
                Marshal.ReleaseComObject(dialog);
            }
        }
    }

    /// <summary>
    /// The members must stay in the exact slot order of the native interface, including those never
    /// called, or every call lands on the wrong method. Show uses PreserveSig so the cancel result
    /// comes back as a value instead of an exception.
    /// </summary>
    [ComImport]
    [Guid("D57C7288-D4AD-4768-BE02-9D969532D960")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFileOpenDialog
    {
        [PreserveSig] int Show(IntPtr parent);
        void SetFileTypes(uint count, IntPtr filters);
        void SetFileTypeIndex(uint index);
        void GetFileTypeIndex(out uint index);
        void Advise(IntPtr events, out uint cookie);
        void Unadvise(uint cookie);
        void SetOptions(uint options);
        void GetOptions(out uint options);
        void SetDefaultFolder(IntPtr shellItem);
        void SetFolder(IntPtr shellItem);
        void GetFolder(out IntPtr shellItem);
        void GetCurrentSelection(out IntPtr shellItem);
        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetFileName(out IntPtr name);
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
        void GetResult(out IntPtr shellItem);
        void AddPlace(IntPtr shellItem, uint placement);
        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string extension);
        void Close(int result);
        void SetClientGuid(ref Guid guid);
        void ClearClientData();
        void SetFilter(IntPtr filter);
        void GetResults(out IShellItemArray items);
        void GetSelectedItems(out IShellItemArray items);
    }

    /// <summary>
    /// The same slot-order rule applies here. Only GetDisplayName is used.
    /// </summary>
    [ComImport]
    [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItem
    {
        void BindToHandler(IntPtr context, ref Guid handler, ref Guid iid, out IntPtr result);
        void GetParent(out IShellItem parent);
        void GetDisplayName(uint nameType, out IntPtr name);
        void GetAttributes(uint mask, out uint attributes);
        void Compare(IShellItem item, uint hint, out int order);
    }

    /// <summary>
    /// The same slot-order rule applies here. Only GetCount and GetItemAt are used.
    /// </summary>
    [ComImport]
    [Guid("B63EA76D-1F85-456F-A19C-48159EFA858B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItemArray
    {
        void BindToHandler(IntPtr context, ref Guid handler, ref Guid iid, out IntPtr result);
        void GetPropertyStore(uint flags, ref Guid iid, out IntPtr result);
        void GetPropertyDescriptionList(IntPtr key, ref Guid iid, out IntPtr result);
        void GetAttributes(uint flags, uint mask, out uint attributes);
        void GetCount(out uint count);
        /// <summary>
        /// Each item returned here is released by Pick's inner finally block.
        /// </summary>
        void GetItemAt(uint index, out IShellItem item);
        void EnumItems(out IntPtr enumerator);
    }
}
