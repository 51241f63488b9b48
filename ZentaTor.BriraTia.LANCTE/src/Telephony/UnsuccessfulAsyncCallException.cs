/*
 * Parameterless exception type that adds no data or message.
 */
using System;

namespace ZentaTor.BriraTia.LANCTE.Telephony
{
    public class UnsuccessfulAsyncCallException : Exception
    {
        public UnsuccessfulAsyncCallException()
            : base()
        { }
    }
}
