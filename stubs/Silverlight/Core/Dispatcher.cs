// Stand-in for Silverlight's UI-thread dispatcher (System.Windows.Threading): one queue that any
// thread posts to and that the host (or a test) pumps on the UI thread, DispatcherTimer on that
// queue, and a SynchronizationContext so BackgroundWorker and WebClient report back through it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        static readonly Dispatcher current = new Dispatcher();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        Thread uiThread;
        int outstanding;

        internal static Dispatcher Current
        {
            get { return current; }
        }

        internal static TimeSpan Now
        {
            get { return clock.Elapsed; }
        }

        /// <summary>
        /// Before Attach has run, no thread counts as the UI thread here, so every caller passes.
        /// Silverlight's CheckAccess is true only on the dispatcher's own thread.
        /// </summary>
        public bool CheckAccess()
        {
            return uiThread == null || uiThread == Thread.CurrentThread;
        }

        /// <summary>
        /// Queued work runs only while Pump is called, one action per RunOne, whereas Silverlight
        /// drains the queue from its own message loop. The returned operation is empty and is not
        /// tied to the queued action.
        /// </summary>
        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Makes the calling thread the UI thread, with this queue as its synchronization context.</summary>
        internal void Attach()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
        }

        /// <summary>Drops all queued work and timers (a new start).</summary>
        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
                timers.Clear();
            }
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (queue)
                if (!timers.Contains(timer))
                    timers.Add(timer);
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (queue)
                timers.Remove(timer);
        }

        internal void OperationStarted()
        {
            Interlocked.Increment(ref outstanding);
        }

        internal void OperationCompleted()
        {
            lock (queue)
            {
                Interlocked.Decrement(ref outstanding);
                Monitor.PulseAll(queue);
            }
        }

        bool RunOne()
        {
            Action a = null;
            lock (queue)
            {
                if (queue.Count > 0)
                    a = queue.Dequeue();
                else
                {
                    var now = Now;
                    foreach (var t in timers)
                        if (t.Due <= now)
                        {
                            var timer = t;
                            timer.Due = now + timer.Interval;
                            a = timer.RaiseTick;
                            break;
                        }
                }
            }
            if (a == null)
                return false;
            a();
            return true;
        }

        /// <summary>
        /// Runs queued work and due timers on the calling (UI) thread for the given time, and at
        /// least until the queue is empty and no background operation (worker, download) is
        /// pending; gives up on pending operations after a minute.
        /// </summary>
        internal void Pump(TimeSpan time)
        {
            var end = Now + time;
            var limit = Now + TimeSpan.FromMinutes(1);
            while (true)
            {
                if (RunOne())
                    continue;
                var now = Now;
                if (now >= end && (Volatile.Read(ref outstanding) == 0 || now >= limit))
                    return;
                lock (queue)
                    if (queue.Count == 0)
                        Monitor.Wait(queue, 5);
            }
        }

        class DispatcherSynchronizationContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (dispatcher.CheckAccess())
                    d(state);
                else
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        dispatcher.BeginInvoke(() =>
                        {
                            d(state);
                            done.Set();
                        });
                        done.Wait();
                    }
                }
            }

            public override void OperationStarted() { dispatcher.OperationStarted(); }

            public override void OperationCompleted() { dispatcher.OperationCompleted(); }

            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        /// <summary>
        /// A started timer ticks only while Pump runs, at most one due timer per RunOne and only
        /// once the queue is empty. Silverlight raises ticks from its own message loop.
        /// </summary>
        public void Start()
        {
            Due = Dispatcher.Now + Interval;
            IsEnabled = true;
            Dispatcher.Current.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            if (IsEnabled && Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
