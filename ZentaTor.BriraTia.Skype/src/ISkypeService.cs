using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype.Contacts.Events;
using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype {
   /// <summary>
   /// The client operations and events used by the telephony and IM facilities and the contact
   /// provider.
   /// </summary>
   public interface ISkypeService : IThirdPartyService {
      void SetMyStatus(SkypeUserPresence status);
      SkypeUserPresence GetMyStatus();

      /// <summary>
      /// Opens one chat holding every named contact.
      /// </summary>
      void StartIMSession(IEnumerable<string> signinNames);
      void StartCall(string signinName);
      void StartSkypeOutCall(string phoneNumber);

      IEnumerable<SkypeIntermediateContact> GetAllServiceContacts();

      /// <summary>
      /// Events are raised on the main UI thread.
      /// </summary>
      event SkypeContactChanged ContactAdded;
      event SkypeContactChanged ContactRemoved;
      event SkypeContactChanged ContactStatusChanged;
      event SkypeMyStatusChanged StatusChanged;
   }
}
