/*
 * Scheduling facility backed by the Outlook service. It accepts only phone number entries while
 * the service is available, and turns each requested contact and number pair into one reminder
 * through that service. The constructor requires the service, and when given null it logs and then
 * throws.
 */
using System;
using System.Collections.Generic;

using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities;

using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.LogUtils;

using ZentaTor.BriraTia.Outlook.Service;

using ZentaTor.Localization;

using System.Diagnostics;

using OutlookInterop = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.BriraTia.Outlook.Scheduler
{
    public class OutlookScheduler : IOutlookScheduler
    {
        private IOutlookService _OutlookService;

        /// <summary>
        /// True only when the entry is a phone number entry and the service reports Available; any
        /// other entry type or status gives false.
        /// </summary>
        public bool Consumes(IContactEntry contact_entry)
        {
            return (contact_entry is IPhoneNumberContactEntry) && Service.Status == ServiceAvailabilityStatus.Available;
        }

        public IThirdPartyService Service
        {
            get { return _OutlookService; }
        }

        public void Schedule(IEnumerable<KeyValuePair<IContact, IPhoneNumberContactEntry>> contacts, DateTime date, string subject, string body)
        {
            string subjet;
            foreach (KeyValuePair<IContact, IPhoneNumberContactEntry> p in contacts )
            {
                // The subject starts from the localized default format, filled with the contact's
                // display name and dialable number. A non-empty caller subject is added after ':
                // ', while a null or empty one leaves the default alone.
                subjet = string.Format(LanguageManager.Instance.CurrentLanguage["Scheduler_DefaultSubject"], p.Key.Name.DisplayName, p.Value.DialablePhoneNumber);
                if( !string.IsNullOrEmpty(subject) )
                {
                    subjet = subjet + ": " + subject;
                }
                _OutlookService.CreateReminder(date, p.Key, p.Value, subjet);
            }
        }

        public OutlookScheduler(IOutlookService parentService)
        {
            if (parentService != null)
            {
                _OutlookService = parentService;
            }
            else
            {
                ApplicationLog<OutlookLogCategories>.WriteEntry("Attempt to instantiate OutlookScheduler facility passing null", LogDetailLevel.Debug, OutlookLogCategories.OutlookGeneral, OutlookLogEventIDs.BadProgramming, EventLogEntryType.Error);
                throw new PhoneStarModelException("Attempt to instantiate OutlookScheduler facility passing null");
            }
        }
    }
}
