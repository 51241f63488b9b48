/*
 * Wraps one contact entry for the UI and picks the concrete presenter for an entry through a
 * visitor. CreateNewEntryPresenter creates an EntryPresenterBuilder and hands it to the entry's
 * AcceptVisitor. The entry calls back the Visit overload for its own type, which constructs a
 * PhoneNumberEntryPresenter or a SimpleEntryPresenter. The base class then owns the view:
 * CreateView asks the subclass for a control, styles it, hooks mouse events and refreshes it, and
 * ReleaseView unhooks the events and drops the control. Mouse events are re-raised with the
 * presenter as sender.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.LANCTE.Contacts.Patterns;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;
using ZentaTor.BriraTia.MSN.Contacts.Patterns;
using ZentaTor.BriraTia.Skype.Contacts.Patterns;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	public abstract class EntryPresenterBase : IEntryPresenter
	{
		private IPhoneStarHost									_model;
		private IContactEntry									_entry;
		private IContact										_entryParentContact;
		private	UserControl										_view;

		/// <summary>
		/// A single object implements the core visitor and all four per-assembly visitor
		/// interfaces; each assembly visitor property returns this, so every entry type lands on
		/// one of these Visit overloads.
		/// </summary>
		private class EntryPresenterBuilder : IContactEntryVisitor,
											  ILANCTEAssembly_ContactEntryVisitor,
											  IOutlookAssembly_ContactEntryVisitor,
											  IMSNAssembly_ContactEntryVisitor,
											  ISkypeAssembly_ContactEntryVisitor
		{
			private IEntryPresenter								_entryPresenter;
			private IPhoneStarHost								_model;

			#region IContactEntryVisitor Members
			public void Visit(PhoneNumberContactEntry AContactEntry)
			{
				_entryPresenter = new PhoneNumberEntryPresenter(AContactEntry, _model);
			}

			public void Visit(IMContactEntry AContactEntry)
			{
				_entryPresenter = new SimpleEntryPresenter(AContactEntry, _model);
			}

			public void Visit(EmailContactEntry AContactEntry)
			{
				_entryPresenter = new SimpleEntryPresenter(AContactEntry, _model);
			}

			public IVisitor LANCTEAssemblyVisitor { get { return this; } }
			#endregion

			#region ILANCTEAssembly_ContactEntryVisitor Members
			/// <summary>
			/// Presence entries get no presenter; the empty body leaves _entryPresenter null, so
			/// CreateNewEntryPresenter returns null for them.
			/// </summary>
			public void Visit(LANCTE.Contacts.LANCTEPresenceContactEntry AContactEntry)
			{
			}
			#endregion

			#region IOutlookAssembly_ContactEntryVisitor Members
			public void Visit(Outlook.Contacts.OutlookPresenceContactEntry AContactEntry)
			{
			}

			public void Visit(Outlook.Contacts.OutlookServicePresenceContactEntry AContactEntry)
			{
			}

			public void Visit(Outlook.Contacts.OutlookEmailContactEntry AContactEntry)
			{
				_entryPresenter = new SimpleEntryPresenter(AContactEntry, _model);
			}

			public IVisitor OutlookAssemblyVisitor { get { return this; } }
			#endregion

			#region IMSNAssembly_ContactEntryVisitor Members
			public void Visit(MSN.Contacts.MSNPresenceContactEntry AContactEntry)
			{
			}

			public void Visit(MSN.Contacts.MSNServicePresenceContactEntry AContactEntry)
			{
			}

			public void Visit(MSN.Contacts.MSNContactEntry AContactEntry)
			{
				_entryPresenter = new SimpleEntryPresenter(AContactEntry, _model);
			}

			public IVisitor MSNAssemblyVisitor { get { return this; } }
			#endregion

			#region ISkypeAssembly_ContactEntryVisitor Members
			public void Visit(Skype.Contacts.SkypePresenceContactEntry AContactEntry)
			{
			}

			public void Visit(Skype.Contacts.SkypeServicePresenceContactEntry AContactEntry)
			{
			}

			public void Visit(Skype.Contacts.SkypeContactEntry AContactEntry)
			{
				_entryPresenter = new SimpleEntryPresenter(AContactEntry, _model);
			}

			public IVisitor SkypeAssemblyVisitor { get { return this; } }
			#endregion

			public EntryPresenterBuilder(IPhoneStarHost AModel)
			{
				if (AModel == null)
					throw new ArgumentNullException();

				_model = AModel;
			}

			public IEntryPresenter EntryPresenter
			{ get { return _entryPresenter; } }

			public void CreateNewEntryPresenter(IContactEntry AEntry)
			{
				// Reset so that an entry whose Visit creates nothing yields null instead of the
				// presenter from a previous call.
				_entryPresenter = null;
				((IAcceptsContactEntryVisitor)AEntry).AcceptVisitor(this);
			}
		}

		public static IEntryPresenter CreateNewEntryPresenter(IContactEntry AEntry, IPhoneStarHost AModel)
		{
			if (AModel == null)
				throw new ArgumentNullException();

			EntryPresenterBuilder builder = new EntryPresenterBuilder(AModel);
			builder.CreateNewEntryPresenter(AEntry);
			return builder.EntryPresenter;
		}

		protected EntryPresenterBase(IContactEntry AEntry, IPhoneStarHost AModel)
		{
			if (AEntry == null)
				throw new ArgumentNullException("AEntry");
			if (AModel == null)
				throw new ArgumentNullException("AModel");

			_entry					= AEntry;
			_model					= AModel;
			// The parent contact is captured once here; UpdateEntry later uses it to find the
			// current instance of this entry.
			_entryParentContact		= AEntry.ParentContact;
		}

		protected IPhoneStarHost										Model			{ get { return _model; } }

		public IContactEntry											Entry			{ get { return _entry; } }
		protected IContact												EntryParentContact
		{
			get
			{
				return _entryParentContact;
			}
		}

		#region IEntryPresenter Members
		public UserControl												View			
		{ 
			get { return _view; }
			protected set { _view = value; }
		}

		protected abstract UserControl									ViewFactoryMethod();
		public virtual void CreateView()
		{
			// Order matters: the control must exist before it is styled and hooked, and UpdateView
			// runs last so subclasses fill a fully set-up control.
			View				= ViewFactoryMethod();
			View.BackColor		= System.Drawing.Color.White;
			View.MouseClick		+= new MouseEventHandler(OnViewMouseClick);
			View.MouseDoubleClick += new MouseEventHandler(OnViewMouseDoubleClick);
			UpdateView();
		}

		/// <summary>
		/// Replaces _entry with the first entry from the parent contact's current list that Equals
		/// it, so later reads see the refreshed instance; with no parent or no match, the old entry
		/// is kept.
		/// </summary>
		public void UpdateEntry()
		{
			if (EntryParentContact != null)
			{
				List<IContactEntry> entries = Model.HelperFunctions.GetAllContactEntries(EntryParentContact);
				foreach (IContactEntry entry in entries)
				{
					if (Entry.Equals(entry))
					{
						_entry = entry;
						break;
					}
				}
			}
		}

		public virtual void UpdateView()
		{
			UpdateEntry();
		}

		public virtual void ReleaseView()
		{
			if (View != null)
			{
				// A new delegate with the same target and method compares equal, so -= removes the
				// handler added in CreateView.
				View.MouseClick			-= new MouseEventHandler(OnViewMouseClick);
				View.MouseDoubleClick	-= new MouseEventHandler(OnViewMouseDoubleClick);
				View					= null;
			}
		}

		protected virtual void OnViewMouseClick(object sender, MouseEventArgs e)
		{
			// Re-raised with the presenter as sender, so listeners get the presenter rather than
			// the control.
			if (ViewMouseClick != null)
				ViewMouseClick(this, e);
		}

		protected virtual void OnViewMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (ViewMouseDoubleClick != null)
				ViewMouseDoubleClick(this, e);
		}

		/// <summary>
		/// Returns a new empty list on each call; subclasses override it to supply their own items.
		/// </summary>
		public virtual List<MenuItemInformation> ManagementMenuItems
		{ get { return new List<MenuItemInformation>(); } }

		public event MouseEventHandler ViewMouseClick;

		public event MouseEventHandler ViewMouseDoubleClick;
		#endregion
	}
}
