using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Outlook.Email
{
    /// <summary>
    /// Opens a new Outlook mail to e-mail entries, with or without a short message.
    /// </summary>
    public interface IOutlookEmail : IEmail
    {
        void InitiateMessage(IEnumerable<IEmailContactEntry> contacts, string shortMessage);
    }
}
