// Stand-in for Plugin.Permissions: checks and requests answered by the device (StandIns.DeviceState.IsGranted).
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIns;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public enum Permission
    {
        Unknown,
        Camera,
        LocationWhenInUse,
        Photos,
        Storage
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }

        /// <summary>The device's name for this permission (DeviceState.Permissions key).</summary>
        internal string DeviceName => Permission == Permission.LocationWhenInUse ? "Location" : Permission.ToString();
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera) { }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base(Permission.Storage) { }
    }

    public class PhotosPermission : BasePermission
    {
        public PhotosPermission() : base(Permission.Photos) { }
    }

    public class LocationWhenInUsePermission : BasePermission
    {
        public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new DevicePermissions();
    }

    internal class DevicePermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Answer<T>();

        /// <summary>The user's answer to the system prompt is the device's setting for that permission.</summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Answer<T>();

        /// <summary>
        /// Only Granted or Denied ever come back here, because the device setting is a yes/no; the
        /// plugin can also report Unknown, Restricted or Disabled.
        /// </summary>
        private static Task<PermissionStatus> Answer<T>() where T : BasePermission, new() =>
            Task.FromResult(DeviceState.IsGranted(new T().DeviceName) ? PermissionStatus.Granted : PermissionStatus.Denied);
    }
}
