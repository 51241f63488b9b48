using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// An entry showing a service's own state on the user's contact.
    /// </summary>
    public interface IServicePresenceContactEntry : IContactEntry
    {
        ServiceAPIState APIState { get; set; }
        ServiceAvailabilityStatus Status { get; set; }
    }
}
