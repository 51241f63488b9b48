/*
 * Produces two on/off signals for UI indicators from a repeating timer callback. The blink state
 * stays on for seven callbacks and goes off for one, and the flash state flips on every callback.
 * The single shared instance registers itself with MultiTimer when it is constructed and registers
 * again on every Timeout call. Each new state is posted through the dispatcher given to
 * MainThreadDispatcher, so no event is raised until a dispatcher has been set.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Utils.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace ZentaTor.BriraTia.Utils.BLFManager
{
    public sealed class BLFManager : ITimeoutable
    {
        #region Singleton support
        // Singleton.
        private static readonly BLFManager _instance = new BLFManager();

        public static BLFManager Instance { get { return _instance; } }
        #endregion
        #region Private varibles

        private bool _blinkBLFState;

        private bool _flashBLFState;
        #endregion
        #region Public properties
        /// <summary>
        /// Timeout registers again with MultiTimer on every call rather than relying on repeated
        /// firing.
        /// </summary>
        public bool IsOneShot
        {
            get { return true; }
        }

        public Dispatcher MainThreadDispatcher
        {
            set { _dispatcher = value; }
        }
        public void Timeout(object state)
        {
            MultiTimer.Instance.ScheduleObject(this, new TimerCounter(TimeSpan.FromMilliseconds(100)));
            // Trace starting from off with _counter at 0. The first call turns blink on without
            // touching _counter, because the && short-circuits. The next six calls increment
            // _counter from 0 to 6 and stay on. The eighth call sees 6, turns blink off and resets
            // _counter to 0. Blink is therefore on for seven calls out of every eight.
            if (_blinkBLFState && _counter++ >= 6)
            {
                _blinkBLFState = false;
                if (_dispatcher != null)
                    _dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (m_blink != null)
                            m_blink(this, new BLFManagerEventArgs(_blinkBLFState));
                    }));
                _counter = 0;
            }
            else
            {
                _blinkBLFState = true;
                if (_dispatcher != null)
                    _dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (m_blink != null)
                            m_blink(this, new BLFManagerEventArgs(_blinkBLFState));
                    }));
            }
            // Flash alternates on every call, so it completes one on/off cycle every two calls.
            _flashBLFState = !_flashBLFState;
            if (_dispatcher != null)
                _dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    if (m_flash != null)
                        m_flash(this, new BLFManagerEventArgs(_flashBLFState));
                }));
        }
        #endregion

        public object State { get { return null;} }
#region Private construction
        private Dispatcher _dispatcher;
        private int _counter;

        /// <summary>
        /// The first callback is requested at 200 ms; later ones use the 100 ms interval set in
        /// Timeout.
        /// </summary>
        private BLFManager()
        {
            MultiTimer.Instance.ScheduleObject(this, new TimerCounter(TimeSpan.FromMilliseconds(200)));
        }
#endregion
#region Event handlers
		private EventHandler<BLFManagerEventArgs> m_blink;

		public event EventHandler<BLFManagerEventArgs> BlinkTick {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_blink = (EventHandler<BLFManagerEventArgs>)Delegate.Combine (m_blink, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_blink = (EventHandler<BLFManagerEventArgs>)Delegate.Remove (m_blink, value);
			}
		}

		private EventHandler<BLFManagerEventArgs> m_flash;

		public event EventHandler<BLFManagerEventArgs> FlashTick {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_flash = (EventHandler<BLFManagerEventArgs>)Delegate.Combine (m_flash, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_flash = (EventHandler<BLFManagerEventArgs>)Delegate.Remove (m_flash, value);
			}
		}

#endregion
    }
    /// <summary>
    /// Carries the new on/off state of the blink or flash signal to handlers.
    /// </summary>
    public class BLFManagerEventArgs : System.EventArgs
    {
        private bool _on;
        public bool On
        {
            get
            {
                return _on;
            }
        }
        public BLFManagerEventArgs(bool on)
        {
            _on = on;
        }
    }
}
