/*
 * Resolves an Outlook item (appointment, contact or mail) to an IContact from the host's root
 * contact provider, or builds an UnassociatedContact from the item's own fields when the provider
 * has no match. The constructor registers three type-specific handlers in a fixed order. Lookup
 * calls them in turn, stops at the first that recognizes the item's type, and then releases the
 * item's COM reference. Each handler first offers the item to a protected virtual hook, so a
 * subclass can supply its own result and skip the built-in lookup. Any exception that reaches
 * Lookup is logged and yields null.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.Outlook.Contacts;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public class ContactLookup
    {


        /// <summary>
        /// Shared signature of the handlers. A handler returns true when the item is of its type,
        /// even if result stays null, and returns false to let Lookup try the next handler.
        /// </summary>
        private delegate Boolean ContactLookupDelegate(Object outlook_item, out IContact result);



        /// <summary>
        /// Filled once by the constructor; its order decides which handler sees the item first.
        /// </summary>
        private List<ContactLookupDelegate> _contactLookupDelegates = new List<ContactLookupDelegate>();
        private IPhoneStarHost _model;

        /// <summary>
        /// Handles appointments. It asks the hook first, then resolves the ID extracted from the
        /// appointment. If no contact has that ID, it builds an unassociated contact named by the
        /// display name, with one phone-number entry for the direct address. It returns true for
        /// any appointment, so a failed ID extraction ends the search with a null result.
        /// </summary>
        private Boolean _processAppointmentItem(Object outlook_item, out IContact result)
        {
            {
                result = null;

                Outlook.AppointmentItem ai;

                try
                {
                    // The as cast yields null for other item types. A COM wrapper that is no
                    // longer usable can throw instead; that case is logged and treated as "not an
                    // appointment".
                    ai = outlook_item as Outlook.AppointmentItem;
                }
                catch (InvalidComObjectException e)
                {
                    InTouchApplicationLog.WriteEntry(String.Format("exception attempting to cast item as AppointmentItem '{0}'. returning null.", e),
                        LogDetailLevel.Debug,
                        InTouchLogCategory.AddIn,
                        InTouchEventIdOperation.UnknownError,
                        System.Diagnostics.EventLogEntryType.Warning);
                    ai = null;
                }

                if (ai != null)
                {
                    String UniqueId;
                    String DisplayName;
                    String DirectContactAddress;

                    // A hook that returns true has already supplied result, possibly null, and the
                    // ID lookup below is skipped.
                    if (!this.OnProcessAppointmentItem(ai, out result))
                    {
                        if (InTouchContactIDRetriever.GetContactIDFromAppointment(ai, out UniqueId, out DisplayName, out DirectContactAddress))
                        {
                            result = this.Model.RootContactProvider.GetContactByUniqueID(UniqueId);
                            if (result == null)
                            {

                                // No known contact has this ID, so an unassociated contact is
                                // built that carries the extracted ID.
                                UnassociatedContact temp_result = new UnassociatedContact(null, UniqueId);

                                temp_result.Name.Alias = DisplayName;

                                // Builds a phone-number entry for the direct address, passing
                                // temp_result as its contact.
                                PhoneNumberContactEntry temp_entry = new PhoneNumberContactEntry(temp_result, DirectContactAddress);

                                result = temp_result;


                            }
                        }

                    }

                    return true;

                }
                else
                {
                    return false;
                }

            }



        }

        /// <summary>
        /// Handles mail items with a three-step fallback. It tries the contact whose unique ID was
        /// extracted from the message, then the first search hit for the direct address, then a new
        /// unassociated contact named by the sender with one email entry. It returns true for every
        /// mail item, and result stays null if no ID could be extracted.
        /// </summary>
        private Boolean _processMailItem(Object outlook_item, out IContact result)
        {
            {
                result = null;

                Outlook.MailItem mi;

                try
                {
                    mi = outlook_item as Outlook.MailItem;
                }
                catch (InvalidComObjectException e)
                {
                    InTouchApplicationLog.WriteEntry(String.Format("exception attempting to cast item as MailItem '{0}'. returning null.", e),
                        LogDetailLevel.Debug,
                        InTouchLogCategory.AddIn,
                        InTouchEventIdOperation.UnknownError,
                        System.Diagnostics.EventLogEntryType.Warning);
                    mi = null;
                }

                if (mi != null)
                {
                    String UniqueId;
                    String DirectContactAddress;

                    if (!this.OnProcessMailItem(mi, out result))
                    {
                        if (InTouchContactIDRetriever.GetContactIDFromMailItem(mi, out UniqueId, out DirectContactAddress))
                        {
                            result = this.Model.RootContactProvider.GetContactByUniqueID(UniqueId);
                            if (result == null)
                            {
                                // Only the first hit is taken, so when several contacts match, the
                                // provider's enumeration order decides which one is used.
                                IEnumerable<IContact> contacts = this.Model.RootContactProvider.SearchForContacts(DirectContactAddress);

                                if (contacts != null)
                                {
                                    foreach (IContact c in contacts)
                                    {
                                        result = c;
                                        break;
                                    }
                                }
                            }

                            // Reached when both the ID lookup and the address search found
                            // nothing, including when the search returned null.
                            if (result == null)
                            {
                                UnassociatedContact temp_result = new UnassociatedContact(null, UniqueId);
                                temp_result.Name.Alias = mi.SenderName;
                                EmailContactEntry temp_entry = new EmailContactEntry(temp_result, DirectContactAddress);
                                result = temp_result;

                            }
                        }


                    }

                    return true;
                }
                else
                {
                    return false;
                }

            }

        }


        /// <summary>
        /// Handles contact items. A non-null EntryID is looked up in the provider. Otherwise, or
        /// when nothing matches, an unassociated contact is built from the item's name, nine
        /// telephone fields, the mobile number as SMS and the three email addresses. Unlike the
        /// other two handlers, it needs no ID extraction, so it falls back even when EntryID is
        /// null.
        /// </summary>
        private Boolean _processContactItem(Object outlook_item, out IContact result)
        {
            {
                result = null;

                Outlook.ContactItem ci;

                try
                {
                    ci = outlook_item as Outlook.ContactItem;
                }
                catch (InvalidComObjectException e)
                {
                    InTouchApplicationLog.WriteEntry(String.Format("exception attempting to cast item as ContactItem '{0}'. returning null.", e),
                        LogDetailLevel.Debug,
                        InTouchLogCategory.AddIn,
                        InTouchEventIdOperation.UnknownError,
                        System.Diagnostics.EventLogEntryType.Warning);
                    ci = null;
                }

                if (ci != null)
                {
                    if (!this.OnProcessContactItem(ci, out result))
                    {
                        // A null EntryID skips the provider lookup and leaves result null, so the
                        // item's fields are copied below.
                        if (ci.EntryID != null)
                        {
                            result = this.Model.RootContactProvider.GetContactByUniqueID(ci.EntryID);
                        }
                        if (result == null)
                        {
                            // The new contact keeps the item's EntryID, which may be null here.
                            UnassociatedContact temp_result = new UnassociatedContact(null, ci.EntryID);

                            temp_result.Name.FirstName = ci.FirstName;
                            temp_result.Name.Surname = ci.LastName;


                            // Each dictionary maps an Outlook field kind to its value. The keys
                            // added below are all distinct, so Add cannot throw on a duplicate.
                            Dictionary<OutlookPhoneType, String> phones = new Dictionary<OutlookPhoneType, String>();
                            Dictionary<OutlookSMSType, String> smses = new Dictionary<OutlookSMSType, String>();
                            Dictionary<OutlookEmailType, String> emails = new Dictionary<OutlookEmailType, String>();


                            phones.Add(OutlookPhoneType.ASSISTANT_TELEPHONE_NUMBER, ci.AssistantTelephoneNumber);
                            phones.Add(OutlookPhoneType.BUSINESS_TELEPHONE_NUMBER, ci.BusinessTelephoneNumber);
                            phones.Add(OutlookPhoneType.BUSINESS2_TELEPHONE_NUMBER, ci.Business2TelephoneNumber);
                            phones.Add(OutlookPhoneType.CAR_TELEPHONE_NUMBER, ci.CarTelephoneNumber);
                            phones.Add(OutlookPhoneType.COMPANY_MAIN_PHONE_NUMBER, ci.CompanyMainTelephoneNumber);
                            phones.Add(OutlookPhoneType.HOME_TELEPHONE_NUMBER, ci.HomeTelephoneNumber);
                            phones.Add(OutlookPhoneType.HOME2_TELEPHONE_NUMBER, ci.Home2TelephoneNumber);
                            phones.Add(OutlookPhoneType.OTHER_TELEPHONE_NUMBER, ci.OtherTelephoneNumber);
                            phones.Add(OutlookPhoneType.PRIMARY_TELEPHONE_NUMBER, ci.PrimaryTelephoneNumber);

                            smses.Add(OutlookSMSType.MOBILE_TELEPHONE_NUMBER, ci.MobileTelephoneNumber);

                            emails.Add(OutlookEmailType.Email1, ci.Email1Address);
                            emails.Add(OutlookEmailType.Email2, ci.Email2Address);
                            emails.Add(OutlookEmailType.Email3, ci.Email3Address);

                            // Only non-empty values become entries. Example: a contact with just a
                            // business number, a mobile number and Email1 yields one
                            // OutlookPhoneContactEntry, one OutlookSMSContactEntry and one
                            // OutlookEmailContactEntry, each tagged with its field kind.
                            foreach (KeyValuePair<OutlookPhoneType, String> phone in phones)
                            {
                                if (!String.IsNullOrEmpty(phone.Value))
                                {
                                    OutlookPhoneContactEntry entry = new OutlookPhoneContactEntry(temp_result, phone.Value, phone.Key);
                                }
                            }

                            foreach (KeyValuePair<OutlookSMSType, String> sms in smses)
                            {
                                if (!String.IsNullOrEmpty(sms.Value))
                                {
                                    OutlookSMSContactEntry entry = new OutlookSMSContactEntry(temp_result, sms.Value, sms.Key);
                                }
                            }

                            foreach (KeyValuePair<OutlookEmailType, String> email in emails)
                            {
                                if (!String.IsNullOrEmpty(email.Value))
                                {
                                    OutlookEmailContactEntry entry = new OutlookEmailContactEntry(temp_result, email.Value, email.Key);
                                }
                            }

                            result = temp_result;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }

            }

        }


        /// <summary>
        /// Extension hook for appointments. This default declines (false, null), so the built-in
        /// lookup runs; an override that returns true makes its result final.
        /// </summary>
        protected virtual Boolean OnProcessAppointmentItem(Outlook.AppointmentItem appointment_item, out IContact result)
        {
            { result = null; return false; }

        }

        /// <summary>
        /// Extension hook for contact items; the default declines, as for appointments.
        /// </summary>
        protected virtual Boolean OnProcessContactItem(Outlook.ContactItem contact_item, out IContact result)
        {
            { result = null; return false; }

        }

        /// <summary>
        /// Extension hook for mail items; the default declines, as for appointments.
        /// </summary>
        protected virtual Boolean OnProcessMailItem(Outlook.MailItem mail_item, out IContact result)
        {
            { result = null; return false; }

        }

        /// <summary>
        /// Host given to the constructor; never null, because the constructor rejects null.
        /// </summary>
        protected IPhoneStarHost Model
        {
            get
            {
                return _model;
            }
        }



        /// <summary>
        /// Rejects a null host and registers the handlers as appointment, contact, mail; Lookup
        /// tries them in this order.
        /// </summary>
        public ContactLookup(IPhoneStarHost model)
        {
            if (model == null)
            {
                throw new NullReferenceException();
            }

            this._model = model;

            this._contactLookupDelegates.Add(new ContactLookupDelegate(this._processAppointmentItem));            
            this._contactLookupDelegates.Add(new ContactLookupDelegate(this._processContactItem));
            this._contactLookupDelegates.Add(new ContactLookupDelegate(this._processMailItem));
        }


        /// <summary>
        /// Returns the contact for an Outlook item. It returns null when no handler recognizes the
        /// item's type, when the recognizing handler found nothing, or when an exception occurred.
        /// The item's COM reference is released before a normal return, so the caller should not
        /// rely on that wrapper afterwards.
        /// </summary>
        public IContact Lookup(Object outlook_item)
        {
            try
            {
                IContact result = null;

                // result is overwritten by every handler tried, so after a full pass with no match
                // it holds the last handler's null.
                foreach (ContactLookupDelegate clFunct in _contactLookupDelegates)
                {
                    if (clFunct(outlook_item, out result) == true)
                    {
                        break;
                    }
                }
                

                try
                {
                    // A non-COM argument makes ReleaseComObject throw an ArgumentException. That
                    // is logged here, and the contact already found is still returned.
                    Marshal.ReleaseComObject(outlook_item);
                    outlook_item = null;
                }
                catch (Exception e)
                {
                    InTouchApplicationLog.WriteEntry("Exception releasing com object after looking up contact: " + e.ToString(), LogDetailLevel.Debug, InTouchLogCategory.OutlookContacts, InTouchEventIdOperation.Dispose, System.Diagnostics.EventLogEntryType.Error); 
                }


                return result;
            }
            catch (Exception e)
            {
                // Failures from the provider, the ID retriever or the hooks end up here; they are
                // logged and reported as no contact.
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Could not extract contact from an Outlook Item because of unhandled exception: " + e, LogDetailLevel.Verbose, InTouchAddinLogCategories.Misc, 0, System.Diagnostics.EventLogEntryType.Error);
                return null;
            }
        }
    }
}
