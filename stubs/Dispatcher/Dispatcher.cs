// Stand-in for System.Windows.Threading.Dispatcher (WPF's WindowsBase): Mono's WindowsBase does not run the
// members the project calls, so this replacement holds just those. Work queued on a dispatcher runs on the
// thread that created it, through that thread's WinForms message loop (Application.Run or DoEvents), as
// WindowsBase does on Windows through the thread's message queue.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        ApplicationIdle = 2,
        Normal = 9
    }

    public class DispatcherUnhandledExceptionEventArgs : EventArgs
    {
        internal DispatcherUnhandledExceptionEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e);

    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher _current;

        private readonly Control _pump = new Control();
        // Queued work, highest priority first, in the order it was queued within one priority.
        private readonly SortedDictionary<DispatcherPriority, Queue<KeyValuePair<Delegate, object[]>>> _queues =
            new SortedDictionary<DispatcherPriority, Queue<KeyValuePair<Delegate, object[]>>>(
                Comparer<DispatcherPriority>.Create((a, b) => b.CompareTo(a)));

        private Dispatcher()
        {
            Thread = Thread.CurrentThread;
            IntPtr handle = _pump.Handle; // binds the pump to this thread's message queue
        }

        public static Dispatcher CurrentDispatcher
        {
            get { return _current ?? (_current = new Dispatcher()); }
        }

        public Thread Thread { get; private set; }

        public event DispatcherUnhandledExceptionEventHandler UnhandledException;

        public void BeginInvoke(Delegate method, params object[] args)
        {
            BeginInvoke(method, DispatcherPriority.Normal, args);
        }

        public void BeginInvoke(DispatcherPriority priority, Delegate method)
        {
            BeginInvoke(method, priority);
        }

        public void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            lock (_queues)
            {
                Queue<KeyValuePair<Delegate, object[]>> queue;
                if (!_queues.TryGetValue(priority, out queue))
                    _queues[priority] = queue = new Queue<KeyValuePair<Delegate, object[]>>();
                queue.Enqueue(new KeyValuePair<Delegate, object[]>(method, args));
            }
            _pump.BeginInvoke(new MethodInvoker(_RunNext));
        }

        public void Invoke(DispatcherPriority priority, Delegate method)
        {
            Invoke(method);
        }

        /// <summary>Runs the work on the dispatcher's thread and waits for it.</summary>
        public void Invoke(Delegate method, params object[] args)
        {
            if (Thread == Thread.CurrentThread)
                method.DynamicInvoke(args);
            else
                _pump.Invoke(method, args);
        }

        private void _RunNext()
        {
            KeyValuePair<Delegate, object[]> work;
            lock (_queues)
            {
                if (_queues.Count == 0)
                    return;
                var first = _queues.GetEnumerator();
                first.MoveNext();
                work = first.Current.Value.Dequeue();
                if (first.Current.Value.Count == 0)
                    _queues.Remove(first.Current.Key);
            }
            try
            {
                work.Key.DynamicInvoke(work.Value);
            }
            catch (Exception e)
            {
                Exception error = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                var args = new DispatcherUnhandledExceptionEventArgs(error);
                if (UnhandledException != null)
                    UnhandledException(this, args);
                if (!args.Handled)
                    throw;
            }
        }
    }
}
