/*
 * Contracts for timed work: an error callback and a timeout target with state.
 */
using System;

namespace ZentaTor.BriraTia.Utils.Timers
{
    public interface ITimeoutErrorHandler
    {
        void OnError(Exception error);
    }

    public interface ITimeoutable
    {
        void Timeout(object state);
        bool IsOneShot { get; }
        object State { get; }
    }
}
