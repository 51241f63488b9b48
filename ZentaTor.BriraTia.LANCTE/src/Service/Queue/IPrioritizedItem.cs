using System.Collections.Generic;

namespace ZentaTor.BriraTia.LANCTE.Service.Queue
{
    /// <summary>
    /// Defines a shared interface for CTE items. i.e. CTE work requests
    /// stored in the core telephony asynchronous queue.
    /// </summary>
    public interface IPrioritizedItem
    {
        /// <summary>
        /// Represents the priority assigned to a work unit
        /// </summary>
        int Priority
        {
            // Work items in the queue are ordered by this value.
            get;
        }
    }
}
