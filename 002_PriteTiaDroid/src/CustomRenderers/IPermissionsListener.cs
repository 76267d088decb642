/*
 * Declares callbacks that report whether requested permissions were denied or granted.
 */
namespace PriteTia.Droid.CustomRenderers
{
    public interface IPermissionsListener
    {
        void OnPermissionsDenied();
        void OnPermissionsGranted();
    }
}
