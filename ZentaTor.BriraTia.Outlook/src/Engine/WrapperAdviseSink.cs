using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    /// <summary>
    /// Wrapper of the MAPIAdviseSink.
    /// </summary>
    /// This class is passed to the MAPI33's Advise function to "advise" for certain events to occur.
    /// When an event occurs the sink is triggered, with a set of information as to the event that occured.
    /// This class allows a higher order class to subscribe to the event reporting by the AdviseSink.
    /// This makes it possible for MAPIFolderWrapper consumers to listen to events that occur to the folders
    /// they in fact wrap.
    internal class WrapperAdviseSink : MAPI33.IMAPIAdviseSink
    {
        private WrapperAdviseSinkEvent _event;

        /// <summary>
        /// Exceptions from the subscriber are swallowed and Success is always returned, so a
        /// failing handler never reports an error back to MAPI and the notification is simply lost.
        /// </summary>
        public MAPI33.Error OnNotify(MAPI33.MapiNotifications.NOTIFICATION[] Notifications)
        {
            try
            {
                // With no subscriber the notification is ignored.
                if (_event != null)
                {
                    _event(Notifications);
                }
            }
            catch
            {

            }

            return MAPI33.Error.Success;
        }

        public WrapperAdviseSink(WrapperAdviseSinkEvent Event)
        {
            _event = Event;
        }
    }
}
