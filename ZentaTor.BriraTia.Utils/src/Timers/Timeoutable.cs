/*
 * Adapter that lets a plain delegate be scheduled on MultiTimer. It can also send the call to a
 * WPF Dispatcher or a Windows Forms Control, so the callback runs on that UI thread. Each
 * constructor stores either a ThreadStart, or a ParameterizedThreadStart with its state. It also
 * stores a one-shot flag, which defaults to true when omitted, and an optional dispatcher or
 * control. Timeout either calls the delegate directly on the timer thread or posts it with
 * BeginInvoke and returns without waiting.
 */
using System.Threading;

namespace ZentaTor.BriraTia.Utils.Timers
{
    public class Timeoutable : ITimeoutable
    {
        /// <summary>
        /// Only one of these two delegates is set by any constructor.
        /// </summary>
        ThreadStart handler;
        ParameterizedThreadStart parameterizedHandler;
        //Need to put the Control/Dispatcher
        //in here because this object is the only
        //thread safe place to do this for now.
        bool isOneShot = false;
        object state = null;

        /// <summary>
        /// Null means the delegate is called directly on the timer thread.
        /// </summary>
        object dispatcherOrControl = null;

        #region ITimeoutable Members

        bool ITimeoutable.IsOneShot
        {
            get { return isOneShot; }
        }

        /// <summary>
        /// MultiTimer passes the value of State here, so this is the stored state.
        /// </summary>
        void ITimeoutable.Timeout(object state)
        {                     
            // On direct calls, exceptions propagate to MultiTimer's error handling. Posted calls
            // fail later on the UI thread, where MultiTimer does not see them.
            if(dispatcherOrControl == null)
            {
                if (handler != null)
                {                    
                    handler();
                }
                if (parameterizedHandler != null)
                {
                    parameterizedHandler(state);
                }
            }
            else if(dispatcherOrControl is System.Windows.Threading.Dispatcher)
            {
                if (handler != null)
                {
                    ((System.Windows.Threading.Dispatcher)dispatcherOrControl).BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, handler);
                }
                // The state is passed as the delegate's single argument.
                if (parameterizedHandler != null)
                {
                    ((System.Windows.Threading.Dispatcher)dispatcherOrControl).BeginInvoke(parameterizedHandler, System.Windows.Threading.DispatcherPriority.Normal, state);
                }
            }
            else if(dispatcherOrControl is System.Windows.Forms.Control)
            {
                if (handler != null)
                {
                    ((System.Windows.Forms.Control)dispatcherOrControl).BeginInvoke(handler);
                }
                // Control.BeginInvoke throws InvalidOperationException if the control's handle has
                // not been created; MultiTimer's handler catches that.
                if (parameterizedHandler != null)
                {
                    ((System.Windows.Forms.Control)dispatcherOrControl).BeginInvoke(parameterizedHandler, new object[] { state });
                }
            }
        }

        object ITimeoutable.State
        {
            get { return state; }
        }

        #endregion

        public Timeoutable(ParameterizedThreadStart ADelegate, object AState, bool AOneShot)
        {
            parameterizedHandler = ADelegate;
            state = AState;
            isOneShot = AOneShot;
        }
        /// <summary>
        /// Omitting the flag makes the object one-shot.
        /// </summary>
        public Timeoutable(ParameterizedThreadStart ADelegate, object AState)
            : this(ADelegate, AState, true)
        {

        }

        public Timeoutable(ThreadStart ADelegate, bool AOneShot)
        {
            handler = ADelegate;
            isOneShot = AOneShot;
        }
        public Timeoutable(ThreadStart ADelegate)
            : this(ADelegate, true)
        {
        }

        /// <summary>
        /// Chaining sets the delegate, state and flag first; then the dispatcher is stored.
        /// </summary>
        public Timeoutable(System.Windows.Threading.Dispatcher AThreadDispatcher, ParameterizedThreadStart ADelegate, object AState, bool AOneShot): this(ADelegate,AState,AOneShot)
        {
            dispatcherOrControl = AThreadDispatcher;
        }
        public Timeoutable(System.Windows.Threading.Dispatcher AThreadDispatcher, ParameterizedThreadStart ADelegate, object AState) : this(ADelegate, AState, true)
        {
            dispatcherOrControl = AThreadDispatcher;
        }

        public Timeoutable(System.Windows.Threading.Dispatcher AThreadDispatcher, ThreadStart ADelegate, bool AOneShot):this(ADelegate,AOneShot)
        {
            dispatcherOrControl = AThreadDispatcher;
        }
        public Timeoutable(System.Windows.Threading.Dispatcher AThreadDispatcher, ThreadStart ADelegate) : this(ADelegate, true)
        {
            dispatcherOrControl = AThreadDispatcher;
        }
        public Timeoutable(System.Windows.Forms.Control AThreadControl, ParameterizedThreadStart ADelegate, object AState, bool AOneShot) : this(ADelegate, AState, AOneShot)
        {
            dispatcherOrControl = AThreadControl;
        }
        public Timeoutable(System.Windows.Forms.Control AThreadControl, ParameterizedThreadStart ADelegate, object AState) : this(ADelegate, AState, true)
        {
            dispatcherOrControl = AThreadControl;
        }
        public Timeoutable(System.Windows.Forms.Control AThreadControl, ThreadStart ADelegate, bool AOneShot) : this(ADelegate, AOneShot)
        {
            dispatcherOrControl = AThreadControl;
        }

        public Timeoutable(System.Windows.Forms.Control AThreadControl, ThreadStart ADelegate) : this(ADelegate, true)
        {
            dispatcherOrControl = AThreadControl;
        }
    }
}
