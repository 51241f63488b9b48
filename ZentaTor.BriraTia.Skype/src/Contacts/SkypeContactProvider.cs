using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype.Types;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Skype.Contacts
{
	/// <summary>
	/// Turns the client's Skype contacts into contacts in one SkypeContactDirectory, keeps their
	/// presence updated from service events, and keeps MyContact's presence entry in step with the
	/// user's own status.
	/// </summary>
	public class SkypeContactProvider : ContactProviderBase, ISkypeContactProvider
	{
		private const string MyContactUniqueId = "MyContact_Skype";
		private UnassociatedContact _myContact;
		private SkypeContactDirectory _contactDirectory;

		override public ContactProviderType Type
		{
			get { return ContactProviderType.Skype; }
		}

		override public IContact MyContact
		{
			get { return _myContact; }
		}

		/// <summary>
		/// Builds a new contact keyed by sign-in name; each entry attaches itself to the contact.
		/// </summary>
		private IContact IContactFromSkypeIntermediateContact(SkypeIntermediateContact skypeContact)
		{
			UnassociatedContact contact = new UnassociatedContact(this, skypeContact.SigninName);

			contact.Name.Alias = skypeContact.FriendlyName;
			contact.Name.FirstName = skypeContact.FriendlyName;

			new SkypeContactEntry(contact, skypeContact.SigninName);
			new SkypePresenceContactEntry(contact, skypeContact.Status);

			return contact;
		}

		/// <summary>
		/// Merges every service contact into the pool, removing ones the service no longer lists.
		/// </summary>
		private void _AcquireAllContacts()
		{
			List<IContact> icontacts = new List<IContact>();
			foreach (SkypeIntermediateContact skypeContact in ParentService.GetAllServiceContacts())
			{
				icontacts.Add(IContactFromSkypeIntermediateContact(skypeContact));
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
		/// If the service is not available yet, acquisition waits for the availability change.
		/// </summary>
		override public void Initialize()
		{
			base.Initialize();

			ParentService.StatusChanged += _StatusChangedHandler;
			ParentService.ContactStatusChanged += _ContactStatusChangedHandler;
			ParentService.ContactRemoved += _ContactRemovedHandler;
			ParentService.ContactAdded += _ContactAddedHandler;

			if (ParentService.Status == ServiceAvailabilityStatus.Available)
			{
				_ServiceBecameAvailable();
			}
		}

		override public void Uninitialize()
		{
			_myContact.Entries.Clear();

			ParentService.StatusChanged -= _StatusChangedHandler;
			ParentService.ContactStatusChanged -= _ContactStatusChangedHandler;
			ParentService.ContactRemoved -= _ContactRemovedHandler;
			ParentService.ContactAdded -= _ContactAddedHandler;

			base.Uninitialize();
		}

		public override void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory)
		{
			serializer_factory.RegisterTypeForSerialization(typeof(SkypeContactEntry));
			serializer_factory.RegisterTypeForSerialization(typeof(SkypePresenceContactEntry));
			serializer_factory.RegisterTypeForSerialization(typeof(SkypeServicePresenceContactEntry));
		}

		protected new ISkypeService ParentService
		{
			get { return base.ParentService as ISkypeService; }
		}

		/// <summary>
		/// Creates MyContact's presence entry (it attaches itself to _myContact), then loads the
		/// contacts.
		/// </summary>
		private void _ServiceBecameAvailable()
		{
			_myContact.Entries.Clear();
			ISkypeServicePresenceContactEntry pce = new SkypeServicePresenceContactEntry(_myContact, ParentService.GetMyStatus(), ParentService);
			pce.APIState = ParentService.APIState;
			pce.Status = ParentService.Status;

			_AcquireAllContacts();
		}

		/// <summary>
		/// Going unavailable drops MyContact's entries; becoming available recreates them and
		/// reloads contacts. The service starts in neither state, so only the new status is checked.
		/// </summary>
		override protected void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status)
		{
			if (new_status == ServiceAvailabilityStatus.Available)
			{
				_ServiceBecameAvailable();
			}
			else if (old_status == ServiceAvailabilityStatus.Available)
			{
				_myContact.Entries.Clear();
			}
		}

		protected override void ParentService_ServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
		{
			if (ParentService == sender)
			{
				foreach (IContactEntry contactEntry in _myContact.Entries)
				{
					if (contactEntry is ISkypeServicePresenceContactEntry)
					{
						(contactEntry as IServicePresenceContactEntry).APIState = new_state;
					}
				}
			}
		}

		/// <summary>
		/// A sign-in name already in the pool is left as it is.
		/// </summary>
		private void _ContactAddedHandler(ISkypeService sender, SkypeIntermediateContact skypeContact)
		{
			if (sender == ParentService && _contactDirectory.GetPoolContactByUniqueID(skypeContact.SigninName) == null)
			{
				_contactDirectory.MergeContactIntoPool(IContactFromSkypeIntermediateContact(skypeContact));
			}
		}

		private void _ContactRemovedHandler(ISkypeService sender, SkypeIntermediateContact skypeContact)
		{
			if (sender == ParentService)
			{
				IContact contact = _contactDirectory.GetPoolContactByUniqueID(skypeContact.SigninName);
				if (contact != null && contact.UniqueIdentifier == skypeContact.SigninName)
				{
					_contactDirectory.ContactPool.Remove(contact as ContactBase);
				}
			}
		}

		/// <summary>
		/// Only presence entries change here.
		/// </summary>
		private void _ContactStatusChangedHandler(ISkypeService sender, SkypeIntermediateContact skypeContact)
		{
			if (sender == ParentService)
			{
				IUnassociatedContact contact = _contactDirectory.GetPoolContactByUniqueID(skypeContact.SigninName) as IUnassociatedContact;

				if (contact != null && contact.UniqueIdentifier == skypeContact.SigninName)
				{
					foreach (IContactEntry contactEntry in contact.Entries)
					{
						if (contactEntry is ISkypePresenceContactEntry)
						{
							(contactEntry as ISkypePresenceContactEntry).Presence = skypeContact.Status;
						}
					}
				}
			}
		}

		private void _StatusChangedHandler(ISkypeService sender, SkypeUserPresence newState)
		{
			if (sender == ParentService)
			{
				foreach (IContactEntry contactEntry in _myContact.Entries)
				{
					ISkypeServicePresenceContactEntry e = contactEntry as ISkypeServicePresenceContactEntry;
					if (e != null)
					{
						e.Presence = newState;
					}
				}
			}
		}

		/// <summary>
		/// Passes directory display changes through to the provider's monitored list.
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

		public SkypeContactProvider(ISkypeService parentService)
			: base(parentService)
		{
			if (parentService == null)
			{
				InTouchApplicationLog.WriteEntry("Attempt to instantiate the SkypeContactProvider passing null", LogDetailLevel.Normal, InTouchLogCategory.Skype_contact_provider, 0, EventLogEntryType.Error);
				throw new PhoneStarModelException("Attempt to instantiate the SkypeContactProvider passing null");
			}

			_myContact = new UnassociatedContact(this, MyContactUniqueId);
			_contactDirectory = new SkypeContactDirectory(parentService);
			_contactDirectory.ContactsToDisplayChanged += _contactDirectory_ContactsToDisplayChanged;
			ContactDirectories.Add(_contactDirectory);
		}
	}
}
