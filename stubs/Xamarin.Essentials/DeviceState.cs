// Stand-in for the phone itself: the one place that holds the device's state (network, position, permission
// answers, camera/gallery photo, notification permission, push token), what the device opened, and the dialog
// on its screen. The AndroidHost (the screen and touch) and the tests set and read it; the stand-ins of
// Xamarin.Essentials, the plugins and Acr.UserDialogs act on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>A dialog shown on the device's screen, waiting for the user's answer.</summary>
    public class DeviceDialog
    {
        private readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DeviceDialog(string kind, string title, string message, IEnumerable<string> buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
        }

        /// <summary>alert, confirm, actionsheet, prompt, toast or loading.</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        /// <summary>The user's answer: the text of the button tapped (or the typed text of a prompt).</summary>
        public Task<string> Answer => _answer.Task;
        public bool IsAnswered => _answer.Task.IsCompleted;

        public void Respond(string answer)
        {
            DeviceState.Remove(this);
            _answer.TrySetResult(answer);
        }

        public override string ToString() =>
            $"[{Kind}] {Title} {Message} {string.Join(" ", Buttons.Select(b => "[" + b + "]"))}".Trim();
    }

    /// <summary>The device's state. Everything here is what the phone would hold or show.</summary>
    public static class DeviceState
    {
        private static readonly object Gate = new object();
        private static readonly List<DeviceDialog> OpenDialogs = new List<DeviceDialog>();
        private static readonly List<(string Text, Action Open)> Shade = new List<(string Text, Action Open)>();
        private static bool _online = true;

        /// <summary>Raised when the network goes on or off.</summary>
        public static event EventHandler NetworkChanged;
        /// <summary>Raised when something on the screen changed outside the page tree (dialogs, opened things).</summary>
        public static event EventHandler ScreenChanged;

        public static bool IsOnline
        {
            get => _online;
            set
            {
                if (_online == value)
                {
                    return;
                }
                _online = value;
                NetworkChanged?.Invoke(null, EventArgs.Empty);
                ScreenChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>The device's current position (the council's town centre unless set).</summary>
        public static double Latitude { get; set; } = -16.9186;
        public static double Longitude { get; set; } = 145.7781;
        /// <summary>Whether location services are switched on.</summary>
        public static bool LocationEnabled { get; set; } = true;

        /// <summary>Permission answers by permission name (Camera, Storage, Photos, Location...); granted unless set.</summary>
        public static Dictionary<string, bool> Permissions { get; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public static bool IsGranted(string permission) => !Permissions.TryGetValue(permission, out var granted) || granted;

        /// <summary>The image file the camera takes or the gallery returns (a copy is handed to the app); null = the user cancels.</summary>
        public static string PhotoPath { get; set; }

        public static bool NotificationsAllowed { get; set; } = true;
        private static string _pushToken = "device-push-token-1";
        /// <summary>Raised when the push service hands the device a new token (PushToken set to another value).</summary>
        public static event EventHandler PushTokenChanged;

        public static string PushToken
        {
            get => _pushToken;
            set
            {
                if (_pushToken == value)
                {
                    return;
                }
                _pushToken = value;
                PushTokenChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>Raised when a push notification arrives at the device (its data).</summary>
        public static event EventHandler<IDictionary<string, object>> PushReceived;

        /// <summary>A push notification with these data arrives at the device.</summary>
        public static void ReceivePush(IDictionary<string, object> data) => PushReceived?.Invoke(null, data);

        /// <summary>Shows a notification in the shade ("notification: text" is opened); open is what a tap on it starts.</summary>
        public static void Notify(string text, Action open)
        {
            lock (Gate)
            {
                Shade.Add((text, open));
            }
            RecordOpened("notification: " + text);
        }

        /// <summary>Taps the newest notification in the shade with this text: it leaves the shade and starts what it holds; false when none has it.</summary>
        public static bool OpenNotification(string text)
        {
            (string Text, Action Open) notification;
            lock (Gate)
            {
                notification = Shade.LastOrDefault(n => string.Equals(n.Text, text, StringComparison.OrdinalIgnoreCase));
                Shade.Remove(notification);
            }
            notification.Open?.Invoke();
            return notification.Open != null;
        }

        /// <summary>The system's light/dark setting: "Light" or "Dark".</summary>
        public static string SystemTheme { get; set; } = "Light";

        /// <summary>The app's data folder (preferences, cache); a folder under the temp path unless set.</summary>
        public static string DataFolder { get; set; } =
            Environment.GetEnvironmentVariable("PRITETIA_DATA") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pritetia-device");

        /// <summary>What the device opened outside the app: "browser: url", "call: number", "email: to", "share: text", "calendar: title", "maps: ...".</summary>
        public static List<string> Opened { get; } = new List<string>();

        public static void RecordOpened(string what)
        {
            lock (Gate)
            {
                Opened.Add(what);
            }
            ScreenChanged?.Invoke(null, EventArgs.Empty);
        }

        public static IReadOnlyList<DeviceDialog> Dialogs
        {
            get
            {
                lock (Gate)
                {
                    return OpenDialogs.ToList();
                }
            }
        }

        /// <summary>Shows a dialog on the screen; its Answer completes when the user taps one of its buttons.</summary>
        public static DeviceDialog Show(DeviceDialog dialog)
        {
            lock (Gate)
            {
                OpenDialogs.Add(dialog);
            }
            ScreenChanged?.Invoke(null, EventArgs.Empty);
            return dialog;
        }

        public static void Remove(DeviceDialog dialog)
        {
            lock (Gate)
            {
                OpenDialogs.Remove(dialog);
            }
            ScreenChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Taps a button of the top dialog that has it; false when no open dialog has that button.</summary>
        public static bool Tap(string button)
        {
            DeviceDialog dialog;
            lock (Gate)
            {
                dialog = OpenDialogs.LastOrDefault(d => d.Buttons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
            }
            if (dialog == null)
            {
                return false;
            }
            dialog.Respond(dialog.Buttons.First(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
            return true;
        }

        /// <summary>Puts the device back to its first state (tests).</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                OpenDialogs.Clear();
                Opened.Clear();
                Shade.Clear();
            }
            Permissions.Clear();
            _online = true;
            PhotoPath = null;
            NotificationsAllowed = true;
            LocationEnabled = true;
            (Latitude, Longitude) = (-16.9186, 145.7781);
            SystemTheme = "Light";
            _pushToken = "device-push-token-1";
            Xamarin.Essentials.Connectivity.Reset();
        }
    }
}
