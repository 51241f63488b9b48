/*
 * Represents the user's own MSN presence on the provider's my contact. Presence is the value shown
 * locally; its setter raises OnChanged only on a real change. SetPresence instead asks the service
 * to change the user's status. The shown value follows when the provider's status handler sets
 * Presence.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.Types;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.MSN.Contacts
{
	public class MSNServicePresenceContactEntry : ServicePresenceContactEntryBase, IMSNServicePresenceContactEntry
	{
		private MSNPresence _presence;
		private IMSNService _service;

		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.IMSNAssembly_ContactEntryVisitor)AVisitor.MSNAssemblyVisitor).Visit(this);
		}

		#region IMSNServicePresenceContactEntry Members

		/// <summary>
		/// Leaves _presence untouched. A request made while the service is absent, not Available,
		/// or not Operating is dropped silently.
		/// </summary>
		public void SetPresence(MSNPresence presence)
		{
			if (_service != null && _service.Status == Model.Services.ServiceAvailabilityStatus.Available &&
				_service.APIState == Model.Services.ServiceAPIState.Operating)
			{
				_service.SetMyStatus(presence);
			}
		}

		[XmlIgnore]
		public MSNPresence Presence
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
		#endregion

		#region IContactEntry Members

		public override string EntryDescription_LocalizationID
		{
			get { return "MSN_MSNPresenceEntry_Desc"; }
		}

		public override string EntryTitle_LocalizationID
		{
			get { return "MSN_MSNPresenceEntry_Title"; }
		}

		#endregion

		#region IContactEntryDetail Members

		protected override int GetContactEntryDetailsHash()
		{
			return _presence.GetHashCode();
		}

		#endregion

		/// <summary>
		/// The parameterless constructor leaves _service null, so SetPresence does nothing on such
		/// an instance.
		/// </summary>
		public MSNServicePresenceContactEntry(IUnassociatedContact contact, MSNPresence presence, IMSNService service)
		{
			_service = service;
			_presence = presence;
			this.Constructor(contact);
		}

		public MSNServicePresenceContactEntry()
		{
		}
	}
}
