/*
 * Plain data holder for one MSN contact, filled by MSNServiceImplementation from a COM contact.
 * Its values stay usable after the COM reference is released and can be handed to event handlers
 * on the dispatcher's thread.
 */
using System.Collections.Generic;
using MSNMessengerAPI;
using ZentaTor.BriraTia.MSN.Types;

namespace ZentaTor.BriraTia.MSN.Types {
   public class MSNIntermediateContact {
      #region - Member Variables -
      bool _blocked;
      string _friendlyName;
      bool _isSelf;
      /// <summary>
      /// Holds only the numbers that were non-empty when copied. The service's conversion always
      /// sets it, but a new instance starts with null.
      /// </summary>
      IDictionary<MSNPhoneType, string> _phoneNumbers;
      string _serviceId;
      string _serviceName;
      string _signinName;
      MSNPresence _status;
      #endregion - Member Variables -

      #region - Construction/destruction -
      public MSNIntermediateContact() {
      }
      #endregion - Construction/destruction -

      #region - Property handling -
      public bool Blocked {
         get { return _blocked; }
         set { _blocked = value; }
      }

      public string FriendlyName {
         get { return _friendlyName; }
         set { _friendlyName = value; }
      }

      public bool IsSelf {
         get { return _isSelf; }
         set { _isSelf = value; }
      }

      public IDictionary<MSNPhoneType, string> PhoneNumbers {
         get { return _phoneNumbers; }
         set { _phoneNumbers = value; }
      }

      public string ServiceId {
         get { return _serviceId; }
         set { _serviceId = value; }
      }

      public string ServiceName {
         get { return _serviceName; }
         set { _serviceName = value; }
      }

      public string SigninName {
         get { return _signinName; }
         set { _signinName = value; }
      }

      /// <summary>
      /// Cast directly from MISTATUS by the service's conversion.
      /// </summary>
      public MSNPresence Status {
         get { return _status; }
         set { _status = value; }
      }
      #endregion - Property handling -
   }
}
