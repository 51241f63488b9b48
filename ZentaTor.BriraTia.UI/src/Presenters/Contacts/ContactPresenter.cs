/*
 * Adds drag-and-drop association and double-click behaviour to an expandable contact presenter.
 * Dragging a contact view wraps its contact in a private holder object, and dropping it onto a
 * different contact's view opens a dialog that, on confirmation, creates an association through
 * the model's root contact provider and names it. The three drag handlers are attached in
 * OnHookViewEvents and detached in OnUnhookViewEvents. Double-clicking the view toggles entry
 * display and expansion, while double-clicking an entry runs the first available action found in a
 * fixed facility order.
 */
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Controls.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Host;
using System.Diagnostics;
using System;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	public class ContactPresenter : ExpandableContactPresenter
	{
		/// <summary>
		/// Static, so every ContactPresenter instance returns the same ControlPoolKey object.
		/// </summary>
		static object  _viewKey = new object();


		override protected object ControlPoolKey
		{
			get
			{
				return _viewKey;
			}
		}


		override protected ExpandableContactView ConstructView()
		{
			// AllowDrop must be true for the view to raise DragOver and DragDrop.
			return new ExpandableContactView() { AllowDrop = true };
		}


		override protected  ContactContextMenuPresenter ConstructContextMenuPresenterForContact()
		{
			return new UI.Presenters.Contacts.OrganizingContactContextMenuPresenter(Model, this.Contact);
		}
		override protected  EntryContextMenuPresenter ConstructContextMenuPresenterForEntry()
		{
			return new UI.Presenters.Contacts.OrganizingEntryContextMenuPresenter(Model, Contact);
		}


		override protected void OnHookViewEvents()
		{
			base.OnHookViewEvents();

			this.View.BeginDrag += new System.EventHandler(this._view_BeginDrag);
			this.View.DragDrop += new System.Windows.Forms.DragEventHandler(this._view_DragDrop);
			this.View.DragOver += new System.Windows.Forms.DragEventHandler(this._view_DragOver);
		}
		override protected void OnUnhookViewEvents()
		{
			base.OnUnhookViewEvents();

			// A new delegate still removes the handler added in OnHookViewEvents, because delegate
			// equality compares target and method.
			this.View.BeginDrag -= new System.EventHandler(this._view_BeginDrag);
			this.View.DragDrop -= new System.Windows.Forms.DragEventHandler(this._view_DragDrop);
			this.View.DragOver -= new System.Windows.Forms.DragEventHandler(this._view_DragOver);
		}


		public ExpandableContactView View
		{
			// Throws InvalidCastException if base.View holds any other view type.
			get { return (ExpandableContactView) base.View; }
		}

        public ContactPresenter(IContact contact, IPhoneStarHost model)
			: base(contact, model)
		{
		}


		void _view_BeginDrag(object sender, System.EventArgs e)
		{
			//
			//	Dragging works by setting the dataObject parameter to a wrapper around the contact. That works as long
			//	as the source and target controls are in the same process.
			//
			if (sender is ExpandableContactView && Contact != null)
			{
				((ExpandableContactView) sender).DoDragDrop(new DraggedContact(Contact), System.Windows.Forms.DragDropEffects.Copy | DragDropEffects.Link);
			}
		}

		void _view_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(DraggedContact)))
			{
				DraggedContact  draggedContact	= (DraggedContact) e.Data.GetData(typeof(DraggedContact));
				// Dropping a contact onto itself is ignored; DragOver applies the same test, so
				// the cursor matches what a drop will do.
				if (draggedContact.Contact != null  &&  !(draggedContact.Contact.Equals(Contact)))
				{
					AssociateContactsForm  ui	= new AssociateContactsForm();
					ui.DropTarget	= Contact;
					ui.DraggedSource	= draggedContact.Contact;
					// Nothing changes unless the dialog returns OK; the association is created
					// before naming because SetAmalgamationName needs the returned amalgamated
					// contact.
					if (ui.ShowDialog() == DialogResult.OK)
					{
                        IAmalgamatedContact amalgamatedContact = Model.RootContactProvider.CreateAssociation(Contact, draggedContact.Contact, ui.AssociationShouldBePrime);
                        Model.RootContactProvider.SetAmalgamationName(amalgamatedContact, ui.NewName);
					}
				}
			}
		}
		void _view_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Starts at None so foreign data, a null contact or the view's own contact all show
			// the no-drop cursor.
			e.Effect	= DragDropEffects.None;

			if (e.Data.GetDataPresent(typeof(DraggedContact)))
			{
				DraggedContact  draggedContact	= (DraggedContact) e.Data.GetData(typeof(DraggedContact));
				if (draggedContact.Contact != null  &&  !(draggedContact.Contact.Equals(Contact)))
				{
					// Only Link is accepted here, although BeginDrag offers Copy as well.
					e.Effect	= DragDropEffects.Link;
				}
			}
		}

		protected override void OnViewDoubleClicked(Point mouse_screen_coords, MouseButtons button)
		{
			base.OnViewDoubleClicked(mouse_screen_coords, button);

			if (this.View != null)
			{
				this.View.DisplayEntryViews = !this.View.DisplayEntryViews;
			}
			// IsExpanded flips even when View is null, so it can fall out of step with
			// DisplayEntryViews.
			this.IsExpanded = !this.IsExpanded;
		}


		protected override void OnEntryDoubleClicked(IContactEntry entry, Point mouse_screen_coords, MouseButtons button)
		{
			base.OnEntryDoubleClicked(entry, mouse_screen_coords, button);

			// Priority order: for an entry with no instant messaging action but one telephony
			// action, that telephony action runs and Email and Scheduler are never queried.
			FacilityType[]	possible_actions_order = new FacilityType[]
 			{
 				FacilityType.InstantMessaging, FacilityType.Telephony, FacilityType.Email, FacilityType.Scheduler,
 			};
			foreach (FacilityType facility in possible_actions_order)
			{
				var	availableActions	= Model.HelperFunctions.GetAvailableActions(entry, facility);
				if (availableActions.Count > 0)
				{
					try
					{
						ZentaTor.BriraTia.UI.Presenters.Contacts.Actions.ActionFactory.CreateAction(availableActions[0]).Invoke();
					}
					catch (System.Exception e)
					{
						// An exception from creating or invoking the action is logged and
						// swallowed; one from GetAvailableActions is outside the try and
						// propagates.
						InTouchApplicationLog.WriteCriticalEntry("Entry double-click failed because of unhandled exception: " + e, LogDetailLevel.Brief, InTouchLogCategory.GuiPresenterDataError, InTouchEventIdOperation.JabberUnreachable, EventLogEntryType.Error);
					}
					// Inside the if, so only the first facility with actions is tried, even when
					// its action threw.
					break;
				}
			}
		}


		/// <summary>
		/// Private nested type, so GetDataPresent(typeof(DraggedContact)) matches only drags
		/// started by this presenter class.
		/// </summary>
		class DraggedContact
		{
			public IContact Contact;

			public DraggedContact(IContact AContact)
			{
				Contact	= AContact;
			}
		}


	}
}
