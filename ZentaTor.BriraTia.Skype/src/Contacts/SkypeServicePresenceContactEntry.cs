using System.Xml.Serialization;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype.Contacts
{
	/// <summary>
	/// The user's own presence entry. Presence shows the status last reported; SetPresence asks the
	/// service to change it, and Presence follows through the service's StatusChanged event.
	/// </summary>
	public class SkypeServicePresenceContactEntry : ServicePresenceContactEntryBase, ISkypeServicePresenceContactEntry
	{
		private SkypeUserPresence _presence;
		private ISkypeService _service;

		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.ISkypeAssembly_ContactEntryVisitor)AVisitor.SkypeAssemblyVisitor).Visit(this);
		}

		/// <summary>
		/// Dropped unless the service is available, or when the entry was deserialized without a
		/// service.
		/// </summary>
		public void SetPresence(SkypeUserPresence presence)
		{
			if (_service != null && _service.Status == Model.Services.ServiceAvailabilityStatus.Available)
			{
				_service.SetMyStatus(presence);
			}
		}

		[XmlIgnore]
		public SkypeUserPresence Presence
		{
			get { return _presence; }
			set
			{
				if (value != _presence)
				{
					_presence = value;
					OnChanged();
				}
			}
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "Skype_SkypeServicePresenceEntry_Desc"; }
		}

		public override string EntryTitle_LocalizationID
		{
			get { return "Skype_SkypeServicePresenceEntry_Title"; }
		}

		protected override int GetContactEntryDetailsHash()
		{
			return _presence.GetHashCode();
		}

		public SkypeServicePresenceContactEntry(IUnassociatedContact contact, SkypeUserPresence presence, ISkypeService service)
		{
			_service = service;
			_presence = presence;
			this.Constructor(contact);
		}

		public SkypeServicePresenceContactEntry()
		{
		}
	}
}
