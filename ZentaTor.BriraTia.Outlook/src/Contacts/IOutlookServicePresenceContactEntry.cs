namespace ZentaTor.BriraTia.Outlook.Contacts
{
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Model.Patterns;
    using ZentaTor.BriraTia.Outlook.Contacts.Presence;

    /// <summary>
    /// The service presence of the current Outlook user: the service's status and API state, and the
    /// user's meetings with their merged presence.
    /// </summary>
    public interface IOutlookServicePresenceContactEntry : IServicePresenceContactEntry, IAcceptsVisitor
    {
        IOutlookPresence[] Meetings { get; set; }

        OutlookPresenceEnumeration Presence { get; }
    }
}
