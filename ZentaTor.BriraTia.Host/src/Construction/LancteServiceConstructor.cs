/*
 * Builds the LANCTE service bundle: a service bound to the calling thread's dispatcher, plus a
 * telephony facility and a contact provider that both wrap it, tagged ServiceType.LANCTE.
 */
using System.Windows.Threading;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.LANCTE.Contacts;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// LANCTE service constructor
    /// </summary>
    public class LancteServiceConstructor : IServiceConstructor
    {
        #region Interface implementation
        /// <summary>
        /// Constructor implementation
        /// </summary>
        /// <returns></returns>
        public IServiceAndAssociatedFacilities Construct()
        {
            IServiceAndAssociatedFacilities application = null;
            // CurrentDispatcher belongs to the thread that calls Construct; in the node tree, that
            // call comes from the node base constructor.
            Dispatcher disp = Dispatcher.CurrentDispatcher;
            LancteService service = new LancteService(disp);
            LANCTETelephonyFacility telephony = new LANCTETelephonyFacility(service);
            LANCTEContactProvider contact_provider = new LANCTEContactProvider(service);
            contact_provider.MyContactFacility = telephony;

            // Only telephony is listed; the contact provider is passed separately.
            // LancteDependencyNode finds this entry by its exact runtime type,
            // LANCTETelephonyFacility.
            IFacilityByFacilityType[] facilities = new IFacilityByFacilityType[]
                {
                    new FacilityByFacilityType(telephony, FacilityType.Telephony)
                };

            application = new ServiceAndAssociatedFacilities(Model.Services.ServiceType.LANCTE, service, facilities, contact_provider);

            return application;
        }
        #endregion

    }
}
