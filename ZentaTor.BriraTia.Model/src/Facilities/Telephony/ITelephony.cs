/*
 * Marker of telephony facilities; it adds nothing to IFacility.
 */
namespace ZentaTor.BriraTia.Model.Facilities.Telephony
{
    public interface ITelephony : IFacility
    {
    }
}
