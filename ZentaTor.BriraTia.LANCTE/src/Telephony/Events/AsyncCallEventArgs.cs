using System;

namespace ZentaTor.BriraTia.LANCTE.Telephony.Events
{
    /// <summary>
    /// The outcome of one asynchronous step, queued to the workflow queue the step waits on.
    /// </summary>
    [Serializable]
    public class AsyncCallEventArgs : EventArgs
    {
        public AsyncCallEventArgs(bool success)
        {
            this._success = success;
        }

        private readonly bool _success;

        public bool Success
        {
            get { return _success; }
        }
    }

    /// <summary>
    /// Queued by the workflow timer service when a step got no reply in time: a failed outcome.
    /// </summary>
    [Serializable]
    public class AsyncCallEventArgsTimeout : AsyncCallEventArgs
    {
        public AsyncCallEventArgsTimeout()
            : base(false)
        { }
    }
}
