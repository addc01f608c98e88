using System.Runtime.InteropServices;

namespace AIVideoStudio.App.Platform;

/// <summary>The shell's common file dialog (CLSID_FileOpenDialog); cast to its IFileOpenDialog interface.</summary>
[ComImport]
[Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
internal class FileOpenDialogCom
{
}
