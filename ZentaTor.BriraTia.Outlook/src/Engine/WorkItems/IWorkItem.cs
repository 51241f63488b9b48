namespace ZentaTor.BriraTia.Outlook.Engine.WorkItems
{
    using ZentaTor.BriraTia.Model.Error;

    public interface IWorkItem
    {
        /// <summary>
        /// Called by the running thread of the work item queue.
        /// Callee must call one of the other methods to sigal the end of thier
        /// work in an asynchronous way.
        /// </summary> 
        void WorkDone();
        /// <summary>
        /// Records the error so that GetLastError can return it after Wait ends.
        /// </summary>
        void WorkDoneWithError(PhoneStarModelException error);
        void WorkCancelled();

        /// <summary>
        /// Used by the calling thread to synchronously wait for the woi to signal.
        /// </summary>
        bool Wait(System.TimeSpan time_out);
        /// <summary>
        /// Runs on the queue thread and must end by calling WorkDone, WorkDoneWithError or
        /// WorkCancelled, or waiters stay blocked until they time out.
        /// </summary>
        void Work();
        PhoneStarModelException GetLastError();

    }
    internal delegate void DelegateWorkItemEvent(IWorkItem workitem);
}
