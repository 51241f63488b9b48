/*
 * Email facility that passes message requests to the Outlook service it was built with.
 * InitiateMessage copies the contacts into an array and hands them, with an optional short
 * message, to the service's CreateEmail. Consumes reports whether a given contact can be emailed
 * through this facility at the moment.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Outlook.Service;
using MAPI33;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;

namespace ZentaTor.BriraTia.Outlook.Email
{
    public class OutlookEmail : IOutlookEmail
    {
        IOutlookService _OutlookService;

        public void InitiateMessage( IEnumerable<IEmailContactEntry> contacts)
        {
            // The overload without a message passes an empty string as the short message.
            InitiateMessage(contacts, "");
        }

        public void InitiateMessage(IEnumerable<IEmailContactEntry> contacts, string shortMessage)
        {
            // The enumerable is read once so the service receives a fixed array. A null sequence
            // makes the List constructor throw ArgumentNullException.
            List<IEmailContactEntry> contacts_list =
                new List<IEmailContactEntry>(contacts);
            _OutlookService.CreateEmail(contacts_list.ToArray(), shortMessage);
        }

        #region IFacility Members

        /// <summary>
        /// The service that is providing email.
        /// </summary>
        public IThirdPartyService Service
        {
            get 
            {
                return _OutlookService;
            }
        }

        /// <summary>
        /// Returns true if the service is operational and the contact
        /// is email.
        /// </summary>
        /// <param name="contact_entry"></param>
        /// <returns></returns>
        public bool Consumes(IContactEntry contact_entry)
        {
            // Both conditions must hold. Non-email contacts are refused even while the service is
            // available, and every contact is refused while it is not.
            return
                contact_entry is IEmailContactEntry &&
                Service.Status == ServiceAvailabilityStatus.Available;
        }

        #endregion

        /// <summary>
        /// Constructor. Should only be used by services.
        /// </summary>
        public OutlookEmail(IOutlookService parentService)
        {
            // Null is logged as a programming error and then rejected, so _OutlookService is never
            // null after construction.
            if (parentService == null)
            {
                ApplicationLog<OutlookLogCategories>.WriteEntry(
                    "Attempt to instantiate OutlookEmail facility passing null",
                    LogDetailLevel.Normal,
                    OutlookLogCategories.Feature,
                    OutlookLogEventIDs.BadProgramming,
                    EventLogEntryType.Error);
                throw new PhoneStarModelException("Attempt to instantiate OutlookEmail facility passing null");
            }

            _OutlookService = parentService;
        }
    }
}
