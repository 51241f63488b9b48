/*
 * Runs one background thread that wakes every resolution interval (100 ms for the shared
 * instance). On each tick it advances each registered object's TimerCounter and fires the objects
 * whose counter reports a timeout. ScheduleObject and UnScheduleObject change the map under
 * lock(this). The thread holds the same lock while it waits and counts, but releases it during
 * Monitor.Wait. Callbacks run on the timer thread after the lock is released, so a slow callback
 * delays later ticks without blocking scheduling. Nothing fires until Start is called. After Stop
 * the thread exits and clears every schedule.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;
using System.Security;

using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Utils.Timers
{
    public class MultiTimer
    {
        /// <summary>
        /// Optional hooks for watching the thread's life cycle, set through Diagnostics.
        /// </summary>
        public interface IMultiTimerDiagnostics
        {
            void OnTimerThreadWakeUp(long waitTime);
            void OnErrorInTimeoutEvent(Exception e);
            void OnTimerThreadStart();
            void OnTimerThreadStop();
            void OnCriticalError(Exception e);
        }



        private static readonly MultiTimer _instance = new MultiTimer(100);    


        Dictionary<ITimeoutable, TimerCounter> _objCounterMap =
                                new Dictionary<ITimeoutable, TimerCounter>();

        /// <summary>
        /// Default resolution, replaced by the constructor only when the given value is positive.
        /// </summary>
        TimeSpan _timerResolution = new TimeSpan(0, 0, 0, 0, 100);
        public static MultiTimer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True only while _threadProc is executing; set and cleared by the thread itself.
        /// </summary>
        bool _isRunning = false;
        public bool IsRunning { get { return _isRunning; } }

        /// <summary>
        /// Run request flag: Start sets it, Stop clears it, and the loop exits when it is false.
        /// </summary>
        bool _isStarted = false;

        Thread _multiTimerThread = null;
        ThreadStart _multiTimerProcCallback;

        public TimeSpan TimerResolution { get { return _timerResolution; } }

        private MultiTimer(int resolution)
        {
            if (resolution > 0)
            {
                _timerResolution = TimeSpan.FromMilliseconds((double)resolution);                
            }
            _multiTimerProcCallback = new ThreadStart(_threadProc);
        }

        void _threadProc()
        {
            _isRunning = true;
            if (_diagnostics != null)
            {
                _diagnostics.OnTimerThreadStart();
            }
            try
            {
                List<ITimeoutable> _timerObjLst = new List<ITimeoutable>();
                TimeSpan timeElapsed = new TimeSpan();
                TimeSpan cycleSpan = new TimeSpan();
                DateTime currentTime = new DateTime();
                while (_isStarted)
                {                   
                    lock (this)
                    {
                        _timerObjLst.Clear();
                        // Subtracts the time spent counting in the last cycle, so ticks stay near
                        // the resolution. With 100 ms resolution and 15 ms elapsed, it waits 85
                        // ms.
                        cycleSpan = _timerResolution - timeElapsed;
                        // If the last cycle took at least the whole resolution, the wait is
                        // skipped.
                        if (cycleSpan.Milliseconds > 0)
                        {
                            // Wait releases the lock, so ScheduleObject, UnScheduleObject and Stop
                            // can enter. Stop's PulseAll ends the wait early.
                            Monitor.Wait(this, cycleSpan);
                        }
                        currentTime = DateTime.Now;                        
                        if (_diagnostics != null)
                        {
                            // Reports the planned wait, not the time actually slept.
                            _diagnostics.OnTimerThreadWakeUp(cycleSpan.Milliseconds);
                        }
                        // After Stop, the loop exits before firing anything.
                        if (!_isStarted)
                        {
                            break;
                        }
                        if (_objCounterMap.Count > 0)
                        {
                            ITimeoutable[] objKeys = new ITimeoutable[_objCounterMap.Count];
                            int i = 0;                            

                            //We need to copy the Keys out because
                            //one-shot objects are removed from the map
                            //while we go through them, and this would
                            //upset the enumerator.
                            foreach (ITimeoutable obj in _objCounterMap.Keys)
                            {                      
                                objKeys[i++] = obj;
                            }

                            foreach(ITimeoutable obj in objKeys)
                            {                                                                
                                // Every object advances by the full resolution each tick, whatever
                                // time really passed.
                                if (_objCounterMap[obj].Increment(_timerResolution.Milliseconds))
                                {
                                    if (obj.IsOneShot)
                                    {
                                        _objCounterMap.Remove(obj);
                                    }
                                    // Collected here and fired after the lock is released.
                                    _timerObjLst.Add(obj);                                    
                                }                               
                            }
                        }
                        timeElapsed = DateTime.Now - currentTime;            
                    }
                    // The lock is not held here, so a callback can schedule or unschedule objects.
                    foreach (ITimeoutable obj in _timerObjLst)
                    {
                        try
                        {
                            obj.Timeout(obj.State);
                        }
                        catch (Exception e)
                        {                            
                            // A failing callback is logged and, if the object implements
                            // ITimeoutErrorHandler, passed to OnError. Errors from OnError are
                            // logged too, so the remaining callbacks and the thread keep running.
                            InTouchApplicationLog.WriteCriticalEntry(e.ToString());
                            ITimeoutErrorHandler eHandler = obj as ITimeoutErrorHandler;
                            if(eHandler != null)
                            {
                                try
                                {
                                    eHandler.OnError(e);
                                }
                                catch(Exception ee)
                                {
                                    InTouchApplicationLog.WriteCriticalEntry(ee.ToString());
                                }                                
                            }
                        }
                    }
                    _timerObjLst.Clear();
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the loop; the finally block then cleans up.
                _isStarted = false;
                if (_diagnostics != null)
                {
                    _diagnostics.OnCriticalError(e);
                }
                InTouchApplicationLog.WriteCriticalEntry("MultiTimer Critical Error: " + e.ToString());                
            }
            finally
            {
                _isRunning = false;
                if (_diagnostics != null)
                {
                    _diagnostics.OnTimerThreadStop();
                }
                _multiTimerThread = null;
                // Cleared on every exit, so objects must be scheduled again after a restart.
                _objCounterMap.Clear();
            }
        }
        public void Start()
        {            
            // Ignored while the thread is still running or a start is already requested. After
            // Stop, Start has no effect until the old thread has finished.
            if (!_isRunning && !_isStarted)
            {
                _isStarted = true;                
                _multiTimerThread = new Thread(_multiTimerProcCallback);
                _multiTimerThread.Name = "MultiTimer";
                _multiTimerThread.Start();
            }
          
        }

        public void Stop()
        {            
            if (_isStarted && _isRunning)
            {
                _isStarted = false;
                // Monitor requires the lock to be held when pulsing.
                lock (this)
                {
                    Monitor.PulseAll(this);
                }
            }                
        }

        public void ScheduleObject(ITimeoutable obj, TimerCounter timeout)
        {
            if (obj != null && timeout != null)
            {
                lock (this)
                {
                    // Counting restarts from zero on each schedule.
                    timeout.Reset();                    
                    // Dictionary.Add throws ArgumentException if the object is already scheduled.
                    _objCounterMap.Add(obj, timeout);
                }
            }
        }

        public void UnScheduleObject(ITimeoutable obj)
        {
            if (obj != null)
            {
                lock (this)
                {
                    try
                    {
                        _objCounterMap.Remove(obj);
                    }
                    catch { }
                }
            }
        }        

        IMultiTimerDiagnostics _diagnostics = null;
        public IMultiTimerDiagnostics Diagnostics
        {
            set
            {
                _diagnostics = value;
            }
        }
        /// <summary>
        /// Read without the lock.
        /// </summary>
        public int ObjectCount
        {
            get
            {
                return _objCounterMap.Count;
            }
        }       
    }
}
