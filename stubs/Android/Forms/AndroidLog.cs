// Stands in for Serilog.Sinks.Xamarin's WriteTo.AndroidLog(): events go to the device log (logcat), which here is
// standard error, or the file named by the PRITETIA_LOG environment variable.
using System;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        /// <summary>
        /// The library's AndroidLog accepts optional minimum level, output template and format
        /// provider arguments; this stub accepts none and writes every event in one fixed line
        /// format.
        /// </summary>
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration) =>
            sinkConfiguration.Sink(new LogcatSink());

        private sealed class LogcatSink : ILogEventSink
        {
            private static readonly object Gate = new object();
            private static readonly string File = Environment.GetEnvironmentVariable("PRITETIA_LOG");

            public void Emit(LogEvent logEvent)
            {
                var line = $"{logEvent.Timestamp:MM-dd HH:mm:ss.fff} {"VDIWEF"[(int)logEvent.Level]}/PriteTia: {logEvent.RenderMessage()}"
                    + (logEvent.Exception != null ? Environment.NewLine + logEvent.Exception : "");
                lock (Gate)
                {
                    if (string.IsNullOrEmpty(File))
                    {
                        Console.Error.WriteLine(line);
                    }
                    else
                    {
                        System.IO.File.AppendAllText(File, line + Environment.NewLine);
                    }
                }
            }
        }
    }
}
