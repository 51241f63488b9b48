/*
 * A source the missed calls provider listens to, raising MissedCall for each missed call.
 */
using System;

namespace ZentaTor.BriraTia.Model.MissedCalls
{
    public interface IMissedCallListener
    {
        event EventHandler<MissedCallEventArgs> MissedCall;
    }
}
