// Stands in for the Android main thread's looper: one queue of actions and timers, run by whoever runs the loop
// (the host or a test). Forms' BeginInvokeOnMainThread, its timers and await continuations on the main thread
// all go through it; nothing posted here runs inline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace StandIns
{
    public static class MainLoop
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Queue = new Queue<Action>();
        private static readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> Timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private static readonly LoopContext Context = new LoopContext();
        private static readonly List<Exception> CrashList = new List<Exception>();
        private static bool _quit;

        /// <summary>The main thread: the thread that initialised Forms or last ran the loop.</summary>
        public static Thread Thread { get; internal set; } = Thread.CurrentThread;

        public static bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>Raised on the main thread each time the loop has run everything that was ready (the screen redraws then).</summary>
        public static event EventHandler Idle;

        /// <summary>Exceptions no code caught on the main thread (on a device each would crash the app).</summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (Gate)
                {
                    return CrashList.ToList();
                }
            }
        }

        /// <summary>Queues an action for the main thread (never runs it inline).</summary>
        public static void Post(Action action)
        {
            lock (Gate)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Calls callback on the main thread after interval, and again after each interval while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (Gate)
            {
                Timers.Add((DateTime.UtcNow + interval, interval, callback));
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs, on the calling thread, everything that is ready (queued actions, due timers, and what they queue); returns how many ran.</summary>
        public static int Pump()
        {
            Thread = Thread.CurrentThread;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            var count = 0;
            try
            {
                while (TryTake(out var action))
                {
                    count++;
                    Execute(action);
                }
                if (count > 0)
                {
                    Execute(() => Idle?.Invoke(null, EventArgs.Empty));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return count;
        }

        /// <summary>Runs the loop on the calling thread until done() is true (checked after each batch) or the timeout passes; true when done.</summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                Pump();
                if (done())
                {
                    return true;
                }
                if (!WaitForWork(deadline))
                {
                    Pump();
                    return done();
                }
            }
        }

        /// <summary>Runs the loop for a while (lets timers and network replies arrive).</summary>
        public static void RunFor(TimeSpan duration) => RunUntil(() => false, duration);

        /// <summary>Runs the loop on the calling thread until Quit is called.</summary>
        public static void Run()
        {
            _quit = false;
            while (!_quit)
            {
                Pump();
                if (!_quit)
                {
                    WaitForWork(DateTime.MaxValue);
                }
            }
        }

        /// <summary>Makes Run return (callable from any thread).</summary>
        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Forgets queued work, timers and crashes (between tests).</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Queue.Clear();
                Timers.Clear();
                CrashList.Clear();
            }
        }

        private static bool TryTake(out Action action)
        {
            lock (Gate)
            {
                if (Queue.Count > 0)
                {
                    action = Queue.Dequeue();
                    return true;
                }
                var now = DateTime.UtcNow;
                var index = Timers.FindIndex(t => t.Due <= now);
                if (index >= 0)
                {
                    var timer = Timers[index];
                    Timers.RemoveAt(index);
                    action = () =>
                    {
                        if (timer.Callback())
                        {
                            lock (Gate)
                            {
                                Timers.Add((DateTime.UtcNow + timer.Interval, timer.Interval, timer.Callback));
                            }
                        }
                    };
                    return true;
                }
                action = null;
                return false;
            }
        }

        // Waits until work is ready, Quit is called or the deadline passes; false at the deadline.
        private static bool WaitForWork(DateTime deadline)
        {
            lock (Gate)
            {
                while (Queue.Count == 0 && !_quit)
                {
                    var now = DateTime.UtcNow;
                    var wake = Timers.Count > 0 ? Timers.Min(t => t.Due) : DateTime.MaxValue;
                    if (wake <= now)
                    {
                        return true;
                    }
                    if (deadline <= now)
                    {
                        return false;
                    }
                    var until = wake < deadline ? wake : deadline;
                    var wait = until == DateTime.MaxValue ? Timeout.Infinite : (int)Math.Min(int.MaxValue, Math.Ceiling((until - now).TotalMilliseconds));
                    Monitor.Wait(Gate, wait);
                }
                return true;
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (global::Android.Runtime.AndroidEnvironment.Raise(e))
                {
                    return;
                }
                lock (Gate)
                {
                    CrashList.Add(e);
                }
                Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
            }
        }

        /// <summary>The main thread's synchronization context: continuations go back onto the loop.</summary>
        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                MainLoop.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
