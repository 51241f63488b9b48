/*
 * Builds a contact's context menu. After the base presenter fills its items, OnPopulateMenu adds a
 * "manage" group with these items: a prime toggle, association split and rename (only for
 * associations), edit, and removal. Labels and the enabled state are decided once, when the menu
 * is populated, while each click handler re-reads Contact and Model when it runs. Every handler
 * except edit wraps its work in try/catch and passes failures to LogError instead of letting them
 * escape the menu event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class OrganizingContactContextMenuPresenter : ContactContextMenuPresenter
    {
        public OrganizingContactContextMenuPresenter(IPhoneStarHost model, IContact contact)
            : base(model, contact)
        {
        }

        /// <summary>
        /// Records a UI failure in the application log as an Error entry at Low detail level in the
        /// UI category; the click handlers' catch blocks route their exceptions through it.
        /// </summary>
        private static void LogError(string message)
        {
            InTouchApplicationLog.WriteEntry(message, LogDetailLevel.Low, InTouchLogCategory.UI, InTouchEventIdOperation.UIException, EventLogEntryType.Error);
        }

        protected override void OnPopulateMenu()
        {
            // The base presenter populates its items first; the manage group is added afterwards.
            base.OnPopulateMenu();

            MenuGroup manage_actions_context_group = Menu.Groups.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_ManageContact"], "manage");

            string prime_contact_context_label;
            // A negative PrimeSortIndex means the contact is not prime, so the label offers to
            // make it prime; an index of zero or above offers to make it normal.
            if (Contact.PrimeSortIndex < 0)
            {
                prime_contact_context_label = LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_MakeContactPrime"];
            }
            else
            {
                prime_contact_context_label = LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_MakeContactNormal"];
            }

            manage_actions_context_group.Add(prime_contact_context_label, null, delegate(object sender, EventArgs e)
            {
                try
                {
                    // The index is read again at click time rather than relying on the label
                    // chosen earlier: a negative index becomes 1, and any index of zero or more,
                    // for example 3, becomes -1.
                    if (Contact.PrimeSortIndex < 0)
                    {
                        Contact.PrimeSortIndex = 1;
                    }
                    else
                    {
                        Contact.PrimeSortIndex = -1;
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex.ToString());
                }
            });

            // Split and rename are offered only when the root provider reports the contact as an
            // association.
            if (Model.RootContactProvider.IsAssociation(Contact))
            {
                manage_actions_context_group.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_SplitContactAssociation"], null, delegate(object sender, EventArgs e)
                {
                    try
                    {
                        Model.RootContactProvider.DeleteAssociations(
                            Contact as IAmalgamatedContact);
                    }
                    catch (Exception ex)
                    {
                        LogError("Split up amalgamated contact click: " + ex.ToString());
                    }
                });

                manage_actions_context_group.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_RenameContactAssociation"], null, delegate(object sender, EventArgs e)
                {
                    try
                    {
                        Controls.Contacts.RenameContactAssociationForm form = new Controls.Contacts.RenameContactAssociationForm();
                        form.Contact = Contact;
                        // The new name is applied only when the dialog closes with OK; cancelling
                        // leaves the association unchanged.
                        if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            Model.RootContactProvider.SetAmalgamationName(
                                Contact as IAmalgamatedContact, form.NewName);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError("Rename amalgamated contact click: " + ex.ToString());
                    }
                });
            }

            bool is_edit_enabled = Contact.IsEditable;
            bool is_edit_contact_enabled = false;
            try
            {
                // True when at least one child contact is editable. With none, Where yields an
                // empty sequence and Aggregate throws, which the empty catch turns into false; a
                // failure while reading Contacts also leaves it false.
                is_edit_contact_enabled = Contact.Contacts.Where(c => c.IsEditable).Select(c => true).Aggregate(
                    delegate(bool c1, bool c2){ return c1 || c2;});
            }
            catch
            {
            }

            string edit_contact_label = LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_EditContact"];
            // Edit is enabled if the contact itself or any of its children is editable; otherwise
            // the item is still shown, but disabled.
            if (is_edit_enabled || is_edit_contact_enabled)
            {
                EditContactAction edit_action = new EditContactAction(Contact);
                manage_actions_context_group.Add(edit_contact_label, null, 
                    delegate(object s, EventArgs e) { edit_action.Invoke(); });
            }
            else
            {
                manage_actions_context_group.Add(edit_contact_label).Enabled = false;
            }

            manage_actions_context_group.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_RemoveContactFromInTouch"], null,
                delegate(object sender, EventArgs e)
                {
                    try
                    {
                        List<IContact> contacts_remove = new List<IContact>();
                        // A contact with children removes each child; a contact with no children
                        // removes just itself.
                        if (Contact.Contacts.Count() > 0)
                        {
                            contacts_remove.AddRange(Contact.Contacts.Select(c => (IContact)c));
                        }
                        else
                        {
                            contacts_remove.Add(Contact);
                        }

                        foreach (IContact c in contacts_remove)
                        {
                            // Each contact is excluded from every directory, across all child
                            // providers, that currently includes it, and that directory is saved
                            // right after the exclusion. An exception stops the loops, so any
                            // exclusions saved before it stay in place.
                            foreach (IContactProvider p in Model.RootContactProvider.ChildProviders)
                            {
                                foreach (IContactDirectory d in p.ContactDirectories)
                                {
                                    if (d.IsIncluded(c))
                                    {
                                        d.Exclude(c);
                                        d.SaveIncludedContacts();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError("Remove contact(s) click: " + ex.ToString());
                    }
                });

        }
    }
}
