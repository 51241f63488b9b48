/*
 * Merges the contacts of the child providers into one list of wrapper contacts. A child contact
 * that no association absorbs gets its own single-member AmalgamatedContact keyed by its own ID,
 * and each association GUID gets one AmalgamatedContact holding every member contact. Association
 * rows, amalgamation names and prime sort keys are kept in one XML data file, which the
 * constructor loads. A full resync builds new dictionaries on a background thread from a snapshot
 * of child contacts and hands them to the main thread through the dispatcher, where they replace
 * the live ones. Child add and remove events are queued and drained on the main thread at idle
 * priority, but only while no resync is running. Association edits rewrite the table, then resync
 * the affected child IDs; prime status is recomputed later at idle priority and reported through
 * PrimeStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Threading;
using System.IO;

using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LogUtils;
using SysLog = ZentaTor.BriraTia.LogUtils.InTouchApplicationLog;

namespace ZentaTor.BriraTia.Model.Contacts
{
	/// <summary>
	/// The root contact provider, which amalgamates the contacts of its child
	/// contact providers and keeps the associations between them.
	/// </summary>
	public class RootContactProvider : ContactProviderBase, IRootContactProvider, IContactProvider, IComparer<IContact>
	{
		/// <summary>
		/// Set while an idle-priority _UpdatePrimeStatus is scheduled, so repeated requests before
		/// it runs collapse into a single pass.
		/// </summary>
		private bool _PrimeStatusUpdatePending = false;
		/// <summary>
		/// IDs judged prime by the last _UpdatePrimeStatus pass; the whole set is replaced on each
		/// pass and IsPrime reads it.
		/// </summary>
		private HashSet<string> _PrimeContactUniqueIDs = new HashSet<string>();

		private Dispatcher _mainThreadDispatcher;
		private AmalgamatedContact _myContact;
		/// <summary>
		/// Per-contact wrappers keyed by the child contact's unique ID. ResyncContacts sets this to
		/// null until _ResyncContacts_Completed installs the dictionary built on the background
		/// thread; the incremental paths check _resyncInProgress before using it.
		/// </summary>
		private Dictionary<string, AmalgamatedContact> _WrappedContactsFromChildProviders;
		/// <summary>
		/// Live amalgamations keyed by association GUID; set to null during a full resync in the
		/// same way as the wrapper dictionary.
		/// </summary>
		private Dictionary<string, AmalgamatedContact> _AmalgamatedContacts;
		/// <summary>
		/// True from ResyncContacts until a completion finds no further snapshot queued; while it
		/// is set, queued child events and single-association updates leave the live dictionaries
		/// alone.
		/// </summary>
		private bool _resyncInProgress;
		/// <summary>
		/// Stop flag for the resync thread, set by Uninitialize and by Initialize when it replaces
		/// a thread that is still running.
		/// </summary>
		private bool _uninitialized;
		/// <summary>
		/// Child add and remove events waiting to be applied, in arrival order, by
		/// _DoChildListOperation.
		/// </summary>
		private List<IndexedListEventArgs<IContact>> _childProviderContactListOperation_Queue;
		/// <summary>
		/// Full snapshots of child contacts; the thread uses only the newest one and discards the
		/// others.
		/// </summary>
		private List<List<IContact>> _resyncContacts_Queue;
		/// <summary>
		/// Signals the resync thread that a snapshot was queued or that it should stop.
		/// </summary>
		private EventWaitHandle _resyncContactsThread_WorkAvailableEvent;
		private Thread _resyncContactsThread;
		protected XmlDataFile _DataFile;
		/// <summary>
		/// Rows linking child contact IDs to association GUIDs, each with an absorb flag.
		/// </summary>
		protected AssociationTable _Associations;
		/// <summary>
		/// Display name stored for each association GUID.
		/// </summary>
		protected UniqueIdToPropertyMap<Name> _AssociationNames;
		/// <summary>
		/// Stored sort key per contact ID; a value of zero or more marks the contact as prime.
		/// </summary>
		protected UniqueIdToPropertyMap<int> _PrimeContactSortKeys;
		/// <summary>
		/// Checked and cleared by OnResyncContactsCompleted, which then starts a background save of
		/// the data file.
		/// </summary>
		private bool _saveDataAfterResync;

		/// <summary>
		/// Rebuilds the prime set as every ID with a sort key of zero or more plus every contact
		/// associated under that ID, then compares it with the old set. Example: old {A,B}, new
		/// {B,C}: B matches and is dropped from the old set, C raises true, and A, left in the old
		/// set, raises false.
		/// </summary>
		private void _UpdatePrimeStatus()
		{
			// Cleared first, so a request made while the handlers below run schedules another
			// pass.
			_PrimeStatusUpdatePending = false;

			// Keys are copied out under the sort-key lock, and that lock is released before the
			// association lock is taken.
			var knownPrimeContacts = new List<string>();
			lock(_PrimeContactSortKeys)
			{
				foreach(var entry in _PrimeContactSortKeys)
				{
					if(entry.Value >= 0)
						knownPrimeContacts.Add(entry.Key);
				}
			}

			var NewPrimeContactIds = new HashSet<string>();
			lock(_Associations)
			{
				foreach(var KnownPrime_UniqueId in knownPrimeContacts)
				{
					NewPrimeContactIds.Add(KnownPrime_UniqueId);
					foreach(var Association in _Associations.FindAssociations(KnownPrime_UniqueId))
					{
						NewPrimeContactIds.Add(Association.ContactUniqueIdentifier);
					}
				}
			}

			// The field now points to the new set, so the loop below can remove entries from the
			// old set as it matches them.
			var OldPrimeContactIds = _PrimeContactUniqueIDs;
			_PrimeContactUniqueIDs = NewPrimeContactIds;

			foreach(string UniqueId in NewPrimeContactIds)
			{
				if(OldPrimeContactIds.Contains(UniqueId))
					OldPrimeContactIds.Remove(UniqueId);
				else
					DoPrimeStatusChanged(UniqueId, true);
			}
			foreach(string UniqueId in OldPrimeContactIds)
			{
				DoPrimeStatusChanged(UniqueId, false);
			}
		}

		/// <summary>
		/// The handler is copied to a local before the null check, so an unsubscribe on another
		/// thread between the check and the call cannot leave a null delegate.
		/// </summary>
		protected void DoPrimeStatusChanged(string AUniqueIdentifier, bool AIsPrime)
		{
			var handler = PrimeStatusChanged;
			if(handler != null)
				handler(this, AUniqueIdentifier, AIsPrime);
		}

		/// <summary>
		/// Only the first request posts the work; later requests do nothing until
		/// _UpdatePrimeStatus clears the flag.
		/// </summary>
		protected void PrimeStatusUpdateRequired()
		{
			if(!_PrimeStatusUpdatePending)
			{
				_PrimeStatusUpdatePending = true;
				MainThreadDispatcher.BeginInvoke(new ThreadStart(_UpdatePrimeStatus), DispatcherPriority.ApplicationIdle);
			}
		}

		public override void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory)
		{
		}

		/// <summary>
		/// Depth-first search of nested contacts for a matching unique ID. With a limit of 0 only
		/// direct children are compared. GetContactsByUniqueID passes 10, which reaches eleven
		/// levels below each top-level contact.
		/// </summary>
		private bool _SearchContactChildrenForUniqueID(IContact AContactToSearch, string id, int ASearchDepthLimit)
		{
			bool result = false;

			foreach(var child in AContactToSearch.Contacts)
			{
				if(child.UniqueIdentifier == id)
				{
					result = true;
					break;
				}
				else
				{
					if(ASearchDepthLimit > 0)
					{
						result = _SearchContactChildrenForUniqueID(child, id, ASearchDepthLimit-1);
						if(result)
							break;
					}
				}
			}

			return result;
		}

		#region Resync Contacts

		#region _resyncContactsThread

		/// <summary>
		/// Loop of the background resync thread. It takes the newest snapshot and rebuilds the
		/// wrappers and amalgamations into fresh local dictionaries and a local list, so the live
		/// ones are not touched off the main thread. It then copies the stored sort keys onto the
		/// new contacts and blocks in Invoke until the main thread has installed the result.
		/// </summary>
		private void _ResyncContacts_ThreadProc()
		{
			while(!_uninitialized)
			{
				List<IContact> contactsToResync = null;
				// Get the most recent resync request
				do
				{
				// Taking the last entry and clearing the queue drops older snapshots, because a
				// newer one already reflects them.
				lock(_resyncContacts_Queue)
				{
					if(_resyncContacts_Queue.Count > 0)
					{
						contactsToResync = _resyncContacts_Queue.Last();
						_resyncContacts_Queue.Clear();
					}
				}

				// The auto-reset event wakes the thread when ResyncContacts or Uninitialize
				// signals it; the loop then checks the queue and the stop flag again.
				if(contactsToResync == null)
					_resyncContactsThread_WorkAvailableEvent.WaitOne();
				}
				while(contactsToResync == null && !_uninitialized);

				if(contactsToResync != null)
				{
					var newWrappedContacts = new Dictionary<string, AmalgamatedContact>();
					var newAmalgamatedContacts = new Dictionary<string, AmalgamatedContact>();
					var newContactsList = new List<IContact>();

					foreach(var item in contactsToResync)
					{
						// The callback is null, so no list events are raised for the private list
						// built here.
						AddOrRemoveContact(
							item as IUnassociatedContact,
							ListOperation.Added,
							newAmalgamatedContacts,
							newWrappedContacts,
							newContactsList,
							null,
							false
							);
					}

					// If a newer snapshot arrived while building, or a stop was requested, the
					// built result is dropped and the outer loop starts over.
					lock(_resyncContacts_Queue)
					{
						if(_resyncContacts_Queue.Count > 0 || _uninitialized)
						{
							// More sync requests arrived since we were telling
							// Other threads to add things...
							// go around for another loop
							continue;
						}
					}

					// New contacts with a stored key of zero or more take it as PrimeSortIndex; a
					// missing key counts as -1 and leaves the index alone.
					int _sortKey;
					foreach(var newContact in newContactsList)
					{
						lock(_PrimeContactSortKeys)
						{
							if(!_PrimeContactSortKeys.TryGetValue(newContact.UniqueIdentifier, out _sortKey))
								_sortKey = -1;
						}
						if(_sortKey >= 0)
							newContact.PrimeSortIndex = _sortKey;
					}

					// Invoke is synchronous, so the thread waits here until
					// _ResyncContacts_Completed has run on the main thread.
					MainThreadDispatcher.Invoke(
						new _ResyncContactsCompleted_Delegate(_ResyncContacts_Completed),
						newContactsList,
						newWrappedContacts,
						newAmalgamatedContacts);
				}
			}
		}

		#endregion

		private delegate void _ResyncContactsCompleted_Delegate(List<IContact> ANewContacts, Dictionary<string, AmalgamatedContact> ANewWrappedContactsFromChildProviders, Dictionary<string, AmalgamatedContact> ANewAmalgamatedContacts);
		/// <summary>
		/// Runs on the main thread. It installs the dictionaries built by the thread, merges the
		/// new contacts into Contacts, and clears _resyncInProgress only if no further snapshot is
		/// waiting.
		/// </summary>
		private void _ResyncContacts_Completed(List<IContact> ANewContacts, Dictionary<string, AmalgamatedContact> ANewWrappedContactsFromChildProviders, Dictionary<string, AmalgamatedContact> ANewAmalgamatedContacts)
		{
			_WrappedContactsFromChildProviders = ANewWrappedContactsFromChildProviders;
			_AmalgamatedContacts = ANewAmalgamatedContacts;

			MergeContactsIntoList(ANewContacts, true, true);

			// A snapshot queued meanwhile is still to be applied, so the resync goes on until then.
			lock(_resyncContacts_Queue)
			{
				if(_resyncContacts_Queue.Count == 0)
					_resyncInProgress = false;
			}

			// Child events that arrived during the resync were skipped by _DoChildListOperation,
			// so a drain is posted again here.
			if(_childProviderContactListOperation_Queue.Count > 0)
				_ChildListOperationsAreQueued();

			OnResyncContactsCompleted();
		}
		
		#endregion

		#region ContactProvider Listeners
		
		/// <summary>
		/// Called by child providers for each add or remove. An item that is not
		/// IUnassociatedContact throws. A drain is posted only when the queue goes from empty to
		/// non-empty; a running drain re-posts itself while items remain.
		/// </summary>
		void _Handle_ChildProviderContactListOperation(object sender, IndexedListEventArgs<IContact> e)
		{
			if(!(e.Item is IUnassociatedContact))
				throw new PhoneStarModelException("Child contact provider is creating contacts that are not IUnassociatedContact");

			bool wasEmpty = _childProviderContactListOperation_Queue.Count == 0;
			_childProviderContactListOperation_Queue.Add(e);
			if(wasEmpty)
				_ChildListOperationsAreQueued();
		}

		void _Handle_ChildProviderContactListUpdated(object sender, EventArgs e)
		{
			OnContactListUpdated();
		}

		private void _ChildListOperationsAreQueued()
		{
			MainThreadDispatcher.BeginInvoke(new ThreadStart(_DoChildListOperation), DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// Drains queued child events in arrival order straight into the live dictionaries and
		/// Contacts, with OnContactListOperation raising list events. At least one event is handled
		/// per call; the loop stops at the deadline and re-posts itself at idle priority, so the
		/// main thread is blocked only in short slices. It does nothing while a resync runs or
		/// after Uninitialize.
		/// </summary>
		private void _DoChildListOperation()
		{
			if(_resyncInProgress == false && _uninitialized == false && _childProviderContactListOperation_Queue.Count > 0)
			{
				var deadline = DateTime.Now.AddMilliseconds(maxMillisecondsMainthreadShouldBeBlocked);
				var waitForBreak10s = 0;
				do
				{
					IndexedListEventArgs<IContact> args = _childProviderContactListOperation_Queue[0];
					_childProviderContactListOperation_Queue.RemoveAt(0);
					AddOrRemoveContact(
						args.Item as IUnassociatedContact,
						args.Operation,
						_AmalgamatedContacts,
						_WrappedContactsFromChildProviders,
						this.Contacts,
						OnContactListOperation,
						true);

					waitForBreak10s++;
					// Limit how long we work away on these messages, because
					// it will also block the completion of initialization until
					// all queued messages have been handled...
				} while (_childProviderContactListOperation_Queue.Count > 0 && deadline > DateTime.Now);

				if(_childProviderContactListOperation_Queue.Count > 0)
					_ChildListOperationsAreQueued();
			}
		}

		#endregion // ContactProvider Listeners

		/// <summary>
		/// This Model's identity in the PhoneStar Contact Model.
		/// </summary>
		public override IContact MyContact
		{
			get { return _myContact; }
		}

		public int Count
		{
			get { return Contacts.Count; }
		}

		public IContact GetContactByIndex(int AIndex)
		{
			return Contacts[AIndex];
		}

		/// <summary>
		/// Search the ContactProvider for all of the Contact's which match the given identifier
		/// (whether It consists purely of an unassociated contact, or is an amalgamation of more than one.
		/// </summary>
		/// <param name="id">a GUID identifier for the contact</param>
		/// <returns>an IContact from the contact provider with the given GUID</returns>
		public override IContact GetContactByUniqueID(string id)
		{
			// A direct match from the base lookup wins. Otherwise the fallback returns the
			// top-level contact with the fewest members whose subtree holds the ID, or null if no
			// subtree holds it.
			IContact contact = base.GetContactByUniqueID(id);
			if(null == contact) // No amalgamation/wrapper exists yet
			{
				List<IContact> potentialMatches = GetContactsByUniqueID(id);
				if(potentialMatches.Count > 0)
				{
					contact = potentialMatches[0];
				}
			}
			return contact;
		}

		/// <summary>
		/// This is the Dispatcher on the Main Application thread
		/// This should only be accessed from the Main Thread.
		/// </summary>
		protected override Dispatcher MainThreadDispatcher
		{
			get { return _mainThreadDispatcher; }
		}

		/// <summary>
		/// Return all Contacts in the RootContactProvider Model whose sub-tree containes
		/// a Contact which matches the given GUID.
		/// </summary>
		/// <param name="id">a GUID identifier to search the model for</param>
		/// <returns>a list of all contacts which match the given identifier</returns>
		public List<IContact> GetContactsByUniqueID(string id)
		{
			// A direct match is returned alone and unsorted. Otherwise every top-level contact
			// whose subtree contains the ID is collected and ordered by ascending ContactCount;
			// for example, a 1-member wrapper comes before a 3-member amalgamation. List.Sort is
			// not stable, so the order of equal counts is not fixed.
			List<IContact> result = new List<IContact>();
			IContact contact = base.GetContactByUniqueID(id);
			if(contact != null)
			{
				result.Add(contact);
			}
			else
			{
				foreach(var child in Contacts)
				{
					if(_SearchContactChildrenForUniqueID(child, id, 10))
					{
						result.Add(child);
					}
				}

				// Sort the Contact list into an order where
				// Lighter "simpler contacts" come first
				result.Sort((x, y) => (x.ContactCount - y.ContactCount));
			}

			return result;
		}

		/// <summary>
		/// Gets the type of this contact provider.
		/// </summary>
		public override ContactProviderType Type
		{
			get { return ContactProviderType.Root; }
		}

		public void AddContactProvider(IContactProvider AContactProvider)
		{
			ChildProviders.Add(AContactProvider);
		}

		public IAmalgamatedContact CreateAssociation(IContact ContactA, IContact ContactB, bool AAmalgamatedContactShouldBePrime)
		{
			return this.CreateAssociation(ContactA, ContactB, true, true, AAmalgamatedContactShouldBePrime);
		}

		/// <summary>
		/// Both contacts are unwrapped first, so a single-member wrapper stands for its child
		/// contact. Two child contacts get a new association from the table. Two amalgamations
		/// merge into ContactA's GUID. A mixed pair adds the child to the amalgamation using only
		/// the child's absorb flag. Any other pair throws. The affected IDs are then resynced, the
		/// table is saved, and the amalgamation is looked up by its GUID.
		/// </summary>
		public IAmalgamatedContact CreateAssociation(IContact ContactA, IContact ContactB, bool AbsorbContactA, bool AbsorbContactB, bool AAmalgamatedContactShouldBePrime)
		{
			string newAssociationGUID = string.Empty;
			string removedAssociationGUID = string.Empty;

			ContactA = UnwrapContact(ContactA);
			ContactB = UnwrapContact(ContactB);

			if(ContactA is IUnassociatedContact &&
				ContactB is IUnassociatedContact )
			{
				lock(_Associations)
				{
					newAssociationGUID = _Associations.CreateAssociation(
						ContactA,
						ContactB,
						AbsorbContactA,
						AbsorbContactB);
				}

			}
			else if(ContactA is IAmalgamatedContact &&
					ContactB is IAmalgamatedContact )
			{
				// ContactB's amalgamation is dissolved into ContactA's, which survives.
				string dissolvedAssociationGUID = ContactB.UniqueIdentifier;
				string survivingAssociationGUID = ContactA.UniqueIdentifier;
				// If both sides unwrap to the same amalgamation, nothing changes, no GUID is set,
				// and the method returns null.
				if(dissolvedAssociationGUID != survivingAssociationGUID)
				{
					lock(_Associations)
					{
						var associations = _Associations.FindAssociations(dissolvedAssociationGUID);
						foreach(var assoc in associations)
						{
							// Example: A holds {x,y} and B holds {y,z}. B's row for y is removed
							// because A already links y, and B's row for z is moved to A's GUID,
							// so A ends with {x,y,z}.
							if(_Associations.AssociationExists(survivingAssociationGUID, assoc.ContactUniqueIdentifier))
								_Associations.Remove(assoc);
							else
								assoc.AssociationGUID = survivingAssociationGUID;
						}
					}
					newAssociationGUID = survivingAssociationGUID;
					removedAssociationGUID = dissolvedAssociationGUID;
				}
			}
			else if(ContactA is IAmalgamatedContact ||
					ContactB is IAmalgamatedContact )
			{
				bool _absorb;
				IAmalgamatedContact amalgamatedContact;
				IContact otherContact;
				if(ContactA is IAmalgamatedContact)
				{
					amalgamatedContact = ContactA as IAmalgamatedContact;
					otherContact = ContactB;
					_absorb = AbsorbContactB;
				}
				else
				{
					amalgamatedContact = ContactB as IAmalgamatedContact;
					otherContact = ContactA;
					_absorb = AbsorbContactA;
				}
				lock(_Associations)
				{
					newAssociationGUID =
						_Associations.CreateAssociation(
							amalgamatedContact.UniqueIdentifier,
							otherContact,
							_absorb);
				}
			}
			else
			{
				throw new PhoneStarModelException("C9279");
			}

			// Runs before the save, so the live list and prime keys reflect the new rows even if
			// saving fails.
			ResyncSingleAssociation(newAssociationGUID, AAmalgamatedContactShouldBePrime, removedAssociationGUID);

			lock(_Associations)
			{
				_Associations.Save();
			}

			IAmalgamatedContact result = null;
			// Null when no GUID was produced; otherwise the lookup result cast to
			// IAmalgamatedContact, which can itself be null.
			if(!String.IsNullOrEmpty(newAssociationGUID))
				result = GetContactByUniqueID(newAssociationGUID) as IAmalgamatedContact;
			return result;
		}

		/// <summary>
		/// Does nothing unless the unwrapped contact is an amalgamation. If no rows remain for it,
		/// its name and sort key are dropped and the amalgamation is removed. If rows remain, the
		/// contact is taken out of the live amalgamation directly. In both cases the removed
		/// contact is resynced, so it gets its own wrapper again.
		/// </summary>
		public void DeleteAssociation(IAmalgamatedContact AAmalgamatedContact, IUnassociatedContact AContactToRemove)
		{
			IContact amalgamatedContact = UnwrapContact(AAmalgamatedContact);
			if(amalgamatedContact is IAmalgamatedContact)
			{
				// Remove the association record for this contact from the file
				lock(_Associations)
				{
					_Associations.DeleteAssociation(amalgamatedContact.UniqueIdentifier, AContactToRemove);
				}
				_Associations.Invalidate();

				// Only the removed contact needs a resync; the remaining members keep their rows.
				List<string> currentAssociationProviderIds = new List<string> ( new string[] { AContactToRemove.UniqueIdentifier });

				// If this was the last association with this amalgamation
				// remove any other data about this contact from the files
				if(!_Associations.AssociationExists(amalgamatedContact.UniqueIdentifier))
				{
					lock(_AssociationNames)
					{
						_AssociationNames.Remove(amalgamatedContact.UniqueIdentifier);
					}
					lock(_PrimeContactSortKeys)
					{
						_PrimeContactSortKeys.Remove(amalgamatedContact.UniqueIdentifier);
					}
					_AssociationNames.Invalidate();
					_PrimeContactSortKeys.Invalidate();

					ResyncDeletedSingleAssociation(amalgamatedContact.UniqueIdentifier, currentAssociationProviderIds);
				}
				else
				{
					AmalgamatedContact existingAmalgamation;
					// The resync's removal pass reaches only amalgamations that the current rows
					// still name, and the row was just deleted, so the contact has to be taken out
					// of this amalgamation here.
					if(!_resyncInProgress && _AmalgamatedContacts.TryGetValue(amalgamatedContact.UniqueIdentifier, out existingAmalgamation))
						existingAmalgamation.Contacts.Remove(AContactToRemove);
					ResyncChildContactIds(currentAssociationProviderIds);
				}
			}
		}

		/// <summary>
		/// Removes every row, the name and the sort key of an amalgamation, then resyncs all former
		/// members so each gets its own wrapper back.
		/// </summary>
		public void DeleteAssociations(IAmalgamatedContact AAmalgamatedContact)
		{
			IContact amalgamatedContact = UnwrapContact(AAmalgamatedContact);
			if(amalgamatedContact is IAmalgamatedContact)
			{
				// Cache what providers were associated with this amalgamation to resync them after
				List<string> currentAssociationProviderIds = new List<string>();
				lock(_Associations)
				{
					// Member IDs are collected before the rows are deleted, because
					// FindAssociations returns nothing for the GUID afterwards.
					foreach(var association in _Associations.FindAssociations(amalgamatedContact.UniqueIdentifier))
					{
						currentAssociationProviderIds.Add(association.ContactUniqueIdentifier);
					}

					_Associations.DeleteAssociations(amalgamatedContact.UniqueIdentifier);
					_Associations.Invalidate();
				}

				// If this was the last association with this amalgamation
				// remove any other data about this contact from the files
				lock(_AssociationNames)
				{
					_AssociationNames.Remove(amalgamatedContact.UniqueIdentifier);
				}
				lock(_PrimeContactSortKeys)
				{
					_PrimeContactSortKeys.Remove(amalgamatedContact.UniqueIdentifier);
				}
				_AssociationNames.Invalidate();
				_PrimeContactSortKeys.Invalidate();
				ResyncDeletedSingleAssociation(amalgamatedContact.UniqueIdentifier, currentAssociationProviderIds);
			}
		}

		/// <summary>
		/// Stores a copy of the new name under the amalgamation's GUID and applies it to the live
		/// contact when it derives from ContactBase. It is ignored unless the unwrapped contact is
		/// an IAmalgamatedContact.
		/// </summary>
		public void SetAmalgamationName(IAmalgamatedContact AAmalgamatedContact, IName ANewName)
		{
			IContact amalgamatedContact = UnwrapContact(AAmalgamatedContact);
			if(amalgamatedContact is IAmalgamatedContact)
			{
				Name name = new Name(ANewName);
				lock(_AssociationNames)
				{
					_AssociationNames[amalgamatedContact.UniqueIdentifier] = name;
					_AssociationNames.Invalidate();
				}

				ContactBase cb = amalgamatedContact as ContactBase;
				if(cb != null)
				{
					cb.Name.AssignFrom(ANewName);
				}
			}
		}

		/// <summary>
		/// Reads the stored association table rather than the live dictionaries, so it is answered
		/// from the rows even while a resync is rebuilding the dictionaries.
		/// </summary>
		public bool IsAssociation(IContact AAmalgamatedContact)
		{
			bool returnValue;
			lock(_Associations)
			{
				returnValue = _Associations.AssociationExists(AAmalgamatedContact.UniqueIdentifier);
			}
			return returnValue;
		}

		/// <summary>
		/// Determines whether the contact is a prime (or preferred) contact.
		/// Primes are also showin in the list of contacts Primes are sorted
		/// to the top on the "All Contacts" screen in the UI.
		/// </summary>
		/// <param name="AContactUniqueIdentifier">This is the unique identifier of the contact</param>
		/// <returns>
		///   <c>true</c> if AContactUniqueIdentifier is a prime; otherwise, <c>false</c>.
		/// </returns>
		public bool IsPrime(string AContactUniqueIdentifier)
		{
			// Reflects the last idle-priority recompute, so a change to the sort keys shows here
			// only after _UpdatePrimeStatus has run.
			return _PrimeContactUniqueIDs.Contains(AContactUniqueIdentifier);
		}

		public event PrimeStatusChangedEventHandlerDelegate PrimeStatusChanged;

		/// <summary>
		/// Delegates to the Contacts collection's own ordering; the explicit cast throws
		/// InvalidCastException if that collection does not implement IComparer&lt;IContact&gt;.
		/// </summary>
		int IComparer<IContact>.Compare(IContact x, IContact y)
		{
			return ((IComparer<IContact>)Contacts).Compare(x, y);
		}

		#region Unit Testing

		/// <summary>
		/// Clears and saves only the association table; names, sort keys and the live contact list
		/// are left as they are.
		/// </summary>
		[Obsolete("You should not use this - it's for unit testing.")]
		public void DeleteAllAssociations()
		{
			lock(_Associations)
			{
				_Associations.Clear();
				_Associations.Save();
			}
		}

		/// <summary>
		/// Pumps the message loop until no child events are queued, no resync is running and no
		/// snapshot is waiting, or until 5 seconds have passed.
		/// </summary>
		[Obsolete("You should not use this - it's for unit testing.")]
		public void WaitForUpdatesToFinish()
		{
			System.Windows.Forms.Application.DoEvents();
			DateTime _start = DateTime.Now;

			while(_childProviderContactListOperation_Queue.Count > 0 ||
				_resyncInProgress ||
				_resyncContacts_Queue.Count > 0)
			{
				System.Windows.Forms.Application.DoEvents();
				if(DateTime.Now > _start.AddMilliseconds(5000))
					break;
			}
		}

		#endregion

		#region Unassociated Contact Handling

		protected delegate void ListOperationDelegate(IContact AContact, ListOperation AOperation);

		/// <summary>
		/// Adds a child contact to, or removes it from, a set of wrapper and amalgamation
		/// dictionaries and a destination list, raising the callback for each list change when one
		/// is given. The resync thread passes fresh local dictionaries with no callback; the main
		/// thread passes the live ones.
		/// </summary>
		protected void AddOrRemoveContact(IUnassociatedContact AContact, ListOperation AOperation, Dictionary<string, AmalgamatedContact> AExistingAmalgamatedContacts, Dictionary<string, AmalgamatedContact> AExistingWrappedContactsFromChildProviders, ICollection<IContact> ADestinationList, ListOperationDelegate AOnDestinationListChanged, bool ACleanUpContactsAssociations)
		{
			if(AOperation == ListOperation.Added)
			{
				List<AssociationTableRow> associations;
				lock(_Associations)
				{
					associations = _Associations.FindAssociations(AContact);
				}

				// If any row for the contact absorbs it, the contact gets no wrapper of its own.
				// Example: rows (g1, absorb false) and (g2, absorb true) mean no own wrapper,
				// while the contact appears in both g1 and g2.
				bool AnyHaveAbsorb = false;
				foreach(var assoc in associations)
				{
					if(assoc.AbsorbContact)
					{
						AnyHaveAbsorb = true;
						break;
					}
				}
				if(AnyHaveAbsorb)
				{
					AmalgamatedContact protheticUnassociatedContact;
					// An absorbed contact's old wrapper is removed from the list.
					if(AExistingWrappedContactsFromChildProviders.TryGetValue(AContact.UniqueIdentifier, out protheticUnassociatedContact))
					{
						AExistingWrappedContactsFromChildProviders.Remove(AContact.UniqueIdentifier);
						ADestinationList.Remove(protheticUnassociatedContact);
						if(AOnDestinationListChanged != null)
							AOnDestinationListChanged(protheticUnassociatedContact, ListOperation.Removed);
					}
				}
				else
				{
					// The wrapper takes the child's own ID, which is what lets UnwrapContact
					// recognise it later.
					var protheticUnassociatedContact = new AmalgamatedContact(this, AContact.UniqueIdentifier);
					protheticUnassociatedContact.Contacts.Add(AContact);

					AmalgamatedContact existingPrimeAssociation = null;
					// When a wrapper already exists, its provider functions are refreshed from the
					// new one instead of adding a second wrapper under the same key, which
					// Dictionary.Add would reject.
					AExistingWrappedContactsFromChildProviders.TryGetValue(AContact.UniqueIdentifier, out existingPrimeAssociation);
					if(existingPrimeAssociation != null)
					{
						(existingPrimeAssociation as IContact).ProviderFunctions.AssignFrom(protheticUnassociatedContact);
					}
					else
					{
						AExistingWrappedContactsFromChildProviders.Add(protheticUnassociatedContact.UniqueIdentifier, protheticUnassociatedContact);
						ADestinationList.Add(protheticUnassociatedContact);

						if(AOnDestinationListChanged != null)
							AOnDestinationListChanged(protheticUnassociatedContact, ListOperation.Added);
					}
				}

				// Each association row places the contact into the amalgamation for that GUID,
				// refreshing a member that is already present instead of adding it twice.
				foreach(var assoc in associations)
				{
					AmalgamatedContact existingAmalgamation = null;
					AExistingAmalgamatedContacts.TryGetValue(assoc.AssociationGUID, out existingAmalgamation);

					if(existingAmalgamation != null)
					{
						bool found = false;
						foreach(var c in existingAmalgamation.Contacts)
						{
							if(c.UniqueIdentifier == AContact.UniqueIdentifier)
							{
								found = true;
								c.ProviderFunctions.AssignFrom(AContact);
								break;
							}
						}
						if(!found)
							existingAmalgamation.Contacts.Add(AContact);
					}
					else
					{
						var newAmalgamation = new AmalgamatedContact(this, assoc.AssociationGUID);
						newAmalgamation.Contacts.Add(AContact);

						Name name;
						lock(_AssociationNames)
						{
							// With no stored name, the amalgamation takes a copy of the first
							// member's name, and that copy is stored for later use.
							if(!_AssociationNames.TryGetValue(assoc.AssociationGUID, out name))
							{
								name = new Name();
								name.AssignFrom(AContact.Name);
								_AssociationNames[assoc.AssociationGUID] = name;
								_AssociationNames.Invalidate();
							}
						}

						newAmalgamation.Name.AssignFrom(name);

						AExistingAmalgamatedContacts.Add(newAmalgamation.UniqueIdentifier, newAmalgamation);
						ADestinationList.Add(newAmalgamation);

						if(AOnDestinationListChanged != null)
							AOnDestinationListChanged(newAmalgamation, ListOperation.Added);
					}
				}

			}
			else
			{
				// Removal drops the wrapper, then takes the contact out of every amalgamation that
				// its current rows name, removing an amalgamation once it has zero members.
				AmalgamatedContact protheticUnassociatedContact;
				if(AExistingWrappedContactsFromChildProviders.TryGetValue(AContact.UniqueIdentifier, out protheticUnassociatedContact))
				{
					AExistingWrappedContactsFromChildProviders.Remove(AContact.UniqueIdentifier);
					ADestinationList.Remove(protheticUnassociatedContact);
					if(AOnDestinationListChanged != null)
						AOnDestinationListChanged(protheticUnassociatedContact, ListOperation.Removed);
				}

				List<AssociationTableRow> associations;
				lock(_Associations)
				{
					associations = _Associations.FindAssociations(AContact);
				}

				foreach(var assoc in associations)
				{
					AmalgamatedContact existingAmalgamation;
					if(AExistingAmalgamatedContacts.TryGetValue(assoc.AssociationGUID, out existingAmalgamation))
					{
						existingAmalgamation.Contacts.Remove(AContact);
						if(existingAmalgamation.ContactCount == 0)
						{
							AExistingAmalgamatedContacts.Remove(existingAmalgamation.UniqueIdentifier);
							ADestinationList.Remove(existingAmalgamation);
							if(AOnDestinationListChanged != null)
								AOnDestinationListChanged(existingAmalgamation, ListOperation.Removed);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the child of a per-contact wrapper, meaning an amalgamation with exactly one
		/// child whose ID equals its own. A one-member association keeps its own GUID and is
		/// returned unchanged.
		/// </summary>
		protected IContact UnwrapContact(IContact AContact)
		{
			IContact returnContact = AContact;
			if( AContact is IAmalgamatedContact &&
				AContact.ContactCount == 1)
			{
				foreach(var child in AContact.Contacts)
				{
					if(child.UniqueIdentifier == AContact.UniqueIdentifier)
					{
						returnContact = child;
					}
				}
			}

			return returnContact;
		}

		#endregion // Unassociated Contact Handling

		#region Contact Resync

		/// <summary>
		/// Main-thread start of a full resync. It snapshots every child provider's contacts, throws
		/// if any is not IUnassociatedContact, and queues the snapshot for the resync thread. The
		/// live dictionaries stay null until _ResyncContacts_Completed replaces them.
		/// </summary>
		protected virtual void ResyncContacts()
		{
			_resyncInProgress = true;

			_WrappedContactsFromChildProviders = null;
			_AmalgamatedContacts = null;

			var allChildContacts = new List<IContact> ();

			// The prosthetic "My Contact" will be updated when the ContactProvider
			// lets us know that the contacts from the individual providers have been updated
			foreach(ContactProviderBase contactProvider in ChildProviders)
			{
				foreach(IContact c in ((IContactProvider)contactProvider).Contacts)
				{
					if(c is IUnassociatedContact)
					{
						allChildContacts.Add(c);
					}
					else
					{
						throw new PhoneStarModelException("C9293");
					}
				}
			}

			// Pending child events are dropped; the snapshot is taken from the providers' current
			// lists.
			_childProviderContactListOperation_Queue.Clear();
			// Queueing and signalling happen under the queue lock, which the thread also holds
			// while it checks the queue.
			lock(_resyncContacts_Queue)
			{
			_resyncContacts_Queue.Add(allChildContacts);

			_resyncContactsThread_WorkAvailableEvent.Set();
			}
		}

		#endregion

		/// <summary>
		/// Rebuilds the placement of the given child IDs by looking each one up in every child
		/// provider, removing all found contacts and then adding them back against the current
		/// association rows. Example: after an absorb row is added for c, removal drops c's
		/// wrapper, and re-adding skips the wrapper and puts c into the amalgamation.
		/// </summary>
		protected virtual void ResyncChildContactIds(IEnumerable<string> AAffectedChildContactIds)
		{
			// While a full resync is running the live dictionaries are not available, so a new
			// full resync is queued instead; it reads the current association rows.
			if(_resyncInProgress)
			{
				ResyncContacts();
				return;
			}
			List<IUnassociatedContact> unassociatedContactsToResync = new List<IUnassociatedContact>();
			IContact unassociatedContact;

			// Find any remaining unassociated contacts with multiple associations
			foreach(IContactProvider childProvider in ChildProviders)
			{
				foreach(string contactId in AAffectedChildContactIds)
				{
					unassociatedContact = childProvider.GetContactByUniqueID(contactId);
					if(unassociatedContact is IUnassociatedContact)
					{
						unassociatedContactsToResync.Add(unassociatedContact as IUnassociatedContact);
					}
				}
			}
			// Every removal runs before any addition, so no contact is re-added while another
			// affected contact still sits in an amalgamation from the old rows.
			foreach(var item in unassociatedContactsToResync)
			{
				AddOrRemoveContact(item, ListOperation.Removed, _AmalgamatedContacts, _WrappedContactsFromChildProviders, Contacts, OnContactListOperation, false);
			}
			foreach(var item in unassociatedContactsToResync)
			{
				AddOrRemoveContact(item, ListOperation.Added, _AmalgamatedContacts, _WrappedContactsFromChildProviders, Contacts, OnContactListOperation, false);
			}

			PrimeStatusUpdateRequired();
		}

		/// <summary>
		/// Drops the deleted amalgamation from MonitoredContacts and the live dictionary when no
		/// resync is running, then resyncs the former members.
		/// </summary>
		protected virtual void ResyncDeletedSingleAssociation(string ARemovedAssociationUniqueId, IEnumerable<string> AAffectedChildContactIds)
		{
			if(!String.IsNullOrEmpty(ARemovedAssociationUniqueId) && !_resyncInProgress)
			{
				AmalgamatedContact existingPrimeAssociation;
				if(_AmalgamatedContacts.TryGetValue(ARemovedAssociationUniqueId, out existingPrimeAssociation))
				{
					MonitoredContacts.Remove(existingPrimeAssociation);
					_AmalgamatedContacts.Remove(ARemovedAssociationUniqueId);
				}			
			}

			ResyncChildContactIds(AAffectedChildContactIds);
		}

		/// <summary>
		/// Removes an amalgamation dissolved by a merge, records the prime choice, then resyncs
		/// every child ID that the new association's rows name.
		/// </summary>
		protected virtual void ResyncSingleAssociation(string ANewAssociationUniqueId, bool AShouldBePrimeContact, string ARemovedAssociationUniqueId)
		{
			if(!String.IsNullOrEmpty(ARemovedAssociationUniqueId) && !_resyncInProgress)
			{
				AmalgamatedContact existingPrimeAssociation;
				if(_AmalgamatedContacts.TryGetValue(ARemovedAssociationUniqueId, out existingPrimeAssociation))
				{
					MonitoredContacts.Remove(existingPrimeAssociation);
					_AmalgamatedContacts.Remove(ARemovedAssociationUniqueId);
				}			
			}

			bool foundExisting = false;

			AmalgamatedContact existingAssociation;
			if(!_resyncInProgress && _AmalgamatedContacts.TryGetValue(ANewAssociationUniqueId, out existingAssociation))
			{
				// The in-memory index is set here. A prime key is also stored below; otherwise the
				// stored sort key is updated through OnContactListOperation.
				existingAssociation.PrimeSortIndex = AShouldBePrimeContact ? 1 : -1;
				foundExisting = true;
			}

			// Stored key: an existing key is removed when the association is not to be prime and
			// otherwise kept with its value; a missing key becomes 1 when prime is requested. When
			// a live amalgamation exists and prime is not requested, the stored key is left as it
			// is.
			if(!foundExisting || AShouldBePrimeContact)
			{
				lock(_PrimeContactSortKeys)
				{
					if( _PrimeContactSortKeys.ContainsKey(ANewAssociationUniqueId))
					{
						if(!AShouldBePrimeContact)
						{
							_PrimeContactSortKeys.Remove(ANewAssociationUniqueId);
						}
						// else don't change the sort order for this Contact
					}
					else
					{
						if(AShouldBePrimeContact)
						{
							_PrimeContactSortKeys.Add(ANewAssociationUniqueId, 1);
						}
						// else nothing to do - it's the default position.
					}
				}
			}

			// The IDs are read from the rows after the edit, so members merged in from a dissolved
			// amalgamation are included.
			List<string> allChildIdsOfAssociations = new List<string>();

			List<AssociationTableRow> currentAssociations;
			lock(_Associations)
			{
				currentAssociations = _Associations.FindAssociations(ANewAssociationUniqueId);
			}
			
			foreach(var item in currentAssociations)
			{
				allChildIdsOfAssociations.Add(item.ContactUniqueIdentifier);
			}

			ResyncChildContactIds(allChildIdsOfAssociations);
		}

		/// <summary>
		/// Runs on the main thread after each installed resync, starting a pending background save
		/// and scheduling a prime recompute.
		/// </summary>
		protected virtual void OnResyncContactsCompleted()
		{
			if(_saveDataAfterResync)
			{
				_saveDataAfterResync = false;
				_DataFile.BackgroundSaveAll();
			}

			PrimeStatusUpdateRequired();
		}

		#region Protected Members.

		/// <summary>
		/// Handle when a Model is added or removed from the children list.
		/// </summary>
		/// <param name="AItem">an IContactProvider child of this instance</param>
		/// <param name="AOperation">Type of operation (add or remove)</param>
		protected override void OnChildProvidersListOperation(IContactProvider AItem, ListOperation AOperation)
		{
			switch(AOperation)
			{
			case ListOperation.Added:
				AItem.ContactListOperation += new EventHandler<IndexedListEventArgs<IContact>>(_Handle_ChildProviderContactListOperation);
				AItem.ContactListUpdated += new EventHandler(_Handle_ChildProviderContactListUpdated);
				if (AItem.MyContact is IUnassociatedContact)
				{
					_myContact.Contacts.Add(AItem.MyContact as IUnassociatedContact);
				}
				break;
			case ListOperation.Removed:
				AItem.ContactListOperation -= new EventHandler<IndexedListEventArgs<IContact>>(_Handle_ChildProviderContactListOperation);
				AItem.ContactListUpdated -= new EventHandler(_Handle_ChildProviderContactListUpdated);
				if (AItem.MyContact is IUnassociatedContact)
				{
					_myContact.Contacts.Remove(AItem.MyContact as IUnassociatedContact);
				}
				break;
			}

			ResyncContacts();
		}

		/// <summary>
		/// Reconciles stored sort keys with a contact's PrimeSortIndex. On add, a stored key fills
		/// an index below 0; if the contact has its own different index, that index overwrites the
		/// stored key; an unknown index of zero or more is stored. Example: stored 3 with index -1
		/// gives index 3 and no update; stored 3 with index 5 stores 5 and schedules a recompute.
		/// </summary>
		protected override void OnContactListOperation(IContact AContact, ListOperation AOperation, int AIndex)
		{
			base.OnContactListOperation(AContact, AOperation, AIndex);
			bool _update_primes = false;
			if(AOperation == ListOperation.Added)
			{
				int sortValue;
				lock(_PrimeContactSortKeys)
				{
					if(_PrimeContactSortKeys.TryGetValue(AContact.UniqueIdentifier, out sortValue))
					{
						if(AContact.PrimeSortIndex < 0)
						{
							AContact.PrimeSortIndex = sortValue;
						}
						else if(sortValue != AContact.PrimeSortIndex)
						{
							// A provider name has explicitly set the PrimeSortValue for this Contact
							lock(_PrimeContactSortKeys)
							{
								_PrimeContactSortKeys[AContact.UniqueIdentifier] = AContact.PrimeSortIndex;
							}
							_update_primes = true;
						}
					}
					else if(AContact.PrimeSortIndex >= 0)
					{
						// A provider name has set a PrimeSortValue for this Contact
						// which we didn't know about yet
						lock(_PrimeContactSortKeys)
						{
							_PrimeContactSortKeys[AContact.UniqueIdentifier] = AContact.PrimeSortIndex;
						}
						_update_primes = true;
					}
				}
			}
			else if(AOperation == ListOperation.Removed)
			{
				// On removal, a stored key is dropped only if the contact's index is below 0.
				if(AContact.PrimeSortIndex < 0)
				{
					// Only remove the Prime status for this particular association
					lock(_PrimeContactSortKeys)
					{
						if(_PrimeContactSortKeys.ContainsKey(AContact.UniqueIdentifier))
						{
							_PrimeContactSortKeys.Remove(AContact.UniqueIdentifier);
							_update_primes = true;
						}
					}
					// else PrimeSortIndex not set, remain unchanged
				}
				// else An unassociated contact associated with the other
				//      contact in the association list has Sort Index set
				//      to prime, the association remains Prime
			}

			// The map is invalidated and the recompute scheduled only when a stored key actually
			// changed.
			if(_update_primes)
			{
				_PrimeContactSortKeys.Invalidate();
				PrimeStatusUpdateRequired();
			}
		}

		/// <summary>
		/// Occurs when parent service availability status changes.
		/// </summary>
		/// <param name="AOldStatus">The old status.</param>
		/// <param name="ANewStatus">The new status.</param>
		protected override void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus AOldStatus, ServiceAvailabilityStatus ANewStatus)
		{
			// This ContactProvider has no "net-based" components.
		}

		/// <summary>
		/// Replaces any resync thread still alive, starts a new one, queues a full resync,
		/// schedules a prime recompute and marks the provider Available.
		/// </summary>
		public override void Initialize()
		{
			// Setup the "thread-based" components.
			base.Initialize();
			// The old thread is told to stop and woken; after 2 seconds it is aborted and joined
			// for 0.5 seconds more. The outcome is logged in the finally block either way.
			if(_resyncContactsThread != null && _resyncContactsThread.IsAlive)
			{
				string debugMsg = "_resyncContactsThread was still running";
				try
				{
				_uninitialized = true;
				_resyncContactsThread_WorkAvailableEvent.Set();
				if(!_resyncContactsThread.Join(2000))
				{
					debugMsg += ", join failed, aborting...";
					_resyncContactsThread.Abort();
					if(_resyncContactsThread.Join(500))
						debugMsg += ", aborted and joined successfully";
					else
						debugMsg += ", abort failed.";
				}
				else
					debugMsg += ", joined successfully";
				}
				finally
				{
				SysLog.WriteEntry(debugMsg, LogDetailLevel.Debug, InTouchLogCategory.Services, InTouchEventIdOperation.ThreadError, System.Diagnostics.EventLogEntryType.Warning);
				}
			}
			// Cleared before the new thread starts; with the flag still set, its loop would exit
			// at once.
			_uninitialized = false;
			_resyncContactsThread = new Thread(new ThreadStart(_ResyncContacts_ThreadProc));
			_resyncContactsThread.Name = "RootContactProv_resync";
			_resyncContactsThread.Start();

			ResyncContacts();
			PrimeStatusUpdateRequired();
			Available = ServiceAvailabilityStatus.Available;
		}

		/// <summary>
		/// Saves the data file with a blocking call, then sets the stop flag and wakes the thread,
		/// which exits after its current wait; the thread is not joined here.
		/// </summary>
		public override void Uninitialize()
		{
			_DataFile.Save_Blocking(true);
			base.Uninitialize();
			_uninitialized = true;

			_resyncContactsThread_WorkAvailableEvent.Set();
		}

		#endregion

		/// <summary>
		/// Throws ArgumentNullException for a null dispatcher, since every main-thread hand-off
		/// goes through it.
		/// </summary>
		public RootContactProvider(Dispatcher AMainThreadDispatcher)
			: base(null)
		{
			if(AMainThreadDispatcher == null)
				throw new ArgumentNullException();

			_mainThreadDispatcher = AMainThreadDispatcher;

			// The root's own identity is an amalgamation under a fixed ID, filled by
			// OnChildProvidersListOperation with each child provider's own contact.
			_myContact = new AmalgamatedContact(this, "{F2A398F9-0DF5-MyContactRoot-04A5C742}");

			//This is some code to ensure that the type is loaded so we can use TypeDescriptor.GetProperties on it
			PhoneNumberContactEntry.DialingTranslationManager.GetType();

			// The file name comes from the runtime type name, so a subclass uses its own file; the
			// backup is the same path with a .bak extension.
			_DataFile = new XmlDataFile(AMainThreadDispatcher, this.GetType().Name + "_data");
			_DataFile.FileName = Path.Combine(PhoneStarConfiguration.Instance.ConfigDir, this.GetType().Name + "_data.xml");
			_DataFile.BackupFileName = Path.ChangeExtension(_DataFile.FileName, ".bak");

			// The three tables are built on the data file before Load_Blocking runs.
			_Associations = new AssociationTable(_DataFile);
			_AssociationNames = new UniqueIdToNameMap(_DataFile, "AssociationNames");
			_PrimeContactSortKeys = new UniqueIdToIntMap(_DataFile, "SortKeys");

			_DataFile.Load_Blocking();
			
			// We need to catch contacts added/removed on the model;
			// We need to catch contacts that move, because their "default"
			// position changes when the location of the prime contact changes.
			// So we only update amalgamations and wrapped contacts received from
			// our child contact providers;  In all other cases we can forward "operations"
			// which didn't move position in the list.
			Contacts.RemovedDueToPositionChange += new EventHandler<ListEventArgs<IContact>>(
				delegate(object sender, ListEventArgs<IContact> e)
				{
					// Removals caused by a position change are forwarded without an index, so the
					// sort-key reconciliation runs for them.
					OnContactListOperation(e.Item, e.Operation);
				}
				);
			// Additions caused by a position change are forwarded with their new index, followed
			// by a list-updated notification.
			Contacts.AddedDueToPositionChange += new EventHandler<IndexedListEventArgs<IContact>>(
				delegate(object sender, IndexedListEventArgs<IContact> e)
				{
					OnContactListOperation(e.Item, e.Operation, e.ItemIndex);
					OnContactListUpdated();
				}
				);

			// The queues and the event are created here, before Initialize can start the thread
			// that reads them.
			_childProviderContactListOperation_Queue = new List<IndexedListEventArgs<IContact>>();
			_resyncContacts_Queue = new List<List<IContact>>();
			// Auto-reset: each Set releases one wait, and a Set made with no waiter stays
			// signalled until the thread's next WaitOne, so an early signal is not lost.
			_resyncContactsThread_WorkAvailableEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
		}
	}
}
