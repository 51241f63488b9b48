/*
 * Handler for availability changes, raised only when the old and new status differ.
 */
namespace ZentaTor.BriraTia.Model.Services
{
    public delegate void ServiceAvailabilityStatusChanged(IThirdPartyService sender, ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status);
}
