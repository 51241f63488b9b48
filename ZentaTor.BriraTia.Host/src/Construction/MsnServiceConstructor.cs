/*
 * Builds the MSN service bundle: one MSN service on the calling thread's dispatcher, with
 * telephony and instant-messaging facilities and a contact provider that all wrap that same
 * service, returned as ServiceAndAssociatedFacilities tagged ServiceType.MSN.
 */
using System.Windows.Threading;
using Microsoft.Win32;

using ZentaTor.BriraTia.MSN;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.MSN.Telephony;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.MSN.IM;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// Implementation of the service constructor for MSN application
    /// </summary>
    public class MsnServiceConstructor : IServiceConstructor
    {
        #region IServiceConstructor implementation
        /// <summary>
        /// The actual constructor
        /// </summary>
        /// <returns>The MSN service and its associated facilities</returns>
        public IServiceAndAssociatedFacilities Construct()
        {
            // CurrentDispatcher belongs to the thread running Construct; in the node tree, that is
            // the thread constructing MsnDependencyNode.
            Dispatcher disp = Dispatcher.CurrentDispatcher;
            IServiceAndAssociatedFacilities application = null;
          
            IMSNService service = new MSNServiceImplementation(disp);
            IFacility telephony = new MSNTelephony(service);
            IFacility instant_messaging = new MSNInstantMessaging(service);
            IContactProvider contact_provider = new MSNContactProvider(service);
            // The bundle copies this array into its list in order. GetFacilityByClrType returns
            // the first exact runtime-type match, and GetFacilityByFacilityType returns matches in
            // order, so both see telephony before instant messaging.
            IFacilityByFacilityType[] facilities = new IFacilityByFacilityType[]
                {
                    new FacilityByFacilityType(telephony, FacilityType.Telephony),
                    new FacilityByFacilityType(instant_messaging, FacilityType.InstantMessaging)
                };

            application = new ServiceAndAssociatedFacilities(Model.Services.ServiceType.MSN, service, facilities, contact_provider);
            return application;
        }
        #endregion
    }
}
