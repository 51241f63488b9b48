// Stands in for the Messenger object of MSN Messenger's automation library (MSNMessengerAPI): a
// client's connection to the running program (see MessengerProgram), with the user's status, the
// contact list, conversations, voice calls and the program's events.
using System.Collections.Generic;

namespace MSNMessengerAPI {
   public delegate void SigninEventHandler(int hr);
   public delegate void SignoutEventHandler();
   public delegate void ContactListEventHandler(int hr, object pContact);
   public delegate void ContactStatusChangeEventHandler(object pContact, MISTATUS mStatus);
   public delegate void ContactPhoneChangeEventHandler(int hr, object pContact, MPHONE_TYPE phoneType, string bstrNumber);
   public delegate void MyStatusChangeEventHandler(int hr, MISTATUS mMyStatus);
   public delegate void AppShutdownEventHandler();

   public class Messenger {
      private readonly MessengerProgram _program;

      /// <summary>Connects to the program, starting it if needed; throws COMException when it is
      /// not installed or cannot start.</summary>
      public Messenger() {
         _program = MessengerProgram.Connect(this);
      }

      public MISTATUS MyStatus {
         get { return _program.Self.Status; }
         set {
            _program.CheckSignedIn();
            _program.SetStatus(_program.Self.SigninName, value);
         }
      }

      public string MyServiceId {
         get { return MessengerProgram.ServiceId; }
      }

      public object MyContacts {
         get {
            _program.CheckSignedIn();
            return new MessengerContacts(_program.Contacts);
         }
      }

      /// <summary>
      /// bstrServiceId is ignored in this stub, which finds the contact by sign-in name alone; the
      /// real API also uses the service id to choose the service.
      /// </summary>
      public object GetContact(string bstrSigninName, string bstrServiceId) {
         _program.CheckSignedIn();
         return _program.Find(bstrSigninName);
      }

      /// <summary>Opens a conversation window with the contact.</summary>
      public object InstantMessage(object vContact) {
         _program.CheckSignedIn();
         List<string> members = new List<string> { ((IMSNMessengerContact)vContact).SigninName };
         _program.Conversations.Add(members);
         return new ConversationWnd(_program, members);
      }

      public void StartVoice(object vContact) {
         _program.CheckSignedIn();
         _program.VoiceCalls.Add(((IMSNMessengerContact)vContact).SigninName);
      }

      public event SigninEventHandler OnSignin;
      public event SignoutEventHandler OnSignout;
      public event ContactListEventHandler OnContactListAdd;
      public event ContactListEventHandler OnContactListRemove;
      public event ContactStatusChangeEventHandler OnContactStatusChange;
      /// <summary>
      /// Nothing in this stub raises this event, since the class has no raise method for it; the
      /// real Messenger raises it when a contact's phone number changes.
      /// </summary>
      public event ContactPhoneChangeEventHandler OnContactPhoneChange;
      public event MyStatusChangeEventHandler OnMyStatusChange;
      public event AppShutdownEventHandler OnAppShutdown;

      internal void RaiseSignin() { if (OnSignin != null) OnSignin(0); }
      internal void RaiseSignout() { if (OnSignout != null) OnSignout(); }
      internal void RaiseContactListAdd(object c) { if (OnContactListAdd != null) OnContactListAdd(0, c); }
      internal void RaiseContactListRemove(object c) { if (OnContactListRemove != null) OnContactListRemove(0, c); }
      internal void RaiseContactStatusChange(object c, MISTATUS s) { if (OnContactStatusChange != null) OnContactStatusChange(c, s); }
      internal void RaiseMyStatusChange(MISTATUS s) { if (OnMyStatusChange != null) OnMyStatusChange(0, s); }
      internal void RaiseAppShutdown() { if (OnAppShutdown != null) OnAppShutdown(); }
   }
}
