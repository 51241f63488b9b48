// Stands in for the value types and contact interfaces of MSN Messenger's automation library
// (MSNMessengerAPI), as the MSN part uses them.
using System.Collections;

namespace MSNMessengerAPI {
   /// <summary>A person's online status. All values stay below 0x100.</summary>
   public enum MISTATUS {
      MISTATUS_UNKNOWN = 0,
      MISTATUS_OFFLINE = 1,
      MISTATUS_ONLINE = 2,
      MISTATUS_INVISIBLE = 3,
      MISTATUS_BUSY = 4,
      MISTATUS_BE_RIGHT_BACK = 5,
      MISTATUS_IDLE = 6,
      MISTATUS_AWAY = 7,
      MISTATUS_ON_THE_PHONE = 8,
      MISTATUS_OUT_TO_LUNCH = 9
   }

   public enum MPHONE_TYPE {
      MPHONE_TYPE_HOME = 0,
      MPHONE_TYPE_WORK = 1,
      MPHONE_TYPE_MOBILE = 2
   }

   public interface IMSNMessengerContact {
      bool Blocked { get; }
      string FriendlyName { get; }
      bool IsSelf { get; }
      string ServiceId { get; }
      string ServiceName { get; }
      string SigninName { get; }
      MISTATUS Status { get; }
      string get_PhoneNumber(MPHONE_TYPE phoneType);
   }

   /// <summary>The contact list, enumerated as IMSNMessengerContact objects.</summary>
   public interface IMSNMessengerContacts : IEnumerable {
   }

   public interface IMSNMessengerConversationWnd {
      void AddContact(object pContact);
   }
}
