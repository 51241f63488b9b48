/*
 * Edits a contact through the contact directory that accepts it, and edits every member instead
 * when the contact is an amalgamation of several. Invoke chooses the path by whether
 * Contact.Contacts yields anything and runs _editSingleContact once per contact. It then turns any
 * failures into one exception, which its own catch writes to the application log, so editing
 * errors end there instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZentaTor.BriraTia.UI.Error;
using ZentaTor.BriraTia.UI.Controls;

using ZentaTor.BriraTia.Host;

using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;

using ZentaTor.BriraTia.Skype;
using ZentaTor.BriraTia.Skype.Contacts;

using ZentaTor.BriraTia.LANCTE;



namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions
{
    public class EditContactAction : ActionBase
    {

        #region ActionBase overrides


        protected override string OnGetLocalizedActionDescription()
        {
            return "Edit";
        }


        #endregion


        #region Private methods


        /// <summary>
        /// Uses the first directory of the contact's provider whose EditsContact accepts the
        /// contact. A contact with no provider, or with no accepting directory, ends in an
        /// InTouchUiException rather than being skipped.
        /// </summary>
        private void _editSingleContact(IContact contact)
        {
            if (contact.ContactProvider != null)
            {
                IContactDirectory contateDirectory = contact.ContactProvider.ContactDirectories.Where(d => d.EditsContact(contact)).FirstOrDefault();
                if (contateDirectory != null)
                {
                    contateDirectory.EditContact(contact);
                }
                else
                {
                    throw new InTouchUiException("Could not find directory for Contact [" + contact + "] while attempting to edit it. Check your logic as it may be buggy!");
                }
            }
            else
            {
                throw new InTouchUiException("An attempt to edit a Contact [" + contact + "] which has not contact provider handled! Check your logic as it may be buggy!");
            }
        }


        #endregion




        #region Public methods


        public override void Invoke()
        {
            try
            {
                // A non-empty Contacts sequence marks an amalgamation; in that case only the
                // members are edited, and the outer contact itself is never passed to
                // _editSingleContact.
                if (Contact.Contacts.Count() > 0)
                {
                    List<string> exception_messages = new List<string>();
                    foreach (IContact amalgamated_contact in Contact.Contacts)
                    {
                        // Each member is tried on its own, so one failure does not stop the
                        // remaining members from being edited.
                        try
                        {
                            _editSingleContact(amalgamated_contact);
                        }
                        catch (Exception ex1)
                        {
                            exception_messages.Add(ex1.ToString());
                        }
                    }
                    if (exception_messages.Count > 0)
                    {
                        // Aggregate joins the collected texts with newlines and needs a non-empty
                        // list, which the count check guarantees. For example, two failures A and
                        // B give the header line, then A, then B.
                        string agregated_exception_messages =
                            "A bunch of errors happened when editing an amalgamation:\n" +
                                exception_messages.Aggregate(
                                                (s1, s2) =>
                                                {
                                                    return s1 + "\n" + s2;
                                                }
                                            );
                        throw new InTouchUiException(agregated_exception_messages);
                    }
                }
                else
                {
                    _editSingleContact(Contact);
                }
            }
            catch (Exception ex)
            {
                // Catches the aggregated exception thrown above as well as any failure from the
                // single-contact path, and records it as a critical entry.
                LogUtils.InTouchApplicationLog.WriteCriticalEntry("Could not invoke EditContactAction because of unhandled exception: " + ex, LogUtils.LogDetailLevel.Basic,
                                            LogUtils.InTouchLogCategory.UserInterface, LogUtils.InTouchEventIdOperation.ApplicationMisconfigured,
                                            System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public EditContactAction(IContact contact)
            : base(contact)
        {
            // nothing yet
        }


        #endregion
    }
}
