using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Model.Facilities
{
    public interface IScheduler : IFacility
    {
        /// <summary>
        /// Schedules a call to each contact on the given number at the given time.
        /// </summary>
        void Schedule(IEnumerable<KeyValuePair<IContact, IPhoneNumberContactEntry>> contacts, DateTime time, string subject, string body);
    }
}
