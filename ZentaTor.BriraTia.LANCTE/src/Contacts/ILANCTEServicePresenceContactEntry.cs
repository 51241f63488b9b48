using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{
    /// <summary>
    /// The presence entry on the user's own LANCTE contact: the presence of the user's extension
    /// together with the LANCTE service's API state and availability.
    /// </summary>
    public interface ILANCTEServicePresenceContactEntry : ILANCTEPresenceContactEntry, IServicePresenceContactEntry
    {
    }
}
