/*
 * Keeps contacts in two indexes under one reader-writer lock: a list sorted by each contact's
 * provider sort key, which gives positions and enumeration order, and a dictionary by unique
 * identifier, which gives lookup and membership. Adding a contact subscribes to its sort-key
 * change. The handler for that change moves the contact to its new position, raising a removed
 * event and then an added event with the new index. The nested monitored wrapper routes add,
 * remove and clear through the collection and raises its own Changed event, which callers can hold
 * back with nested begin and end calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Utils;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class ContactCollection : ICollection<IContact>, IComparer<IContact>
	{
		private ReaderWriterLockSlim _ReaderWriterLock;
		/// <summary>
		/// Keyed by sort key, so two contacts with the same sort key cannot both be held;
		/// SortedList.Add throws ArgumentException on a duplicate key.
		/// </summary>
		private SortedList<string, IContact> _ContactsCustomSorted;
		/// <summary>
		/// Keyed by UniqueIdentifier; each add and remove in this class changes this index together
		/// with the sorted list.
		/// </summary>
		private SortedDictionary<string, IContact> _ContactsByUId;
		private MonitoredContactCollection _MonitoredContacts;

		public event EventHandler<ListEventArgs<IContact>> RemovedDueToPositionChange;
		public event EventHandler<IndexedListEventArgs<IContact>> AddedDueToPositionChange;

		/// <summary>
		/// Re-keys a contact whose sort key has changed. The contact is taken out of both indexes,
		/// and the lock is released while RemovedDueToPositionChange runs so handlers can call back
		/// into the collection. The lock is then re-entered to add the contact back under its new
		/// key. A sender that is not an IContact, or a contact not in the sorted list, is ignored.
		/// </summary>
		void Contact_SortKeyChanged(object sender, EventArgs e)
		{
			IContact contact = sender as IContact;
			// Set once the write lock has been released explicitly, so the finally block does not
			// release it a second time.
			bool managedLock = false;
			if (contact != null)
			{
				_ReaderWriterLock.EnterWriteLock(); try
				{
					// Found by value because the stored key is the old sort key, which can no
					// longer be read from the contact.
					int index = _ContactsCustomSorted.IndexOfValue(contact);
					if (index >= 0)
					{
						_ContactsCustomSorted.RemoveAt(index);
						_ContactsByUId.Remove(contact.UniqueIdentifier);
					_ReaderWriterLock.ExitWriteLock(); try
					{
						OnRemovedDueToPositionChange(contact);
					} finally { _ReaderWriterLock.EnterWriteLock(); }
						// The new key is read once and reused to find the position reported to
						// AddedDueToPositionChange.
						string SortKey = contact.ProviderFunctions.SortKey;
						_ContactsCustomSorted.Add(SortKey, contact);
						_ContactsByUId.Add(contact.UniqueIdentifier, contact);
					// Released before the added event so its handlers run outside the lock.
					_ReaderWriterLock.ExitWriteLock(); managedLock = true;
						OnAddedDueToPositionChange(contact, _ContactsCustomSorted.IndexOfKey(SortKey));
					}
				} finally { if (!managedLock) _ReaderWriterLock.ExitWriteLock(); }
			}
		}

		/// <summary>
		/// Add calls this with Added, and Clear, Remove and RemoveAt call it with Removed; the
		/// re-keying handler does not, so the subscription survives a move.
		/// </summary>
		private void CollectionOperationNotification(IContact AContact, ListOperation AOperation)
		{
			switch (AOperation)
			{
				case ListOperation.Added:
					AContact.ProviderFunctions.SortKeyChanged += new EventHandler(Contact_SortKeyChanged);
					break;
				case ListOperation.Removed:
					AContact.ProviderFunctions.SortKeyChanged -= new EventHandler(Contact_SortKeyChanged);
					break;
			}
		}

		private void OnRemovedDueToPositionChange(IContact AContact)
		{
			if (RemovedDueToPositionChange != null)
				RemovedDueToPositionChange(this, new ListEventArgs<IContact>(AContact, ListOperation.Removed));
		}

		/// <summary>
		/// AIndex is the contact's position in sort-key order after the move.
		/// </summary>
		private void OnAddedDueToPositionChange(IContact AContact, int AIndex)
		{
			if (AddedDueToPositionChange != null)
				AddedDueToPositionChange(this, new IndexedListEventArgs<IContact>(AContact, ListOperation.Added, AIndex));
		}
		#region ICollection<IContact> members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		public IEnumerator<IContact> GetEnumerator()
		{
			_ReaderWriterLock.EnterReadLock(); try
			{
				// A copy taken under the lock is enumerated, so changes made meanwhile on other
				// threads do not reach the enumeration.
				return new List<IContact>(_ContactsCustomSorted.Values).GetEnumerator();
			}
			finally { _ReaderWriterLock.ExitReadLock(); }
		}

		public int Count
		{
			get
			{
				return _ContactsCustomSorted.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Throws ArgumentException for a known identifier, and SortedList throws one for a sort
		/// key already held; either way neither index has changed, since the sorted-list add comes
		/// first.
		/// </summary>
		public void Add(IContact ANewContact)
		{
			_ReaderWriterLock.EnterWriteLock(); try
			{
				// A known identifier is refused before either index changes, so a refused add
				// leaves both indexes as they were.
				if (_ContactsByUId.ContainsKey(ANewContact.UniqueIdentifier))
					throw new ArgumentException("A contact with this identifier is already present.");
				_ContactsCustomSorted.Add(ANewContact.ProviderFunctions.SortKey, ANewContact);
				_ContactsByUId.Add(ANewContact.UniqueIdentifier, ANewContact);
				CollectionOperationNotification(ANewContact, ListOperation.Added);
			}
			finally { _ReaderWriterLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Unsubscribes every contact before emptying both indexes, and raises no events of its
		/// own.
		/// </summary>
		public void Clear()
		{
			_ReaderWriterLock.EnterWriteLock(); try
			{
				foreach (IContact c in _ContactsCustomSorted.Values)
					CollectionOperationNotification(c, ListOperation.Removed);
				_ContactsCustomSorted.Clear();
				_ContactsByUId.Clear();
			}
			finally { _ReaderWriterLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Membership is by UniqueIdentifier only, so a different object with a stored identifier
		/// counts as contained; null returns false without locking.
		/// </summary>
		public bool Contains(IContact AContact)
		{
			if (AContact == null) return false;
			_ReaderWriterLock.EnterReadLock(); try
			{
				IContact o;
				if (_ContactsByUId.TryGetValue(AContact.UniqueIdentifier, out o))
					return true;
				return false;
			}
			finally { _ReaderWriterLock.ExitReadLock(); }
		}

		/// <summary>
		/// Copies in sort-key order; argument and bounds checks are those of the sorted list's
		/// value collection.
		/// </summary>
		public void CopyTo(IContact[] array, int arrayIndex)
		{
			_ReaderWriterLock.EnterReadLock(); try
			{
				_ContactsCustomSorted.Values.CopyTo(array, arrayIndex);
			}
			finally
			{
				_ReaderWriterLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Looks for the exact value in sort order first, then falls back to the identifier;
		/// returns true only when a stored contact left the sorted list, which also unsubscribes
		/// it.
		/// </summary>
		public bool Remove(IContact AContact)
		{
			bool result = false;
			_ReaderWriterLock.EnterWriteLock(); try
			{
				if (AContact != null)
				{
					int index = _ContactsCustomSorted.Values.IndexOf(AContact);
					// Membership is by identifier, as in Contains, so another instance with a
					// stored contact's identifier removes that stored contact.
					IContact stored;
					if (index < 0 && _ContactsByUId.TryGetValue(AContact.UniqueIdentifier, out stored))
					{
						AContact = stored;
						index = _ContactsCustomSorted.Values.IndexOf(stored);
					}
					// When no sorted entry matched, any identifier entry is still dropped and
					// false is returned.
					if (index < 0)
					{
						_ContactsByUId.Remove(AContact.UniqueIdentifier);
					}
					else
					{
						_ContactsCustomSorted.RemoveAt(index);
						_ContactsByUId.Remove(AContact.UniqueIdentifier);
						CollectionOperationNotification(AContact, ListOperation.Removed);
						result = true;
					}
				}
			}
			finally
			{
				_ReaderWriterLock.ExitWriteLock();
			}
			return result;
		}
		#endregion
		#region IComparer<IContact> members
		/// <summary>
		/// Uses the sorted list's own key comparer, so results agree with positions in the
		/// collection; null orders before any contact and two nulls are equal.
		/// </summary>
		int System.Collections.Generic.IComparer<IContact>.Compare(IContact x, IContact y)
		{
			if ((x == null) && (y != null)) return -1;
			if ((x == null) && (y == null)) return 0;
			if ((x != null) && (y == null)) return 1;
			return _ContactsCustomSorted.Comparer.Compare(x.ProviderFunctions.SortKey, y.ProviderFunctions.SortKey);
		}
		#endregion

		/// <summary>
		/// Returns null for an unknown identifier instead of throwing.
		/// </summary>
		public IContact this[string AUniqueIdentifier]
		{
			get
			{
				IContact result; _ReaderWriterLock.EnterReadLock(); try
				{
					if (!_ContactsByUId.TryGetValue(AUniqueIdentifier, out result))
						result = null;
				}
				finally { _ReaderWriterLock.ExitReadLock(); }
				return result;
			}
		}

		/// <summary>
		/// Position in sort-key order; an index outside 0 to Count - 1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public IContact this[int AIndex]
		{
			get
			{
				_ReaderWriterLock.EnterReadLock(); try { return _ContactsCustomSorted.Values[AIndex]; }
				finally { _ReaderWriterLock.ExitReadLock(); }
			}
		}

		public void RemoveAt(int index)
		{
			_ReaderWriterLock.EnterWriteLock(); try
			{
				// Read first because its identifier is needed after it leaves the sorted list.
				IContact c = _ContactsCustomSorted.Values[index];
				_ContactsCustomSorted.RemoveAt(index);
				_ContactsByUId.Remove(c.UniqueIdentifier);
				CollectionOperationNotification(c, ListOperation.Removed);
			}
			finally { _ReaderWriterLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Matches by the contact's equality in sort order, not by identifier, so unlike Contains
		/// it gives -1 for another instance sharing a stored identifier.
		/// </summary>
		public int IndexOf(IContact AContact)
		{
			_ReaderWriterLock.EnterReadLock(); try { return _ContactsCustomSorted.Values.IndexOf(AContact); }
			finally { _ReaderWriterLock.ExitReadLock(); }
		}

		public IMonitoredContactCollection MonitoredCollection
		{
			get { return _MonitoredContacts; }
		}

		public ContactCollection()
		{
			_ReaderWriterLock = new ReaderWriterLockSlim();
			_ContactsByUId = new SortedDictionary<string, IContact>();
			_ContactsCustomSorted = new SortedList<string, IContact>();
			_MonitoredContacts = new MonitoredContactCollection(this);
		}

		/// <summary>
		/// Forwards each operation to the parent; only operations made through this wrapper raise
		/// Changed, while direct changes on the parent and re-keying do not.
		/// </summary>
		private class MonitoredContactCollection : IMonitoredContactCollection
		{
			private ContactCollection _parent;
			/// <summary>
			/// Nesting depth of suppression; Changed is raised only at depth zero.
			/// </summary>
			private int _changeDepth;
			/// <summary>
			/// Records that a change was swallowed while suppressed, for
			/// EndSuppressingChangedEvents to report.
			/// </summary>
			private bool _changesOccurred;

			public event EventHandler<IndexedListEventArgs<IContact>> Changed;

			#region IEnumerable<IContact> Members
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return _parent.GetEnumerator();
			}
			public IEnumerator<IContact> GetEnumerator()
			{
				return _parent.GetEnumerator();
			}
			#endregion

			#region ICollection<IContact> Members
			public int Count
			{
				get { return _parent.Count; }
			}

			public bool IsReadOnly
			{
				get { return _parent.IsReadOnly; }
			}

			public void Add(IContact item)
			{
				_parent.Add(item);
				// The index is looked up after the add, so it is the new contact's sorted
				// position.
				OnChanged(item, ListOperation.Added, _parent.IndexOf(item));
			}

			public void Clear()
			{
				// The old contents are copied only when someone listens, since they are needed
				// just to name each removed contact; each removal is reported with index -1.
				List<IContact> oldContacts = null; if (Changed != null)
					oldContacts = new List<IContact>(_parent);
				_parent.Clear();
				if (oldContacts != null)
					foreach (IContact c in oldContacts)
						OnChanged(c, ListOperation.Removed, -1);
			}

			public bool Contains(IContact item)
			{
				return _parent.Contains(item);
			}

			public void CopyTo(IContact[] array, int arrayIndex)
			{
				_parent.CopyTo(array, arrayIndex);
			}

			public bool Remove(IContact item)
			{
				bool result = _parent.Remove(item);
				// Raised only when the parent actually removed a contact, again with index -1.
				if (result)
					OnChanged(item, ListOperation.Removed, -1);
				return result;
			}
			#endregion

			public void OnChanged(IContact AListItem, ListOperation AOperation, int AIndex)
			{
				if (_changeDepth == 0)
				{ if (Changed != null)	Changed(this, new IndexedListEventArgs<IContact>(AListItem, AOperation, AIndex)); }
				else
					_changesOccurred = true;
			}

			public void BeginSuppressingChangedEvents()
			{
				_changeDepth++;
			}

			/// <summary>
			/// Must pair with an earlier Begin, or ApplicationException is thrown. Returns true
			/// only when the outermost call closes after a suppressed change: Begin, Begin, Add,
			/// End gives false, and the next End gives true and clears the flag. Suppressed events
			/// are not replayed, so the true result is the only signal.
			/// </summary>
			public bool EndSuppressingChangedEvents()
			{
				bool result = false;
				if (_changeDepth > 0)
				{
					_changeDepth--;
					if ((_changeDepth == 0) && _changesOccurred)
					{
						_changesOccurred = false;
						result = true;
					}
				}
				else throw new ApplicationException("ContactCollection.MonitoredContactCollection.EndSuppressingChangedEvents() called without matching BeginSuppressingChangedEvents()");
				return result;
			}

			public MonitoredContactCollection(ContactCollection AParent)
			{
				_parent = AParent;
				_changeDepth = 0;
				_changesOccurred = false;
			}
		}
	}
}
