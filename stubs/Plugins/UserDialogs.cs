// Stand-in for Acr.UserDialogs: each dialog is a StandIns.DeviceDialog on the device's screen, awaiting the user's tap.
using System;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    /// <summary>
    /// Init does nothing in this stub, whereas the library keeps the factory so that it can find
    /// the Android activity that hosts its dialogs.
    /// </summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceUserDialogs();

        /// <summary>Android: gives the dialogs the activity on top (the device's screen shows them here).</summary>
        public static void Init(Func<object> topActivityFactory)
        {
        }
    }

    internal class DeviceUserDialogs : IUserDialogs
    {
        private readonly object _gate = new object();
        private DeviceDialog _loading;

        /// <summary>
        /// maskType is ignored here; in the library it sets how the screen behind the loading
        /// indicator is dimmed.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            var loading = new DeviceDialog("loading", title ?? "Loading", null, Array.Empty<string>());
            DeviceDialog previous;
            lock (_gate)
            {
                previous = _loading;
                _loading = loading;
            }
            if (previous != null)
            {
                DeviceState.Remove(previous);
            }
            DeviceState.Show(loading);
        }

        public void HideLoading()
        {
            DeviceDialog loading;
            lock (_gate)
            {
                loading = _loading;
                _loading = null;
            }
            if (loading != null)
            {
                DeviceState.Remove(loading);
            }
        }

        /// <summary>
        /// Alert returns nothing in this stub, whereas the library's Alert returns an IDisposable
        /// that dismisses the dialog.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null) =>
            DeviceState.Show(new DeviceDialog("alert", title, message, new[] { okText ?? "OK" }));

        /// <summary>
        /// cancelToken is ignored by every dialog in this stub, so the tasks end only when the user
        /// taps; in the library, cancelling the token closes the dialog.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            DeviceState.Show(new DeviceDialog("alert", title, message, new[] { okText ?? "OK" })).Answer;

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answer = await DeviceState.Show(new DeviceDialog("confirm", config.Title, config.Message, new[] { config.OkText, config.CancelText })).Answer;
            return answer == config.OkText;
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var all = new string[buttons.Length + 2];
            buttons.CopyTo(all, 0);
            all[buttons.Length] = destructive;
            all[buttons.Length + 1] = cancel;
            return DeviceState.Show(new DeviceDialog("actionsheet", title, null, all)).Answer;
        }
    }
}
