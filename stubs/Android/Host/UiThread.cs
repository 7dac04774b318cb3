// Stand-in for the Android main thread (Looper): one UI thread with a message queue and a SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("Device")]

namespace Android.Host
{
    /// <summary>
    /// Runs posted work one item at a time on its own thread; a layout pass runs whenever the queue
    /// empties. Exceptions thrown by posted work are kept in Crashes.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        internal static UiThread Main;

        // The UI thread's execution context carries this marker, and it flows to the threads, pool
        // work and timer callbacks that UI code starts; its handler counts those while they run.
        private static readonly AsyncLocal<UiThread> StartedBy = new AsyncLocal<UiThread>(StartedByChanged);
        private int backgroundWork;

        internal readonly List<Exception> Crashes = new List<Exception>();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private bool busy;
        private bool dirty;
        private long processed;

        internal UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>
        /// Called when the queue empties after work has run.
        /// </summary>
        internal Action Idle { get; set; }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>
        /// True while work that UI code handed to another thread (a sync's server calls, say) still runs.
        /// </summary>
        internal bool BackgroundWorkRunning => Volatile.Read(ref backgroundWork) > 0;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        internal void Enqueue(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; its exception is rethrown here.
        /// </summary>
        internal void Run(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw new AggregateException(error);
            }
        }

        /// <summary>
        /// Waits until no work has been queued or run for quietMillis, or until maxMillis pass.
        /// Returns false on the time-out.
        /// </summary>
        internal bool WaitIdle(int quietMillis, int maxMillis)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMillis);
            while (DateTime.UtcNow < end)
            {
                long before;
                lock (queue)
                {
                    before = processed;
                    if (queue.Count > 0 || busy || dirty)
                    {
                        Monitor.Wait(queue, 10);
                        continue;
                    }
                }

                Thread.Sleep(quietMillis);
                lock (queue)
                {
                    if (processed == before && queue.Count == 0 && !busy && !dirty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static void StartedByChanged(AsyncLocalValueChangedArgs<UiThread> change)
        {
            // Long-lived helpers of the runtime (its timer thread), like the UI thread itself, are background
            // threads outside the pool.
            var current = Thread.CurrentThread;
            if (!change.ThreadContextChanged || (current.IsBackground && !current.IsThreadPoolThread))
            {
                return;
            }

            if (change.PreviousValue == null && change.CurrentValue != null)
            {
                Interlocked.Increment(ref change.CurrentValue.backgroundWork);
            }
            else if (change.PreviousValue != null && change.CurrentValue == null)
            {
                Interlocked.Decrement(ref change.PreviousValue.backgroundWork);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            StartedBy.Value = this;
            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    while (queue.Count == 0 && !dirty)
                    {
                        busy = false;
                        Monitor.PulseAll(queue);
                        Monitor.Wait(queue);
                    }

                    busy = true;
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                        processed++;
                        dirty = true;
                    }
                    else
                    {
                        dirty = false;
                        next = Idle;
                    }
                }

                try
                {
                    next?.Invoke();
                }
                catch (Exception e)
                {
                    lock (Crashes)
                    {
                        Crashes.Add(e);
                    }

                    Console.Error.WriteLine($"E/AndroidRuntime: FATAL EXCEPTION: main{System.Environment.NewLine}{e}");
                }
            }
        }
    }
}
