/*
 * Exposes MSN instant messaging over a required IMSNService. A message request becomes a session
 * started with the selected entries' sign-in names. The user's presence is read and written
 * straight through to the service, and Consumes tells callers which contact entries this facility
 * can serve.
 */
using ZentaTor.BriraTia.Model.Contacts;
using System.Collections.Generic;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;

namespace ZentaTor.BriraTia.MSN.IM
{
	public class MSNInstantMessaging : IMSNInstantMessaging
	{
		private IMSNService _msnService;

		#region IInstantMessaging Members

		public void InitiateMessage(IEnumerable<IIMContactEntry> contacts)
		{
			InitiateMessage(contacts, "");
		}

		/// <summary>
		/// Only sign-in names reach StartIMSession. The request is dropped silently unless the
		/// service is Available and its API is Operating.
		/// </summary>
		public void InitiateMessage(IEnumerable<IIMContactEntry> contacts, string shortMessage)
		{
			if (_msnService.Status == ServiceAvailabilityStatus.Available && _msnService.APIState == ServiceAPIState.Operating)
			{
				List<string> Signins = new List<string>();
				foreach (IIMContactEntry entry in contacts)
				{
					Signins.Add(entry.SigninName);
				}

				_msnService.StartIMSession(Signins);
			}
		}

		public MSNPresence MyPresence
		{
			get { return _msnService.GetMyStatus(); }
			set { _msnService.SetMyStatus(value); }
		}

		public IThirdPartyService Service
		{
			get { return _msnService; }
		}

		/// <summary>
		/// Accepts MSN sign-in entries whenever the service is Available, whatever its API state,
		/// whereas InitiateMessage also requires Operating.
		/// </summary>
		public bool Consumes(IContactEntry contact_entry)
		{
			return contact_entry is Contacts.IMSNContactEntry && Service.Status == ServiceAvailabilityStatus.Available;
		}

		#endregion

		public MSNInstantMessaging(IMSNService parentService)
		{
			// A null service is logged and rejected, so _msnService is never null in a constructed
			// instance.
			if (parentService != null)
			{
				_msnService = parentService;
			}
			else
			{
				InTouchApplicationLog.WriteEntry("Attempt to instantiate MSNInstantMessaging facility passing null", LogDetailLevel.ldError, InTouchLogCategory.iteMSNService, InTouchEventIdOperation.ieIdOeprationNone, EventLogEntryType.Error);
				throw new PhoneStarModelException("Attempt to instantiate MSNInstantMessaging facility passing null");
			}

		}
	}
}
