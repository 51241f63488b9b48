/*
 * Counts elapsed milliseconds toward a fixed timeout. MultiTimer calls Increment once per tick and
 * resets the counter when the object is scheduled.
 */
using System;
using System.Threading;

namespace ZentaTor.BriraTia.Utils.Timers
{    
    public class TimerCounter
    {
        /// <summary>
        /// Used when the constructor gets a timeout of zero or less.
        /// </summary>
        int _timeout = 5000;


        int _timeElapsed = 0;

        public void Reset()
        {
            _timeElapsed = 0;        
        }

        public int TimeRemaining 
        { 
          get 
          {                
              return _timeout - _timeElapsed;
          } 
        }

        public int Timeout 
        { 
            get
            {                
                return _timeout;
            }
        }

        public int TimeElapsed
        {
            get
            {
                return _timeElapsed;
            }
        }

        public TimerCounter(int timeout)
        {
            if (timeout > 0)
            {
                _timeout = timeout;
            }
        }
        /// <summary>
        /// TotalMilliseconds is truncated to int.
        /// </summary>
        public TimerCounter(TimeSpan timeout) : this((int)timeout.TotalMilliseconds)
        {
            
        }

        /// <summary>
        /// Reports true on the call after elapsed time has reached the timeout, then keeps any
        /// overshoot. With timeout 250 and span 100, elapsed goes 100, 200, 300. The fourth call
        /// returns true and leaves 50.
        /// </summary>
        public bool Increment(int span)
        {
            bool Result = false;
            
            Result = _timeElapsed >= _timeout;
            
            lock (this)
            {
                _timeElapsed = Result ? _timeElapsed - _timeout : _timeElapsed + span;
            }

            return Result;
        }
    }
}
