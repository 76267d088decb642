// Stand-in for Plugin.Media: the camera and the gallery hand back a copy of the device's photo (StandIns.DeviceState.PhotoPath)
// in the app's data folder; no photo means the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using StandIns;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public bool SaveMetaData { get; set; } = true;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public bool SaveMetaData { get; set; } = true;
        public bool SaveToAlbum { get; set; }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(string permission) : base(permission + " permission(s) are required.") { }
    }

    public class MediaFile
    {
        public MediaFile(string path, string albumPath)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new DeviceMedia();
    }

    internal class DeviceMedia : IMedia
    {
        /// <summary>
        /// This is fixed at true, whereas Plugin.Media reports whether the device actually has a
        /// camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!DeviceState.IsGranted("Camera"))
            {
                // The exception is thrown straight from the call rather than through the returned
                // task, which is how Plugin.Media's async method surfaces it.
                throw new MediaPermissionException("Camera");
            }
            DeviceState.RecordOpened("camera");
            // PhotoSize, MaxWidthHeight and SaveMetaData are ignored, and the photo is copied as
            // is, while Plugin.Media resizes the photo to match those options.
            var file = Copy(Path.Combine("Pictures", options.Directory ?? string.Empty), "IMG_");
            return Task.FromResult(file == null ? null : new MediaFile(file, options.SaveToAlbum ? file : null));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            DeviceState.RecordOpened("gallery");
            var file = Copy("temp", "PICK_");
            return Task.FromResult(file == null ? null : new MediaFile(file, null));
        }

        /// <summary>Copies the device's photo into the app's data folder; null when there is none (the user cancelled).</summary>
        private static string Copy(string folder, string prefix)
        {
            var source = DeviceState.PhotoPath;
            if (source == null)
            {
                return null;
            }
            var directory = Path.Combine(DeviceState.DataFolder, folder);
            Directory.CreateDirectory(directory);
            var target = Path.Combine(directory, prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(source));
            File.Copy(source, target, true);
            return target;
        }
    }
}
