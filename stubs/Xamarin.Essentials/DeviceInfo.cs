// Stand-in for Xamarin.Essentials DeviceInfo, DevicePlatform, DeviceIdiom and VersionTracking: an Android phone
// running this app's version.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        /// <summary>
        /// Only Android and iOS exist here; the real struct also has UWP, tvOS and others.
        /// </summary>
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "Unknown";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;

        private DeviceIdiom(string name) => _name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "Unknown";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed as an Android phone; the real DeviceInfo reports the running device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        /// <summary>The OS version (Android 13).</summary>
        public static string VersionString => "13";
        public static string Model => "Stand-in phone";
    }

    public static class VersionTracking
    {
        /// <summary>The installed app's version: that of the app's Android head (else its shared library, else the entry assembly).</summary>
        private static Version AppVersion =>
            (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "PriteTia.Droid")
             ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "PriteTia")
             ?? Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0);

        public static string CurrentVersion => AppVersion.ToString(3);
        /// <summary>
        /// The assembly version's revision, 0 when unset (-1); real VersionTracking gives the
        /// platform's build number.
        /// </summary>
        public static string CurrentBuild => Math.Max(AppVersion.Revision, 0).ToString();
    }
}
