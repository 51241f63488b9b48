/*
 * A Skype contact's presence as a contact entry. SkypeContactProvider creates one for each contact
 * from the client's status and overwrites Presence on each ContactStatusChanged event, and the
 * setter notifies the base class only on a real change.
 */
using System.Xml.Serialization;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype.Contacts
{
	/// <summary>
	/// A Skype contact's presence entry. Presence is not serialized, so a cached contact shows
	/// Unknown until the service reports a status.
	/// </summary>
	public class SkypePresenceContactEntry : ContactEntryBase, ISkypePresenceContactEntry
	{
		private SkypePresence _presence;

		[XmlIgnore]
		public SkypePresence Presence
		{
			get { return _presence; }
			set
			{
				// Skipping equal values keeps OnChanged from firing when the service repeats a
				// status.
				if (value != _presence)
				{
					_presence = value;
					OnChanged();
				}
			}
		}

		protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
		{
			// Compared by type and presence only.
			return AContactEntry is SkypePresenceContactEntry &&
				((SkypePresenceContactEntry)AContactEntry).Presence == Presence;
		}

		protected override int GetContactEntryDetailsHash()
		{
			// The hash covers presence only, in line with IsIdenticalTo.
			return _presence.GetHashCode();
		}

		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.ISkypeAssembly_ContactEntryVisitor)AVisitor.SkypeAssemblyVisitor).Visit(this);
		}

		override public string EntryTitle_LocalizationID
		{
			get { return "Skype_SkypePresenceEntry_Title"; }
		}

		override public string EntryDescription_LocalizationID
		{
			get { return "Skype_SkypePresenceEntry_Desc"; }
		}

		public override bool ContainsSubstring(string ASearchString)
		{
			// Presence is never matched by text search.
			return false;
		}

		public SkypePresenceContactEntry(IUnassociatedContact parent, SkypePresence presence)
		{
			// Set on the field rather than through Presence, so no OnChanged is raised while the
			// entry is built.
			_presence = presence;
			Constructor(parent);
		}

		public SkypePresenceContactEntry()
		{
		}
	}
}
