/*
 * Base class for work items. Work runs the subclass's work step. WorkDone or WorkDoneWithError
 * runs the done step and then signals the event that Wait blocks on. WorkCancelled records a
 * cancellation error, goes through the done path, and then runs the cancelled step.
 */
using System;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Contacts;
using System.Threading;

namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    internal abstract class WorkItemBase : IWorkItem
    {
        /// <summary>
        /// An AutoResetEvent lets one Wait through per signal. If the signal comes before anyone
        /// waits, the next Wait returns at once.
        /// </summary>
        AutoResetEvent _waitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Stays null after a plain WorkDone. It is never cleared, so a later WorkDone still
        /// reports an earlier error.
        /// </summary>
        private PhoneStarModelException _lastError = null;
        protected abstract void _DoWork();
        protected abstract void _DoWorkDone(PhoneStarModelException error);
        protected abstract void _DoWorkCancelled();

        public void WorkDone()
        {
            _DoWorkDone(_lastError);
            _waitEvent.Set();
        }
        public void WorkDoneWithError(PhoneStarModelException error)
        {
            _lastError = error;
            WorkDone();
        }
        
        /// <summary>
        /// The done step and the waiter's wake-up both happen before _DoWorkCancelled runs.
        /// </summary>
        public void WorkCancelled()
        { 
            WorkDoneWithError(new PhoneStarModelException("The work item was cancelled."));
            _DoWorkCancelled();
        }
        /// <summary>
        /// Returns false if time_out passes before the item is finished or cancelled.
        /// </summary>
        public bool Wait(TimeSpan time_out)
        {
            return _waitEvent.WaitOne(time_out);
        }
        public void Work()
        {
            _DoWork();
        }

        public PhoneStarModelException GetLastError()
        {
            return _lastError;
        }
    }
}
