/*
 * Builds the Outlook service bundle: a service obtained from OutlookServiceFactory for the calling
 * thread's dispatcher, with email and scheduler facilities and a contact provider wrapping it,
 * returned as ServiceAndAssociatedFacilities tagged ServiceType.Outlook.
 */
using System.Windows.Threading;

using ZentaTor.BriraTia.Outlook;

using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Outlook.Email;
using ZentaTor.BriraTia.Outlook.Scheduler;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// Outlook service constructor
    /// </summary>
    public class OutlookServiceConstructor : IServiceConstructor
    {
        #region IServiceConstructor implementation
        /// <summary>
        /// The actual constructor implementation
        /// </summary>
        /// <returns></returns>
        public IServiceAndAssociatedFacilities Construct()
        {
            Dispatcher disp = Dispatcher.CurrentDispatcher;
            IServiceAndAssociatedFacilities application = null;
            IOutlookService service = OutlookServiceFactory.CreateService(disp);
            IFacility email = new OutlookEmail(service);
            IFacility scheduler = new OutlookScheduler(service);
            IContactProvider contact_provider = new OutlookContactProvider(service);

            // The array is created as FacilityByFacilityType[] but held as
            // IFacilityByFacilityType[] through array covariance. ServiceAndAssociatedFacilities
            // copies the items into its own list, so the array's element type has no further
            // effect.
            IFacilityByFacilityType[] facilities = new FacilityByFacilityType[]
                {
                    new FacilityByFacilityType(email, FacilityType.Email),
                    new FacilityByFacilityType(scheduler, FacilityType.Scheduler)
                };

            // No Licensing facility is listed, so OnlineState.OnStateEnter finds an empty set and
            // the licence check passes.
            application = new ServiceAndAssociatedFacilities(Model.Services.ServiceType.Outlook, service, facilities, contact_provider);

            return application;
        }
        #endregion
    }
}
