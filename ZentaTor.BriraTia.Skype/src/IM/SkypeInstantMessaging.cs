using System.Collections.Generic;
using System.Diagnostics;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype.Contacts;

namespace ZentaTor.BriraTia.Skype.IM
{
	/// <summary>
	/// Instant-messaging facility that opens Skype chats.
	/// </summary>
	public class SkypeInstantMessaging : IInstantMessaging
	{
		private ISkypeService _skypeService;

		/// <summary>
		/// Opens one chat with all the given contacts; does nothing unless the service is available.
		/// </summary>
		public void InitiateMessage(IEnumerable<IIMContactEntry> contacts)
		{
			if (_skypeService.Status == ServiceAvailabilityStatus.Available)
			{
				List<string> signins = new List<string>();
				foreach (IIMContactEntry entry in contacts)
				{
					signins.Add(entry.SigninName);
				}

				_skypeService.StartIMSession(signins);
			}
		}

		public IThirdPartyService Service
		{
			get { return _skypeService; }
		}

		/// <summary>
		/// Claims only Skype entries, and only while the service is available.
		/// </summary>
		public bool Consumes(IContactEntry contact_entry)
		{
			return contact_entry is ISkypeContactEntry && Service.Status == ServiceAvailabilityStatus.Available;
		}

		public SkypeInstantMessaging(ISkypeService parentService)
		{
			if (parentService == null)
			{
				InTouchApplicationLog.WriteEntry("Attempt to instantiate SkypeInstantMessaging facility passing null", LogDetailLevel.Normal, InTouchLogCategory.Skype_facility, 0, EventLogEntryType.Error);
				throw new PhoneStarModelException("Attempt to instantiate SkypeInstantMessaging facility passing null");
			}
			_skypeService = parentService;
		}
	}
}
