/*
 * Builds the Skype service bundle: one Skype service on the calling thread's dispatcher, with
 * instant-messaging and telephony facilities and a contact provider that share it, returned as
 * ServiceAndAssociatedFacilities tagged ServiceType.Skype.
 */
using System.Windows.Threading;
using ZentaTor.BriraTia.Skype;
using ZentaTor.BriraTia.Skype.IM;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Skype.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Skype.Telephony;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// Implementation of the service constructor for Skype service
    /// </summary>
    public class SkypeServiceConstructor : IServiceConstructor
    {
        #region IServiceConstructor implementation
        /// <summary>
        /// The actual constructor implementation
        /// </summary>
        /// <returns>Application handle</returns>
        public IServiceAndAssociatedFacilities Construct()
        {
            Dispatcher disp = Dispatcher.CurrentDispatcher;
            IServiceAndAssociatedFacilities application = null;
            ISkypeService service = new SkypeServiceImplementation(disp);
            IFacility instant_messaging = new SkypeInstantMessaging(service);
            IFacility telephony = new SkypeTelephony(service);
            IContactProvider contact_provider = new SkypeContactProvider(service);

            // Instant messaging comes first here, unlike in the MSN bundle, and
            // GetFacilityByFacilityType returns entries in this order. GetFacilityByClrType finds
            // each facility only by its exact runtime type, not by a base or interface type.
            IFacilityByFacilityType[] facilities = new IFacilityByFacilityType[]
                {
                    new FacilityByFacilityType(instant_messaging, FacilityType.InstantMessaging),
                    new FacilityByFacilityType(telephony, FacilityType.Telephony)
                };

            // The bundle constructor throws only when service, facilities and contact provider are
            // all null.
            application = new ServiceAndAssociatedFacilities(Model.Services.ServiceType.Skype, service, facilities, contact_provider);

            return application;
        }
        #endregion
    }
}
