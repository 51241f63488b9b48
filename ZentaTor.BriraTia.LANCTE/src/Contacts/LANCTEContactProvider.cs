/*
 * Maintains contacts for the devices of an ILANCTEService. Each BcmDevice extension gets one pool
 * contact, keyed as the extension plus "_Lancte". A separate contact for the logged-in user is
 * built from the extensions of the assigned telephony facility. Device list changes and
 * availability changes both lead to RefreshContactList, which prunes the pool to the current
 * devices, merges fresh contacts and turns on presence monitoring for displayed contacts. A device
 * with no user name gets a two-step asynchronous chain, first starting monitoring and then
 * querying the name; each step is tracked by transaction id in _TransactionIds and finished in the
 * device's Terminated handler, which ends monitoring and rebuilds the user's contact.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.LANCTE.Telephony;
using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{
	#region LANCTEContactProvider

	/// <summary>
	/// Contact provider for one LANCTE service; the constructor rejects a null service and creates
	/// the single LancteContactDirectory it feeds.
	/// </summary>
	public class LANCTEContactProvider : ContactProviderBase, ILANCTEContactProvider
	{
		#region Private Constants
		/// <summary>
		/// Appended to an extension to form a pool contact's unique id, so "201" becomes
		/// "201_Lancte"; the user's own contact uses "MyContact_Lancte".
		/// </summary>
		private const string ContactUniqueIdSuffix = "_Lancte";
		private const string MyContactUniqueId = "MyContact" + ContactUniqueIdSuffix;
		#endregion

		#region Private Members
		private enum TransactionType
		{
			None,
			MonitorDeviceBegin,
			QueryName,
		}

		/// <summary>
		/// Pending device transactions by id, mapped to the step that started them, so the shared
		/// Terminated handler can tell a monitoring start from a name query; each entry is removed
		/// as soon as its completion arrives.
		/// </summary>
		private Dictionary<int, TransactionType> _TransactionIds;

		/// <summary>
		/// The contact which represents the current logged in user.
		/// </summary>
		private UnassociatedContact _myContact;

		/// <summary>
		/// Source of the user's own extensions; its ExtensionListChanged subscription is swapped by
		/// the MyContactFacility setter.
		/// </summary>
		private LANCTETelephonyFacility _myContactFacility;

		private LancteContactDirectory _contactDirectory;


		/// <summary>
		/// Last status seen, seeded in Initialize and updated on each availability change; it gates
		/// the name queries and refreshes started by device list changes.
		/// </summary>
		private ServiceAvailabilityStatus _lastServiceStatus;


		#endregion

		#region Event Handlers

		private void _handle_MyExtensionListChanged( object sender, EventArgs e )
		{
			_UpdateMyContact();
		}

		/// <summary>
		/// A closed device only loses its transaction handler. An added device with no user name
		/// gets its name queried, but only while the service is available.
		/// </summary>
		private void _handle_BcmDeviceListChanged( object sender, BcmDeviceEventArgs e )
		{
			if ( e.BcmDevice.IsClosed )
			{
				e.BcmDevice.Terminated -= _handle_BcmDevice_TransactionCompleted;
			}
			else
				if ( _lastServiceStatus == ServiceAvailabilityStatus.Available && e.ListOperatoin == BcmDeviceListOperation.Added && string.IsNullOrEmpty( e.BcmDevice.DeviceUserName ) )
				{
					_QueryDeviceName( e.BcmDevice );
				}

			// Any change refreshes while the service is available, and non-add operations refresh
			// even when it isn't, so contacts for removed devices are pruned; additions made while
			// unavailable wait for the refresh done when the service returns.
			if ( _lastServiceStatus == ServiceAvailabilityStatus.Available || e.ListOperatoin != BcmDeviceListOperation.Added )
			{
				RefreshContactList();
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Linear search over the service's devices; returns the first whose extension matches
		/// exactly, or null when none does.
		/// </summary>
		private BcmDevice _GetBcmDeviceByExtension( string AExtension )
		{
			BcmDevice result = null;
			foreach ( var bcmDevice in ParentService.BcmDevices )
			{
				if ( bcmDevice.Extension == AExtension )
				{
					result = bcmDevice;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Rebuilds the logged-in user's contact from scratch: one phone number entry per facility
		/// extension, plus a service presence entry for each extension that has a matching device.
		/// </summary>
		private void _UpdateMyContact()
		{
			// The rebuilt contact uses the same id, and the _myContact instance itself is never
			// replaced, only handed the new state at the end.
			UnassociatedContact newContact = new UnassociatedContact( this, MyContactUniqueId );
			// With no facility the rebuilt contact has no entries, so clearing the facility
			// empties the user's contact.
			if ( _myContactFacility != null )
			{
				string firstNonDnAlias = string.Empty;

				foreach ( var phoneNumberContactEntry in _myContactFacility.Extensions )
				{
					new PhoneNumberContactEntry( newContact, phoneNumberContactEntry.RawPhoneNumber );

					var bcmDevice = _GetBcmDeviceByExtension( phoneNumberContactEntry.RawPhoneNumber );
					if ( bcmDevice != null )
					{
						bcmDevice.Presence.PresenceMonitoringIsHighlyDesired();

						LANCTEServicePresenceContactEntry presenceEntry = new LANCTEServicePresenceContactEntry( newContact, bcmDevice.Presence );
						// New presence entries start with the service's current API state and
						// status; later changes reach them through the two ParentService_
						// handlers.
						presenceEntry.APIState = this.ParentService.APIState;
						presenceEntry.Status = this.ParentService.Status;

						// The alias is the first user name that is non-empty and, once trimmed,
						// differs from its extension: extensions 201 named "201" and 202 named
						// "Reception" give "Reception". The stored alias is the untrimmed name.
						if ( string.IsNullOrEmpty( firstNonDnAlias ) &&
							 !string.IsNullOrEmpty( bcmDevice.DeviceUserName ) &&
							 bcmDevice.DeviceUserName.Trim() != phoneNumberContactEntry.RawPhoneNumber )
						{
							firstNonDnAlias = bcmDevice.DeviceUserName;
						}
					}
				}

				if ( !string.IsNullOrEmpty( firstNonDnAlias ) )
				{
					newContact.Name.Alias = firstNonDnAlias;
				}
			}

			// AssignFrom on the existing instance is only called when the rebuilt contact differs
			// from it.
			if ( !newContact.Equals( _myContact ) )
			{
				( (IContact)_myContact ).ProviderFunctions.AssignFrom( newContact );
			}
		}

		/// <summary>
		/// Starts the name lookup chain for one device; a null device is ignored.
		/// </summary>
		private void _QueryDeviceName( BcmDevice device )
		{
			if ( device != null )
			{
				// Removing before adding leaves exactly one subscription, even when the same
				// device is queried again.
				device.Terminated -= _handle_BcmDevice_TransactionCompleted;
				device.Terminated += _handle_BcmDevice_TransactionCompleted;

				// First, since this is triggered automatically after login, we need to first ensure that monitoring is enabled & functioning.
				ITransactionHandle transaction = device.MonitorDeviceBegin( 5 );
				// Recorded before Resume, so that the completion handler can match this id to its
				// step.
				_TransactionIds.Add( transaction.TransactionId, TransactionType.MonitorDeviceBegin );
				transaction.Resume();
			}
		}

		/// <summary>
		/// Completion handler for both steps of the name lookup chain, driven by the step recorded
		/// in _TransactionIds.
		/// </summary>
		private void _handle_BcmDevice_TransactionCompleted( object sender, BcmDeviceTransactionEventArgs e )
		{
			TransactionType transactionType;
			// Completions with ids not recorded here, including those started elsewhere, are
			// ignored.
			if ( _TransactionIds.TryGetValue( e.TransactionId, out transactionType ) )
			{
				_TransactionIds.Remove( e.TransactionId );
				BcmDevice device = sender as BcmDevice;

				if ( device != null )
				{
					// Set once the chain is over for this device, whether it ended by failure or
					// by finishing the query.
					bool needToUnsubscribeFromTerminatedEvent = false;

					if ( transactionType == TransactionType.MonitorDeviceBegin )
					{
						if ( e.Success )
						{
							// Now query the device name.
							ITransactionHandle transaction = device.QueryDevice( 4, CteApiProvider.m_DEVICE_NAME );
							// The query's id replaces the finished monitoring id, so the next
							// completion on this device is handled as the name step.
							_TransactionIds.Add( transaction.TransactionId, TransactionType.QueryName );
							transaction.Resume();
						}
						else
						{
							needToUnsubscribeFromTerminatedEvent = true;
							InTouchApplicationLog.WriteEntry( "LANCTEContactProvider._handle_BcmDevice_TransactionCompleted: MonitorDeviceBegin(" + device.Extension + ") failed: " +
								e.ReturnCode, LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Failure, System.Diagnostics.EventLogEntryType.Information );
						}
					}
					else
						if ( transactionType == TransactionType.QueryName )
						{
							if ( e.Success )
							{
								// Uses the same extension-plus-suffix id as CreateContact; a
								// device with no pool contact gets no name update.
								string uniqueId = UniqueId( device.Extension );
								LANCTEContact lancteContact = _contactDirectory.GetPoolContactByUniqueID( uniqueId ) as LANCTEContact;
								if ( lancteContact != null )
								{
									lancteContact.UpdateContactName( device.Extension, device.DeviceUserName );
								}
							}
							else
							{
								InTouchApplicationLog.WriteEntry( "LANCTEContactProvider._handle_BcmDevice_TransactionCompleted: QueryName(" + device.Extension + ") failed: " +
								 e.ReturnCode, LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Failure, System.Diagnostics.EventLogEntryType.Information );
							}

							// Stop monitoring this device name.
							device.MonitorDeviceEnd( 4 ).Resume();

							// The name query is the last step, so monitoring is ended and the
							// handler detached whatever its outcome.
							needToUnsubscribeFromTerminatedEvent = true;
						}
						else
						{
							// Reached only for a recorded step other than the two above, and
							// logged at error level.
							InTouchApplicationLog.WriteEntry( "C2327 - " + device.Extension + ", " + transactionType, LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Startup, System.Diagnostics.EventLogEntryType.Error );
						}

					if ( needToUnsubscribeFromTerminatedEvent )
					{
						device.Terminated -= _handle_BcmDevice_TransactionCompleted;
					}
				}

				// Runs after every recorded completion, even if the sender isn't a BcmDevice, so a
				// newly learned user name can become the user's alias.
				_UpdateMyContact();
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Returns the LANCTE Service as a LANCTEService interface pointer
		/// </summary>
		protected ILANCTEService ParentService
		{
			// An as-cast, so this is null if the base service isn't an ILANCTEService.
			get { return base.ParentService as ILANCTEService; }
		}

		/// <summary>
		/// Only a change into Available triggers work: the user's contact is rebuilt, the list
		/// refreshed and every unnamed device re-queried. A change from Available to Unavailable
		/// and any other change do nothing beyond recording and pushing the status.
		/// </summary>
		protected override void ParentService_AvailabilityStatusChanged( ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status )
		{
			_lastServiceStatus = new_status;
			InTouchApplicationLog.WriteTraceEntry( "Parent service switched from " + old_status + " to " + new_status, LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Startup, System.Diagnostics.EventLogEntryType.Information );

			// If LANCTE comes back into service, start watching the devices and update the contact entries.
			if ( old_status == ServiceAvailabilityStatus.Available && new_status == ServiceAvailabilityStatus.Unavailable )
			{
				// Service appears to have gone unavailable - device monitoring no longer works - so prepare to restart monitoring when service reappears ...
				//	... or do nothing at all until the service comes back online.
			}
			else
			{
				if ( old_status != ServiceAvailabilityStatus.Available && new_status == ServiceAvailabilityStatus.Available )
				{
					// Service has come back online.
					_UpdateMyContact();

					RefreshContactList();

					// Since it is possible for a device monitoring transaction to fail (due to the mystical CTE layer), we need to re-query the device name of all unnamed devices.
					foreach ( var device in ParentService.BcmDevices )
					{
						if ( string.IsNullOrEmpty( device.DeviceUserName ) )
						{
							_QueryDeviceName( device );
						}
					}
				}
			}

			// Update may have been Available prior to Login before Initial Load completes.
			foreach ( IContactEntry contactEntry in _myContact.Entries )
			{
				// The user's service presence entries receive every new status, whichever branch
				// ran above.
				if ( contactEntry is ILANCTEServicePresenceContactEntry )
				{
					( contactEntry as ILANCTEServicePresenceContactEntry ).Status = new_status;
				}
			}
		}

		/// <summary>
		/// Pushes the new API state to the user's service presence entries, as the availability
		/// handler does for status.
		/// </summary>
		protected override void ParentService_ServiceAPIStateChanged( IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state )
		{
			foreach ( IContactEntry contactEntry in _myContact.Entries )
			{
				if ( contactEntry is ILANCTEServicePresenceContactEntry )
				{
					( contactEntry as ILANCTEServicePresenceContactEntry ).APIState = new_state;
				}
			}
		}

		/// <summary>
		/// Keeps presence monitoring and the monitored list in step with the directory. Additions
		/// are merged in and removals dropped; other operations only adjust monitoring.
		/// </summary>
		private void _contactDirectory_ContactsToDisplayChanged( object sender, ListEventArgs<IContact> e )
		{
			// Turn monitoring of presence events on for the contact if it hasn't been before ...
			LANCTEPresenceContactEntry presenceContactEntry = null;

			if ( e.Item is IUnassociatedContact )
			{
				foreach ( IContactEntry contactEntry in ( e.Item as IUnassociatedContact ).Entries )
				{
					if ( contactEntry is LANCTEPresenceContactEntry )
					{
						presenceContactEntry = (LANCTEPresenceContactEntry)contactEntry;
						break;
					}
				}
			}

			if ( presenceContactEntry != null && presenceContactEntry.PresenceSource != null )
			{
				// We only need to monitor the presence for this contact entry when
				// a) we want to monitor it (we're adding it to the contact list - e.Operation == ListOperation.Add), or
				// b) something else in the contact list is monitoring it.

				bool monitoringDesired = ( e.Operation == ListOperation.Added );

				// The match compares PresenceSource references, so a device watched by one of the
				// user's own presence entries stays monitored after its pool contact is removed
				// from display.
				if ( !monitoringDesired )
				{
					foreach ( IContactEntry contactEntry in _myContact.Entries )
						if ( contactEntry is LANCTEPresenceContactEntry && ( contactEntry as LANCTEPresenceContactEntry ).PresenceSource == presenceContactEntry.PresenceSource )
						{
							monitoringDesired = true;
							break;
						}
				}

				presenceContactEntry.PresenceSource.PresenceMonitoringIsDesired = monitoringDesired;
			}

			// Then refresh / merge the connect list
			if ( e.Operation == ListOperation.Added )
			{
				// Add/Change
				var tempContactList = new List<IContact>();
				tempContactList.Add( e.Item );
				MergeContactsIntoList( tempContactList, true, false );
			}
			else
				if ( e.Operation == ListOperation.Removed )
				{
					// Remove
					MonitoredContacts.Remove( e.Item );
					OnContactListUpdated();
				}
		}

		/// <summary>
		/// Cached contacts go straight into the directory's pool, with both flags passed on
		/// unchanged.
		/// </summary>
		protected override void MergeCachedContacts( IEnumerable<IContact> ACachedContacts, bool AUpdateAlreadyExistingContacts, bool ARemoveNonCachedContacts )
		{
			_contactDirectory.MergeContactsIntoPool( ACachedContacts, AUpdateAlreadyExistingContacts, ARemoveNonCachedContacts );
		}

		/// <summary>
		/// Caches every contact in the pool, whether displayed or not, as its serialization object.
		/// </summary>
		protected override IEnumerable<ContactBase> ContactsToCache()
		{
			List<ContactBase> result = new List<ContactBase>();

			foreach ( IContact contact in _contactDirectory.ContactPool )
			{
				result.Add( contact.ProviderFunctions.SerializationObject );
			}

			return result;
		}

		/// <summary>
		/// Synchronises the pool with the service's current devices, re-enables presence monitoring
		/// for monitored contacts, then completes acquisition once the directory is initialised.
		/// </summary>
		private void RefreshContactList()
		{
			// Remove contacts that refer to LANCTE extensions which no longer appear in the Lancte device list returned by the LANCTE Service
			BcmDevice[] devices = this.ParentService.BcmDevices;

			// Keyed by unique id; two pool contacts with the same id would make Add throw.
			Dictionary<string, IContact> contactsToRemove = new Dictionary<string, IContact>();
			foreach ( IContact contact in this._contactDirectory.ContactPool )
				contactsToRemove.Add( contact.UniqueIdentifier, contact );

			// Removing an id with no pool contact is a no-op, so new devices pass through here
			// harmlessly.
			foreach ( BcmDevice device in devices )
				contactsToRemove.Remove( this.UniqueId( device.Extension ) );

			// Pool {201_Lancte, 202_Lancte} with devices {202, 203} leaves only 201_Lancte here to
			// remove; 202 and 203 are then merged below.
			foreach ( IContact contact in contactsToRemove.Values )
				this._contactDirectory.ContactPool.Remove( contact );

			// Merge into the pool contacts for the LANCTE devices listed by the LANCTE Service
			foreach ( BcmDevice device in devices )
				this._contactDirectory.MergeContactIntoPool( this.CreateContact( device ) );

			// Monitor the presence of the contacts which are monitored
			foreach ( IContact monitoredContact in this.Contacts )
			{
				// Only the first LANCTEPresenceContactEntry of an unassociated contact is
				// considered, as in the display handler.
				LANCTEPresenceContactEntry presenceEntry = null;
				if ( monitoredContact is IUnassociatedContact )
				{
					foreach ( IContactEntry entry in ( monitoredContact as IUnassociatedContact ).Entries )
					{
						if ( entry is LANCTEPresenceContactEntry )
						{
							presenceEntry = (LANCTEPresenceContactEntry)entry;
							break;
						}
					}
				}

				if ( presenceEntry != null && presenceEntry.PresenceSource != null )
				{
					presenceEntry.PresenceSource.PresenceMonitoringIsDesired = true;
				}
			}

			// Waits up to 20 seconds; if the directory isn't initialised by then, acquisition is
			// not marked complete on this refresh.
			if ( this._contactDirectory.BlockUntiInitialised( new TimeSpan( 0, 0, 20 ) ) )
				this.CompleteContactListAquiredFromService( null );
		}

		/// <summary>
		/// Create a pool contact for the LANCTE extention.
		/// </summary>
		private LANCTEContact CreateContact( string ALancteExtention )
		{
			// Every pool contact starts with its extension as name and a phone number entry; the
			// device overload adds the user name and presence on top.
			LANCTEContact contact = new LANCTEContact( this, UniqueId( ALancteExtention ) );
			contact.UpdateContactName( ALancteExtention );

			// Add to that  contact a contact entry with the phone number
			new PhoneNumberContactEntry( contact, ALancteExtention );
			return contact;
		}

		/// <summary>
		/// Create a pool contact, and add a presence contact entry for the BCM Device.
		/// </summary>
		private LANCTEContact CreateContact( BcmDevice AMonitoredDevice )
		{
			LANCTEContact contact = CreateContact( AMonitoredDevice.Extension );
			// The second name update, which includes the device user name, follows the
			// extension-only name set by the string overload.
			contact.UpdateContactName( AMonitoredDevice.Extension, AMonitoredDevice.DeviceUserName );
			new LANCTEPresenceContactEntry( contact, AMonitoredDevice.Presence );

			return contact;
		}

		/// <summary>
		/// Forms the pool id; the same id is used for lookups in the transaction handler and in
		/// RefreshContactList.
		/// </summary>
		private string UniqueId( string ALancteExtention )
		{
			return ALancteExtention + ContactUniqueIdSuffix;
		}
		#endregion

		#region IContactProvider Members

		public override ContactProviderType Type
		{
			get
			{
				return ContactProviderType.LanCte;
			}
		}

		public override IContact MyContact
		{
			get { return _myContact; }
		}
		#endregion

		#region ILANCTEContactProvider Members

		public LANCTETelephonyFacility MyContactFacility
		{
			get
			{
				return _myContactFacility;
			}
			set
			{
				// Assigning the same facility does nothing; any real change, including to null,
				// moves the subscription and rebuilds the user's contact.
				if ( value != _myContactFacility )
				{
					if ( _myContactFacility != null )
					{
						_myContactFacility.ExtensionListChanged -= _handle_MyExtensionListChanged;
					}

					_myContactFacility = value;

					if ( _myContactFacility != null )
					{
						_myContactFacility.ExtensionListChanged += _handle_MyExtensionListChanged;
					}

					_UpdateMyContact();
				}
			}
		}
		#endregion

		#region Initialising & Uninitialising
		/// <summary>
		/// Initialises the provider, starts watching the device list of the parent service and,
		/// if the service is available, refreshes the contact list.
		/// </summary>
		public override void Initialize()
		{
			InTouchApplicationLog.WriteTraceEntry( "Initializing", LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Initialization, System.Diagnostics.EventLogEntryType.Information );

			base.Initialize();

			// Monitor user name changes.
			ParentService.BcmDeviceListChanged += _handle_BcmDeviceListChanged;

			// Seeds the status that gates device list handling, before any availability change has
			// been seen.
			_lastServiceStatus = ParentService.Status;

			if ( ParentService.Status == ServiceAvailabilityStatus.Available )
			{
				RefreshContactList();
			}
		}

		public override void Uninitialize()
		{
			InTouchApplicationLog.WriteTraceEntry( "Uninitializing", LogDetailLevel.Info, InTouchLogCategory.Contact, InTouchEventIdOperation.Initialization, System.Diagnostics.EventLogEntryType.Information );

			// Detaches the transaction handler from every current device, so completions arriving
			// after this no longer reach the provider.
			foreach ( var device in ParentService.BcmDevices )
			{
				device.Terminated -= _handle_BcmDevice_TransactionCompleted;
			}

			ParentService.BcmDeviceListChanged -= _handle_BcmDeviceListChanged;

			// The user's contact object survives, emptied of its entries.
			_myContact.Entries.Clear();

			base.Uninitialize();
		}
		#endregion

		#region ISerializableContactProvider methods

		/// <summary>
		/// Registers the contact type and both presence entry types used by this provider with the
		/// serializer.
		/// </summary>
		public override void RegisterTypesForSerialization( IContactListSerializerFactory serializer_factory )
		{
			serializer_factory.RegisterTypeForSerialization( typeof( LANCTEContact ) );
			serializer_factory.RegisterTypeForSerialization( typeof( LANCTEPresenceContactEntry ) );
			serializer_factory.RegisterTypeForSerialization( typeof( LANCTEServicePresenceContactEntry ) );
		}
		#endregion

		#region Construction
		public LANCTEContactProvider( ILANCTEService AParentService )
			: base( AParentService )
		{
			// The base constructor has already been called with the argument by the time this
			// check runs.
			if ( AParentService == null )
			{
				ApplicationLog<LogCategories>.WriteEntry( "Attempt to instantiate LANCTEContactProvider passing null.", LogDetailLevel.Minimal,
						LogCategories.Startup, 0, System.Diagnostics.EventLogEntryType.Error );
				throw new PhoneStarModelException( "Attempt to instantiate LANCTEContactProvider passing null." );
			}

			_TransactionIds = new Dictionary<int, TransactionType>();

			_myContact = new UnassociatedContact( this, MyContactUniqueId );

			_contactDirectory = new LancteContactDirectory( AParentService );
			_contactDirectory.ContactsToDisplayChanged += _contactDirectory_ContactsToDisplayChanged;
			// The directory is subscribed before registration, so its display changes reach this
			// provider from the start.
			ContactDirectories.Add( _contactDirectory );
		}
		#endregion
	}
	#endregion
}
