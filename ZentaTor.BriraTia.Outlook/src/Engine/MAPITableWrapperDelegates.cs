/*
 * Declares callbacks for table requests: one receives contacts, the other reports whether a search
 * term was applied.
 */
namespace ZentaTor.BriraTia.Outlook.Engine
{
    using ZentaTor.BriraTia.Outlook.Contacts;
    using System.Collections.Generic;

    /// <summary>
    /// Each pair holds an integer key with its contact.
    /// </summary>
    public delegate void MAPITableWrapperGetContactsDelegate(IEnumerable<KeyValuePair<int,OutlookIntermediateContact>> contacts);
    public delegate void MAPITableWrapperSearchTermDelegate(bool search_term_applied);

}
