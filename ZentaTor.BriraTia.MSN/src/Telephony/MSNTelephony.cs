/*
 * Places MSN voice calls through the IMSNService it is built with. MakeCall passes the contact's
 * sign-in name to StartVoiceSession, and Consumes accepts a contact only while that service is
 * Available.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;

namespace ZentaTor.BriraTia.MSN.Telephony {
   public class MSNTelephony : IMSNTelephony {
      private IMSNService _service;

      /// <summary>
      /// A null service is logged and rejected with an exception, so _service is never null after
      /// construction.
      /// </summary>
      public MSNTelephony(IMSNService parent) {
         if ( parent != null) {
            _service = parent;
         } else {
            InTouchApplicationLog.WriteEntry("Attempt to instantiate MSN Telephony facility passing null",
                                             LogDetailLevel.Brief,
                                             InTouchLogCategory.MSN_Startups_and_teardowns,
                                             0,
                                             EventLogEntryType.Error);

            throw new PhoneStarModelException("Attempt to instantiate MSN Telephony facility passing null");
         }
      }

      #region - IMSNTelephony methods -    

      public void MakeCall(IContactEntry contact) {
         _service.StartVoiceSession((contact as IMSNContactEntry).SigninName);
      }
      #endregion - IMSNTelephony methods -

      #region - ITelephony methods -
      /// <summary>
      /// Example: an IMSNContactEntry is accepted only while the service reports Available; an
      /// entry of any other type is refused whatever the status.
      /// </summary>
      public bool Consumes(IContactEntry contact_entry) {
         return (contact_entry is IMSNContactEntry &&
                 Service.Status == ServiceAvailabilityStatus.Available);
      }

      public IThirdPartyService Service {
         get {
            return _service;
         }
      }
      #endregion - ITelephony methods -
   }
}
