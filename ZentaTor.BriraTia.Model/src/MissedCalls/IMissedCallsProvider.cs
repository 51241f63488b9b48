using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Model.MissedCalls
{
    public interface IMissedCallsProvider
    {
        ICollection<IMissedCall> MissedCalls { get; }

        /// <summary>
        /// Each listener added here reports its missed calls into MissedCalls.
        /// </summary>
        ICollection<IMissedCallListener> MissedCallListeners { get; }

        event EventHandler<ListEventArgs<IMissedCall>> MissedCallListOperation;
    }
}
