using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LANCTE.Telephony;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{
    /// <summary>
    /// The contact provider of the LANCTE service; the user's own contact is built from the
    /// extensions of MyContactFacility.
    /// </summary>
    public interface ILANCTEContactProvider : IContactProvider
    {
        LANCTETelephonyFacility MyContactFacility { get; set; }
    }
}
