/*
 * An email facility that starts a message addressed to the given entries.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Model.Facilities
{
    public interface IEmail : IFacility
    {
        void InitiateMessage(IEnumerable<IEmailContactEntry> contacts);
    }
}
