/*
 * Holds a contact's MSN presence as a contact entry. The presence is left out of XML
 * serialization, and its setter raises OnChanged only when the value really differs. Identity and
 * the details hash depend only on the presence.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.MSN.Types;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.MSN.Contacts
{
	public class MSNPresenceContactEntry : ContactEntryBase, IMSNPresenceContactEntry
	{
		private MSNPresence _presence;
		#region IMSNPresenceContactEntry Members

		[XmlIgnore]
		public MSNPresence Presence
		{
			get { return _presence; }
			set { 
				if (value != _presence)
				{
					_presence = value;
					OnChanged();
				}
			}
		}

		#endregion

		protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
		{
			return AContactEntry is MSNPresenceContactEntry &&
				((MSNPresenceContactEntry)AContactEntry).Presence == Presence;
		}

		protected override int GetContactEntryDetailsHash()
		{
			return _presence.GetHashCode();
		}

		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.IMSNAssembly_ContactEntryVisitor)AVisitor.MSNAssemblyVisitor).Visit(this);
		}

		override public string EntryTitle_LocalizationID
		{
			get { return "MSN_MSNPresenceEntry_Title"; }
		}

		override public string EntryDescription_LocalizationID
		{
			get { return "MSN_MSNPresenceEntry_Desc"; }
		}

		/// <summary>
		/// Presence is never matched by a text search.
		/// </summary>
		public override bool ContainsSubstring(string ASearchString)
		{
			return false;
		}

		/// <summary>
		/// Assigning the field directly sets the presence without raising OnChanged, before the
		/// entry attaches to its contact.
		/// </summary>
		public MSNPresenceContactEntry(IUnassociatedContact parent, MSNPresence presence)
		{
			_presence = presence;
			Constructor(parent);
		}

		public MSNPresenceContactEntry()
		{
		}
	}
}
