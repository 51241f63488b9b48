/*
 * Wraps one LancteService.WorkItem together with the delegate that sends it, and hands the item to
 * that delegate at most once. The hand-off happens when the caller calls Resume, or when a
 * one-second timer finds the handle still unresumed, logs a critical entry and resumes it itself.
 * The invoker is taken and set to null under a lock, so a Resume and the timer racing each other
 * send the item only once. Constant handles, with id -1 or Int32.MaxValue, stand for transactions
 * that have nothing to send, and their Resume does nothing.
 */
using System;

using ZentaTor.BriraTia.Utils.Timers;
using ZentaTor.BriraTia.LogUtils;

using System.Diagnostics;

namespace ZentaTor.BriraTia.LANCTE.Service
{
	/// <summary>
	/// This class encapsulates a work item that is waiting for the result
	/// of an Avaya transaction. It allows to resume progress with the help
	/// of TransactionId.
	/// </summary>
	internal class TransactionHandle : ITransactionHandle
	{
        private class ConstTransactionHandle : ITransactionHandle
        {
            int ITransactionHandle.TransactionId
            {
                get
                {
                
                    return _transactionId;
                }
            }

            void ITransactionHandle.Resume()
            {
            }

            public ConstTransactionHandle(int transactionId)
            {
                // For example, -1 and Int32.MaxValue are accepted while 0 or 5 throw, which keeps
                // constant ids apart from the positive ids LancteService counts up with
                // Interlocked.Increment.
                if(transactionId >= 0 && transactionId < Int32.MaxValue)
                {
                    // Constant handles only use negative ids or Int32.MaxValue
                    throw new ArgumentOutOfRangeException();
                }
                _transactionId = transactionId;
            }
            private readonly int _transactionId;
        }

        int ITransactionHandle.TransactionId
        {
            get
            {
                return _workItem.TransactionId;
            }
        }

        void ITransactionHandle.Resume()
        {
            WorkItemInvoker invoker;
            // Taking the invoker and clearing it in one locked step means any later Resume,
            // whether from the caller or from the timer, finds null and sends nothing.
            lock(_invokerLock)
            {
                invoker     = _invoker;
                _invoker    = null;
            }
            if(invoker != null)
            {
                invoker(_workItem);
            }
        }
        public static ITransactionHandle FailedTransactionHandle
        {
            get
            {
                return _failedTransactionHandle;
            }
        }

        public static ITransactionHandle FinishedTransactionHandle
        {
            get
            {
                return _finishedTransactionHandle;
            }
        }

        /// <summary>
        /// Ignored and Unnecessary return the same instance as Finished, so all three report
        /// Int32.MaxValue.
        /// </summary>
        public static ITransactionHandle IgnoredTransactionHandle
        {
            get
            {
                return _finishedTransactionHandle;
            }
        }

        public static ITransactionHandle UnnecessaryTransactionHandle
        {
            get
            {
                return _finishedTransactionHandle;
            }
        }
        public TransactionHandle(
            LancteService.WorkItem  workItem,
            WorkItemInvoker         invoker
            )
		{
            if(workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }

            if(invoker == null)
            {
                throw new ArgumentNullException("invoker");
            }

            _workItem    = workItem;
            _invoker     = invoker;

            // If Resume has already run, the invoker is null and the callback does nothing.
            // Otherwise the request is sent late, after the log entry, rather than being left
            // unsent.
            MultiTimer.Instance.ScheduleObject(
                        new Timeoutable(
                           delegate() 
                            {
                                if(_invoker != null)
                                {
                                    // the transaction handle was not resumed in time!
                                    // we resume now and write a fatal error
                                    String detail  = "L9205 - Resume() not called on " + _workItem;
                       	            InTouchApplicationLog.WriteCriticalEntry(
		                    		            detail,
		                    		            LogDetailLevel.Normal,
			                    		        InTouchLogCategory.General,
			                    		        InTouchEventIdOperation.FeatureCall,
	                                            System.Diagnostics.EventLogEntryType.Error);

                                    ((ITransactionHandle)this).Resume();
                                }
                            }),
                        new TimerCounter(1000)    // one second
                        );
		}

        /// <summary>
        /// One shared instance per process, so every failed handle reports id -1.
        /// </summary>
        private static ITransactionHandle  _failedTransactionHandle   = new ConstTransactionHandle(-1);

        private static ITransactionHandle  _finishedTransactionHandle = new ConstTransactionHandle(Int32.MaxValue);
        private readonly object             _invokerLock = new object();
        private WorkItemInvoker             _invoker;
        private LancteService.WorkItem      _workItem;
	}
}
