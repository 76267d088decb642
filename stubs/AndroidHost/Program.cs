// Stands in for the Android OS starting the app on a phone: the API stand-in, the app's start, and the device's
// screen and touch on standard output and input.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PriteTiaApi;
using StandIns;

namespace AndroidHost
{
    public static class Program
    {
        /// <summary>AndroidHost [pritetia://deep/link]: starts the app and reads the user's command lines (see Screen.Execute) until quit.</summary>
        public static int Main(string[] args)
        {
            var startedServer = !ApiServer.IsRunning();
            if (startedServer)
            {
                ApiServer.StartAsync().GetAwaiter().GetResult();
            }
            // The phone keeps its network setting (as flight mode) between runs: a mark in its data folder while offline.
            var offlineMark = Path.Combine(DeviceState.DataFolder, "offline");
            DeviceState.IsOnline = !File.Exists(offlineMark);
            DeviceState.NetworkChanged += (sender, e) =>
            {
                Directory.CreateDirectory(DeviceState.DataFolder);
                if (DeviceState.IsOnline)
                {
                    File.Delete(offlineMark);
                }
                else
                {
                    File.WriteAllText(offlineMark, "");
                }
            };
            var screen = new Screen();
            string shown = null;
            var openedShown = 0;
            var lastChange = DateTime.UtcNow;
            MainLoop.Idle += (sender, e) =>
            {
                lastChange = DateTime.UtcNow;
                var now = screen.Describe();
                if (now != shown)
                {
                    shown = now;
                    Console.WriteLine(now + Environment.NewLine);
                }
                foreach (var opened in DeviceState.Opened.Skip(openedShown).ToList())
                {
                    openedShown++;
                    Console.WriteLine("opened: " + opened + Environment.NewLine);
                }
                if (AndroidOS.AppClosed)
                {
                    Console.WriteLine("(the app closed)");
                    MainLoop.Quit();
                }
            };
            // Dialogs and opened links change the screen from any thread: redraw on the loop.
            DeviceState.ScreenChanged += (sender, e) => MainLoop.Post(() => { });

            AndroidOS.Start(typeof(PriteTia.Droid.MainApplication).Assembly, args.FirstOrDefault());
            new Thread(() =>
            {
                string line;
                // The user reads the screen before each touch: a line runs once the app has been still for a second.
                while (WaitStill(() => lastChange) && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    WaitStill(() => lastChange);
                    MainLoop.Post(() =>
                    {
                        var answer = screen.Execute(line);
                        if (answer != null)
                        {
                            Console.WriteLine("> " + answer + Environment.NewLine);
                        }
                    });
                    Thread.Sleep(50);
                }
                WaitStill(() => lastChange);
                MainLoop.Quit();
            }) { IsBackground = true }.Start();

            MainLoop.Run();
            if (startedServer)
            {
                ApiServer.StopAsync().GetAwaiter().GetResult();
            }
            return MainLoop.Crashes.Count == 0 ? 0 : 1;
        }

        private static bool WaitStill(Func<DateTime> lastChange)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow - lastChange() < TimeSpan.FromSeconds(1) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
