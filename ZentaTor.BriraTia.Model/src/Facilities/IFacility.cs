using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Model.Facilities
{
    /// <summary>
    /// Something a service can do with contact entries (call, mail, message, schedule).
    /// </summary>
    public interface IFacility
    {
        IThirdPartyService Service { get; }

        /// <summary>
        /// Whether this facility can act on the entry now.
        /// </summary>
        bool Consumes(IContactEntry contact_entry);
    }
}
