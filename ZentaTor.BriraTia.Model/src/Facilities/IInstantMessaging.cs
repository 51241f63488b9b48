/*
 * An instant-messaging facility that starts a message to the given instant-messaging entries.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Model.Facilities
{
    public interface IInstantMessaging : IFacility
    {
        void InitiateMessage(IEnumerable<IIMContactEntry> contacts);
    }
}
