/*
 * A contact that owns a list of contact entries and keeps each entry's parent link and change
 * subscription in step with that list. Adding or removing an entry through the list runs
 * Handle_SomethingChanged, which attaches or detaches the entry. That handler then forwards the
 * event to the base contact's handling, as it also does for changes inside an entry. Equality,
 * search and assignment extend the base contact's versions by also taking the entries into
 * account.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Model.Error;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class UnassociatedContact : ContactBase, IEntryParentContact
	{
		private MonitorableCollection<IContactEntry> _Entries;

		IEnumerable<IContactEntry> IUnassociatedContact.Entries
		{
			get { return _Entries; }
		}

		[XmlIgnore()]
		public MonitorableCollection<IContactEntry> Entries
		{
			get { return this._Entries; }
		}

		/// <summary>
		/// Returns the first entry in list order whose runtime type is, derives from or implements
		/// the given type, or null if there is none.
		/// </summary>
		public IContactEntry GetEntryByType(Type ADesiredClassOrInterface)
		{
			foreach (IContactEntry e in this.Entries)
			{
				if (ADesiredClassOrInterface.IsAssignableFrom(e.GetType()))
					return e;
			}
			return null;
		}

		#region IEntryParentContact members
		void IEntryParentContact.AddEntry(IContactEntry ANewEntry)
		{
			this.Entries.Add(ANewEntry);
		}
		#endregion

		protected override void Handle_SomethingChanged(object sender, EventArgs e)
		{
			if (sender == _Entries)
			{
				ListEventArgs<IContactEntry> la = e as ListEventArgs<IContactEntry>;
				if (la != null && la.Item != null)
				{
					ContactEntryBase ce = (ContactEntryBase)la.Item;
					switch (la.Operation)
					{
						case ListOperation.Added:
							// An entry already attached to another contact is refused with a model
							// exception, so an entry belongs to at most one contact.
							if ((ce.ParentContact != this) && (ce.ParentContact != null))
								throw new PhoneStarModelException("C8753");
							ce.SetContact(this);
							ce.Changed += Handle_SomethingChanged;
							break;
						case ListOperation.Removed:
							ce.SetContact(null);
							ce.Changed -= Handle_SomethingChanged;
							break;
					}
				}
			}
			base.Handle_SomethingChanged(sender, e);
		}

		/// <summary>
		/// Compares as multisets by Equals, with each given entry consuming one match from a copy
		/// of this list: own A, B against B, A gives true; own A, A against A gives false, as one A
		/// is left.
		/// </summary>
		protected bool CompareEntryList(IEnumerable<IContactEntry> AEntryList)
		{
			List<IContactEntry> l = new List<IContactEntry>(_Entries);
			foreach (IContactEntry entry in AEntryList)
			{
				int index = l.FindIndex(delegate(IContactEntry compareEntry) { return compareEntry.Equals(entry); } );
				if (index >= 0)
					l.RemoveAt(index);
				else
					return false;
			}
			return l.Count == 0;
		}

		public override bool ContainsSubstring(string ASearchString)
		{
			if (base.ContainsSubstring(ASearchString)) return true;
			foreach (IContactEntry e in this.Entries)
				if (e.ContainsSubstring(ASearchString)) return true;
			return false;
		}

		protected override bool DoAssignFrom(IContact ASource)
		{
			// The base assignment runs before the source type is checked.
			bool result = base.DoAssignFrom(ASource);
			IUnassociatedContact uac = ASource as IUnassociatedContact;
			if (uac == null) throw new PhoneStarModelException("C9884");
			result |= !this.CompareEntryList(uac.Entries);
			this._Entries.BeginSuppressingChanges();
			foreach (ContactEntryBase ce in this._Entries)
			{
				ce.SetContact(null);
				ce.Changed -= Handle_SomethingChanged;
			}
			this._Entries.Clear();
			// The source's own entry objects, not copies, are added and re-parented to this
			// contact.
			foreach (ContactEntryBase ce in uac.Entries)
			{
				this._Entries.Add(ce);
				ce.SetContact(this);
				ce.Changed += Handle_SomethingChanged;
			}
			this._Entries.EndSuppressingChanges();
			return result;
		}

		#region IEntryParentContact members
		public virtual void OnParentDemoted() { }

		public virtual void OnParentPromoted() { }
		#endregion

		public override bool Equals(object obj)
		{
			bool result = base.Equals(obj);
			if (result)
			{
				UnassociatedContact o = obj as UnassociatedContact;
				if (o == null) return false;
				result = CompareEntryList(o.Entries);
			}
			return result;
		}

		/// <summary>
		/// Entries are left out of the hash, so contacts equal by Equals, which also requires equal
		/// base parts, still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		[XmlArray("Entries")]
		public InterfaceCollectionToObjectAdapter<IContactEntry, ContactEntryBase> XmlSerializationEntries
		{
			// Builds a new adapter over Entries on each read; this property carries the entries in
			// XML under the name Entries, while Entries itself is ignored.
			get { return new InterfaceCollectionToObjectAdapter<IContactEntry, ContactEntryBase>(Entries); }
		}

		public UnassociatedContact(IContactProvider AContactProvider, string AUniqueIdentifier)
			: base(AContactProvider, AUniqueIdentifier)
		{
			this._Entries = new MonitorableCollection<IContactEntry>();
			this._Entries.Changed += Handle_SomethingChanged;
		}

		internal UnassociatedContact()
			: this(null, String.Empty)
		{
		}
	}
}
