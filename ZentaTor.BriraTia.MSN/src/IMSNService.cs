/*
 * Contract for the MSN service: set and read the user's own presence, open IM or voice sessions by
 * sign-in name, and look up one or all contacts as MSNIntermediateContact copies. Callers can also
 * subscribe to events for contact changes and own status changes.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.MSN.Contacts.Events;
using ZentaTor.BriraTia.MSN.Types;

namespace ZentaTor.BriraTia.MSN {
   public interface IMSNService : IThirdPartyService {
      void SetMyStatus(MSNPresence status);
      MSNPresence GetMyStatus();

      void StartIMSession(IEnumerable<string> signinNames);
      void StartVoiceSession(string signinName);

      MSNPresence GetContactStatusBySigninName(string signinName);
      MSNIntermediateContact GetContactBySigninName(string signinName);

      IEnumerable<MSNIntermediateContact> GetAllServiceContacts();

      event MSNContactAdded ContactAdded;
      event MSNContactChanged ContactDetailsChanged;
      event MSNContactRemoved ContactRemoved;
      event MSNContactStatusChanged ContactStatusChanged;
      event MSNMyStatusChanged StatusChanged;
   }
}
