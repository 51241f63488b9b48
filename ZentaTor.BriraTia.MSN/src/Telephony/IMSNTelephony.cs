/*
 * Telephony facility for MSN that adds MakeCall, placing a call to a given contact entry.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.MSN.Contacts;

namespace ZentaTor.BriraTia.MSN.Telephony {
   public interface IMSNTelephony : Model.Facilities.Telephony.ITelephony {
 
      #region - IMSNTelephony methods -
      void MakeCall(IContactEntry contact);
      #endregion - IMSNTelephony methods -
   }
}
