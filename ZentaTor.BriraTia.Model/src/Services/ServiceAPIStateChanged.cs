/*
 * Signature of ServiceAPIStateChanged, giving the service and its state before and after.
 */
namespace ZentaTor.BriraTia.Model.Services
{
    public delegate void ServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state);
}
