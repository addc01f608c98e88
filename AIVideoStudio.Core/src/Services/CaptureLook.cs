namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a shot is photographed: with a camera or with a phone. The older names that some callers
/// use (Editorial, Natural, FrontPhone, DocumentaryPhone, BackPhone) stand for the same looks.
/// </summary>
public enum CaptureLook
{
    CameraStudio,
    CameraEditorial,
    CameraFilm,
    PhoneSelfie,
    PhoneInfluencer,
    PhoneSnapshot,
    Editorial = CameraEditorial,
    Natural = CameraEditorial,
    FrontPhone = PhoneSelfie,
    DocumentaryPhone = PhoneInfluencer,
    BackPhone = PhoneSnapshot,
}
