// Stands in for a contact object of MSN Messenger's automation library (MSNMessengerAPI): a person
// on the running program's contact list, or the signed-in user.
using System.Collections.Generic;

namespace MSNMessengerAPI {
   internal class MessengerContact : IMSNMessengerContact {
      internal readonly Dictionary<MPHONE_TYPE, string> Phones = new Dictionary<MPHONE_TYPE, string>();

      internal MessengerContact(string signinName, string friendlyName, MISTATUS status, bool isSelf) {
         SigninName = signinName;
         FriendlyName = friendlyName.Length > 0 ? friendlyName : signinName;
         Status = status;
         IsSelf = isSelf;
      }

      public bool Blocked { get; internal set; }
      public string FriendlyName { get; private set; }
      public bool IsSelf { get; private set; }
      public string ServiceId { get { return MessengerProgram.ServiceId; } }
      public string ServiceName { get { return "MSN"; } }
      public string SigninName { get; private set; }
      public MISTATUS Status { get; internal set; }

      public string get_PhoneNumber(MPHONE_TYPE phoneType) {
         string number;
         return Phones.TryGetValue(phoneType, out number) ? number : "";
      }
   }

   internal class MessengerContacts : List<MessengerContact>, IMSNMessengerContacts {
      internal MessengerContacts(IEnumerable<MessengerContact> contacts) : base(contacts) {
      }
   }

   /// <summary>A conversation window; its sign-in names are recorded in the program's Conversations.</summary>
   internal class ConversationWnd : IMSNMessengerConversationWnd {
      private readonly MessengerProgram _program;
      private readonly List<string> _members;

      internal ConversationWnd(MessengerProgram program, List<string> members) {
         _program = program;
         _members = members;
      }

      public void AddContact(object pContact) {
         _program.CheckSignedIn();
         // Only the sign-in name is recorded here, whereas the real window brings the contact into
         // its conversation; a pContact that is not an IMSNMessengerContact throws
         // InvalidCastException from the cast.
         _members.Add(((IMSNMessengerContact)pContact).SigninName);
      }
   }
}
