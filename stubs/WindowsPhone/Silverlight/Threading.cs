// Stand-in for Silverlight's UI thread (System.Windows.Threading): one real thread with a work queue, and DispatcherTimer ticking on it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// The phone's UI thread: one background thread, created on first use, running queued work in order.
    /// BeginInvoke queues; Invoke (for the host and tests) runs synchronously on the thread and rethrows.
    /// An exception from queued work is written to stderr and raised as Application.Current.UnhandledException; the thread keeps running.
    /// </summary>
    public sealed class Dispatcher
    {
        private static readonly object creationLock = new object();
        private static Dispatcher ui;

        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private bool ended;

        private Dispatcher()
        {
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "UI thread";
            thread.Start();
        }

        internal static Dispatcher UI
        {
            get
            {
                lock (creationLock)
                {
                    if (ui == null)
                    {
                        ui = new Dispatcher();
                    }
                    return ui;
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            Enqueue(delegate
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    Report(ex);
                }
            });
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }
            return BeginInvoke(delegate { InvokeDelegate(d, args); });
        }

        /// <summary>For the host and tests: runs the action on the UI thread (inline when already on it) and waits; its exception is rethrown.</summary>
        public void Invoke(Action a)
        {
            Invoke<object>(delegate
            {
                a();
                return null;
            });
        }

        /// <summary>For the host and tests: runs the function on the UI thread (inline when already on it) and returns its result; its exception is rethrown.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (CheckAccess())
            {
                return f();
            }
            if (ended)
            {
                throw new InvalidOperationException("The app has ended.");
            }
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Enqueue(delegate
                {
                    try
                    {
                        result = f();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.WaitOne();
            }
            if (error != null)
            {
                error.Throw();
            }
            return result;
        }

        private static void InvokeDelegate(Delegate d, object[] args)
        {
            try
            {
                d.DynamicInvoke(args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
            }
        }

        /// <summary>For the host: the phone ends the app's process after Closing; queued and later work is dropped.</summary>
        public void Shutdown()
        {
            // Silverlight's Dispatcher has no Shutdown; after it, Enqueue drops all work, so
            // BeginInvoke returns an operation whose action never runs, and Invoke from another
            // thread throws InvalidOperationException.
            lock (queue)
            {
                ended = true;
                queue.Clear();
            }
        }

        private void Enqueue(Action work)
        {
            lock (queue)
            {
                if (ended)
                {
                    return;
                }
                queue.Enqueue(work);
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            // Work that a BackgroundWorker or an await started on this thread comes back to it, as on the phone
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            while (true)
            {
                Action work;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }
                    work = queue.Dequeue();
                }
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("UI thread: unhandled exception: " + ex);
                }
            }
        }

        private static void Report(Exception ex)
        {
            Console.Error.WriteLine("UI thread: unhandled exception: " + ex);
            Application application = Application.Current;
            if (application != null)
            {
                try
                {
                    application.RaiseUnhandledException(ex);
                }
                catch (Exception inner)
                {
                    Console.Error.WriteLine("UI thread: exception in UnhandledException handler: " + inner);
                }
            }
        }
    }

    /// <summary>
    /// The context that Run installs on the UI thread: Post queues through BeginInvoke, and Send
    /// waits through Invoke, which is a member Silverlight's Dispatcher does not have.
    /// </summary>
    internal sealed class UiContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public UiContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(delegate { d(state); });
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            dispatcher.Invoke(delegate { d(state); });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public sealed class DispatcherOperation
    {
        internal DispatcherOperation()
        {
        }
    }

    /// <summary>A timer whose Tick runs on the UI thread (a System.Threading.Timer that queues each tick, one at a time).</summary>
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();

        private readonly object gate = new object();
        private Timer timer;
        private TimeSpan interval;
        private bool enabled;
        private bool tickQueued;
        private int generation;

        public TimeSpan Interval
        {
            get { return interval; }
            set
            {
                lock (gate)
                {
                    interval = value;
                    if (enabled)
                    {
                        timer.Change(Period(), Period());
                    }
                }
            }
        }

        public bool IsEnabled
        {
            get { return enabled; }
            set
            {
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public event EventHandler Tick;

        public void Start()
        {
            lock (gate)
            {
                generation++;
                tickQueued = false;
                if (timer == null)
                {
                    timer = new Timer(OnTimer);
                }
                enabled = true;
                timer.Change(Period(), Period());
            }
            lock (running)
            {
                if (!running.Contains(this))
                {
                    running.Add(this);
                }
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                generation++;
                enabled = false;
                tickQueued = false;
                if (timer != null)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            lock (running)
            {
                running.Remove(this);
            }
        }

        private int Period()
        {
            return Math.Max(1, (int)interval.TotalMilliseconds);
        }

        private void OnTimer(object state)
        {
            int tickGeneration;
            lock (gate)
            {
                if (!enabled || tickQueued)
                {
                    return;
                }
                tickQueued = true;
                tickGeneration = generation;
            }
            Dispatcher.UI.BeginInvoke(delegate
            {
                lock (gate)
                {
                    tickQueued = false;
                    if (!enabled || tickGeneration != generation)
                    {
                        return;
                    }
                }
                EventHandler handler = Tick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }
    }
}
