namespace ZentaTor.BriraTia.Outlook.Engine.Events
{
    using System.Collections.Generic;
    using ZentaTor.BriraTia.Outlook.Contacts;
    using ZentaTor.BriraTia.Outlook.Contacts.Events;
    using MAPI33;
    using MAPI33.MapiNotifications;

    /// <summary>
    /// Defines method that will be called when a contact change event occurs.
    /// We will bundle contacts so there may be 1 or more contacts that have changed when this
    /// event is raised.
    /// </summary>
    internal delegate void ContactChangeEvent(IEnumerable<OutlookIntermediateContact> Contacts, OutlookContactChangeType ChangeType);
}
