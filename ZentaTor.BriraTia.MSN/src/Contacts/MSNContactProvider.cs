/*
 * Bridges an MSN service to the contact model. Contacts reported by the service become
 * UnassociatedContact objects carrying phone, SMS, sign-in and presence entries. They are merged
 * into one MsnContactDirectory pool, whose additions and removals are relayed into the provider's
 * monitored list. Initialize subscribes to the service's contact and status events and pulls the
 * full list at once if the service is already available; Uninitialize unsubscribes and clears the
 * user's own contact. That own contact holds a service presence entry, rebuilt when the service
 * comes back online and kept in step with availability, API state and the user's status.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.MSN.Contacts.Events;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;


namespace ZentaTor.BriraTia.MSN.Contacts
{
	public class MSNContactProvider : ContactProviderBase, IMSNContactProvider
	{
		/// <summary>
		/// Identifies the user's own contact, which this class builds but does not merge into the
		/// directory pool.
		/// </summary>
		private const string MyContactUniqueId = "MyContact_MSN";
		private UnassociatedContact _myContact;
		private MsnContactDirectory _contactDirectory;

		#region IContactProvider Members

		override public ContactProviderType Type
		{
			get { return ContactProviderType.cptMSN; }
		}

		override public IContact MyContact
		{
			get { return _myContact; }
		}

		/// <summary>
		/// Builds a new contact keyed by sign-in name, with the friendly name used as both alias
		/// and first name. Home and work numbers become phone entries and a mobile number becomes
		/// an SMS entry, each only if present. Every contact also gets a sign-in entry and a
		/// presence entry. The result of each new is discarded, so each entry must attach itself to
		/// the contact it is given, as the presence entry does through Constructor(parent).
		/// </summary>
		private IContact IContactFromMSNIntermediateContact(MSNIntermediateContact msnContact)
		{
			UnassociatedContact contact =
				new UnassociatedContact(this, msnContact.SigninName);

			contact.Name.Alias = msnContact.FriendlyName;
			contact.Name.FirstName = msnContact.FriendlyName;

			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphHome))
			{
				new IMPhoneContactEntryBase(
					contact,
					msnContact.PhoneNumbers[MSNPhoneType.msnphHome],
					PhoneNumberType.phnHome);
			}
			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphWork))
			{
				new IMPhoneContactEntryBase(
				contact,
				msnContact.PhoneNumbers[MSNPhoneType.msnphWork],
				PhoneNumberType.phnWork);
			}
			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphMobile))
			{
				new IMSMSContactEntryBase(
				contact,
				msnContact.PhoneNumbers[MSNPhoneType.msnphMobile],
				PhoneNumberType.phnMobile);
			}

			new MSNContactEntry(contact, msnContact.SigninName);
			new MSNPresenceContactEntry(contact, msnContact.Status);

			return contact;
		}

		/// <summary>
		/// The contact must be an UnassociatedContact, since the as-cast result is used without a
		/// null check. The same entries as in IContactFromMSNIntermediateContact are recreated,
		/// then listeners are told through OnContactListUpdated.
		/// </summary>
		private void UpdateIContactFromMSNIntermediateContact(IContact contact, MSNIntermediateContact msnContact)
		{
			UnassociatedContact existingContact = contact as UnassociatedContact;

			// Clearing first means a number the service no longer reports disappears instead of
			// lingering beside the new entries.
			existingContact.Entries.Clear();

			// Alias is set to the friendly name here, as when the contact is first created.
			existingContact.Name.Alias = msnContact.FriendlyName;
			existingContact.Name.FirstName = msnContact.FriendlyName;

			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphHome))
			{
				new IMPhoneContactEntryBase(
				existingContact,
				msnContact.PhoneNumbers[MSNPhoneType.msnphHome],
				PhoneNumberType.phnHome);
			}
			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphWork))
			{
				new IMPhoneContactEntryBase(
				existingContact,
				msnContact.PhoneNumbers[MSNPhoneType.msnphWork],
				PhoneNumberType.phnWork);
			}
			if (msnContact.PhoneNumbers.ContainsKey(MSNPhoneType.msnphMobile))
			{
				new IMSMSContactEntryBase(
				existingContact,
				msnContact.PhoneNumbers[MSNPhoneType.msnphMobile],
				PhoneNumberType.phnMobile);
			}

			new MSNContactEntry(existingContact, msnContact.SigninName);

			new MSNPresenceContactEntry(existingContact, msnContact.Status);

			OnContactListUpdated();
		}

		/// <summary>
		/// Fetches every service contact, converts it and merges the lot into the pool with true,
		/// true. Judging by the parameter names of MergeCachedContacts, which forwards to the same
		/// call, this updates contacts already pooled and removes pooled contacts missing from this
		/// list. It then waits up to 20 seconds for the directory to initialise, and the completion
		/// callback runs only if that wait succeeds.
		/// </summary>
		private void _AcquireAllContacts()
		{
			IEnumerable<MSNIntermediateContact> list = ParentService.GetAllServiceContacts();

			List<IContact> icontacts = new List<IContact>();
			foreach (MSNIntermediateContact msnContact in list)
			{
				icontacts.Add(IContactFromMSNIntermediateContact(msnContact));
			}

			_contactDirectory.MergeContactsIntoPool(icontacts, true, true);

			if (_contactDirectory.BlockUntiInitialised(new TimeSpan(0, 0, 20)))
			{
				CompleteContactListAquiredFromService(null);
			}
		}

		protected override void MergeCachedContacts(IEnumerable<IContact> ACachedContacts, bool AUpdateAlreadyExistingContacts, bool ARemoveNonCachedContacts)
		{
			_contactDirectory.MergeContactsIntoPool(ACachedContacts, AUpdateAlreadyExistingContacts, ARemoveNonCachedContacts);
		}

		/// <summary>
		/// Contacts are acquired here only when the service is already Available. Otherwise
		/// ParentService_AvailabilityStatusChanged acquires them on the Unavailable-to-Available
		/// transition.
		/// </summary>
		override public void Initialize()
		{
			base.Initialize();

			ParentService.StatusChanged += new MSNMyStatusChanged(_StatusChangedHandler);
			ParentService.ContactDetailsChanged += new MSNContactChanged(_ContactDetailsChangedHandler);
			ParentService.ContactStatusChanged += new MSNContactStatusChanged(_ContactStatusChangedHandler);
			ParentService.ContactRemoved += new MSNContactRemoved(_ContactRemovedHandler);
			ParentService.ContactAdded += new MSNContactAdded(_ContactAddedHandler);

			if (ParentService.Status == ServiceAvailabilityStatus.Available)
			{
				_AcquireAllContacts();
			}
		}

		override public void Uninitialize()
		{
			_myContact.Entries.Clear();

			// Removing with new delegate instances works because delegate removal matches on
			// target and method, not on instance identity.
			ParentService.StatusChanged -= new MSNMyStatusChanged(_StatusChangedHandler);
			ParentService.ContactDetailsChanged -= new MSNContactChanged(_ContactDetailsChangedHandler);
			ParentService.ContactStatusChanged -= new MSNContactStatusChanged(_ContactStatusChangedHandler);
			ParentService.ContactRemoved -= new MSNContactRemoved(_ContactRemovedHandler);
			ParentService.ContactAdded -= new MSNContactAdded(_ContactAddedHandler);

			base.Uninitialize();
		}

		/// <summary>
		/// Registers the three MSN entry classes of this assembly so a saved contact list holding
		/// them can be read back.
		/// </summary>
		public override void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory)
		{
			serializer_factory.RegisterTypeForSerialization(typeof(MSNContactEntry));
			serializer_factory.RegisterTypeForSerialization(typeof(MSNPresenceContactEntry));
			serializer_factory.RegisterTypeForSerialization(typeof(MSNServicePresenceContactEntry));
		}

		#endregion

		protected IMSNService ParentService
		{
			get
			{
				// The as-cast yields null if the base service is not an IMSNService.
				return base.ParentService as IMSNService;
			}
		}

		/// <summary>
		/// Going offline drops the user's own entries. Coming back online creates a new service
		/// presence entry from the service's current status and API state, then re-acquires
		/// contacts. Any service presence entry then left on my contact gets new_status. After the
		/// offline branch there is none, so the loop does nothing; for other transitions only the
		/// loop runs.
		/// </summary>
		override protected void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status)
		{
			if (old_status == ServiceAvailabilityStatus.Available && new_status == ServiceAvailabilityStatus.Unavailable)
			{
				_myContact.Entries.Clear();
			}
			else if (old_status == ServiceAvailabilityStatus.Unavailable && new_status == ServiceAvailabilityStatus.Available)
			{
				IMSNServicePresenceContactEntry pce = new MSNServicePresenceContactEntry 
					(_myContact, ParentService.GetMyStatus(), ParentService);
				pce.APIState = ParentService.APIState;
				pce.Status = ParentService.Status;

				_AcquireAllContacts();
			}

			foreach (IContactEntry contactEntry in _myContact.Entries)
			{
				if (contactEntry is IMSNServicePresenceContactEntry)
				{
					(contactEntry as IServicePresenceContactEntry).Status = new_status;
				}
			}
		}

		protected override void ParentService_ServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
		{
			// Ignores API state changes from other services.
			if (ParentService == sender)
			{
				foreach (IContactEntry contactEntry in _myContact.Entries)
				{
					if (contactEntry is IMSNServicePresenceContactEntry)
					{
						(contactEntry as IServicePresenceContactEntry).APIState = new_state;
					}
				}
			}
		}

		/// <summary>
		/// The converted contact is merged only if no pooled contact has the same unique
		/// identifier, so a repeated add event neither duplicates nor overwrites it.
		/// </summary>
		private void _ContactAddedHandler(IMSNService sender, MSNIntermediateContact msnContact)
		{
			if (sender == ParentService)
			{
				IContact newContact = IContactFromMSNIntermediateContact(msnContact);

				IContact contact = _contactDirectory.GetPoolContactByUniqueID(newContact.UniqueIdentifier);
				if (contact == null)
				{
					_contactDirectory.MergeContactIntoPool(newContact);
				}
			}
		}

		private void _ContactRemovedHandler(IMSNService sender, MSNIntermediateContact msnContact)
		{
			if (sender == ParentService)
			{
				// Lookup uses the sign-in name because that is the unique identifier given to
				// contacts in IContactFromMSNIntermediateContact; the equality check also rejects
				// a returned contact with another identifier.
				IContact contact = _contactDirectory.GetPoolContactByUniqueID(msnContact.SigninName);
				if (contact != null && contact.UniqueIdentifier == msnContact.SigninName)
				{
					_contactDirectory.ContactPool.Remove(contact as ContactBase);
				}
			}
		}

		private void _ContactDetailsChangedHandler(IMSNService sender, MSNIntermediateContact msnContact)
		{
			if (sender == ParentService)
			{
				IContact contact = _contactDirectory.GetPoolContactByUniqueID(msnContact.SigninName);

				if (contact != null && contact.UniqueIdentifier == msnContact.SigninName)
				{
					UpdateIContactFromMSNIntermediateContact(contact, msnContact);
				}
			}
		}

		/// <summary>
		/// Only presence entries on the pooled contact change; its other entries are left as they
		/// are.
		/// </summary>
		private void _ContactStatusChangedHandler(IMSNService sender, MSNIntermediateContact msnContact, Types.MSNPresence status)
		{
			if (sender == ParentService)
			{
				IUnassociatedContact contact = _contactDirectory.GetPoolContactByUniqueID(msnContact.SigninName) as IUnassociatedContact;

				if (contact != null && contact.UniqueIdentifier == msnContact.SigninName)
				{
					foreach (IContactEntry contactEntry in contact.Entries)
					{
						if (contactEntry is IMSNPresenceContactEntry)
						{
							(contactEntry as IMSNPresenceContactEntry).Presence = status;
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates only the user's own presence entry; contacts' presences are handled in
		/// _ContactStatusChangedHandler.
		/// </summary>
		private void _StatusChangedHandler(IMSNService sender, Types.MSNPresence newState)
		{
			if (sender == ParentService)
			{
				foreach (IContactEntry contactEntry in _myContact.Entries)
				{
					IMSNServicePresenceContactEntry e = contactEntry as IMSNServicePresenceContactEntry;
					if (e != null)
					{
						e.Presence = newState;
					}
				}
			}
		}

		/// <summary>
		/// An added pool contact is merged alone with update true and remove false, so the rest of
		/// the list is kept. A removed one is taken out of MonitoredContacts and listeners are
		/// notified.
		/// </summary>
		private void _contactDirectory_ContactsToDisplayChanged(object sender, ListEventArgs<IContact> e)
		{
			if (e.Operation == ListOperation.Added)
			{
				List<IContact> icontacts = new List<IContact>();
				icontacts.Add(e.Item);
				MergeContactsIntoList(icontacts, true, false);
			}
			else if (e.Operation == ListOperation.Removed)
			{
				MonitoredContacts.Remove(e.Item);
				OnContactListUpdated();
			}
		}

		/// <summary>
		/// A null service is logged and rejected before anything is created. The change handler is
		/// wired before the directory joins ContactDirectories, so pool changes are relayed from
		/// the start.
		/// </summary>
		public MSNContactProvider(IMSNService parentService)
			: base(parentService)
		{
			if (parentService == null)
			{
				InTouchApplicationLog.WriteEntry("Attempt to instantiate the MSNContactProvider facility passing null", LogDetailLevel.ldError, InTouchLogCategory.iteMSNService, InTouchEventIdOperation.ieIdOeprationNone, EventLogEntryType.Error);
				throw new PhoneStarModelException("Attempt to instantiate the MSNContactProvider facility passing null");
			}

			_myContact = new UnassociatedContact(this, MyContactUniqueId);
			_contactDirectory = new MsnContactDirectory(parentService);
			_contactDirectory.ContactsToDisplayChanged += new EventHandler<ListEventArgs<IContact>>(_contactDirectory_ContactsToDisplayChanged);
			ContactDirectories.Add(_contactDirectory);

		}
	}
}
