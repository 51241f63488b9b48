/*
 * An exception type for host failures that carries only a message.
 */
namespace ZentaTor.BriraTia.Host
{
    using System;

    public class HostError : Exception
    {
        public HostError(string message)
            :
            base(message)
        {
        }
    }
}
