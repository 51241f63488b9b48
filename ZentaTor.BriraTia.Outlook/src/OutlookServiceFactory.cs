using System.Windows.Threading;

using ZentaTor.BriraTia.Outlook.Service;

namespace ZentaTor.BriraTia.Outlook
{
    /// <summary>
    /// Provides a static factory method to create an OutlookService instance.
    /// This isnt really necessary, but may become usefull 
    /// in the event a pattern needs to be implemented which allows
    /// adding new Service instances in an invariant way.
    /// </summary>
    public class OutlookServiceFactory
    {
        /// <summary>
        /// Each call creates a new service bound to the given dispatcher; nothing is cached.
        /// </summary>
        public static IOutlookService CreateService(Dispatcher mainThreadDispatcher)
        {
            return new OutlookService(mainThreadDispatcher);
        }
    }
}
