// Stands in for the running MSN Messenger program that the automation library talks to: the
// signed-in user, the contact list, status changes, and the conversations and voice calls it opens.
// The user and the contact list are read from the data file named by the MSN_MESSENGER_DATA
// environment variable: one person per line, fields separated by '|':
//    sign-in name|friendly name|status|home phone|work phone|mobile phone|blocked
// The first line is the user, the others are contacts; status is a MISTATUS name without its
// prefix (ONLINE, AWAY, ...); a user whose status is OFFLINE is not signed in; the last field is
// "blocked" for a blocked contact. Empty lines and lines starting with '#' are skipped.
// With the variable unset Messenger counts as not installed; with the file missing it can't start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MSNMessengerAPI {
   public class MessengerProgram {
      public const string DataFileSetting = "MSN_MESSENGER_DATA";
      internal const string ServiceId = "{MSN}";
      internal const int E_CLASS_NOT_REGISTERED = unchecked((int)0x80040154);
      internal const int E_SERVER_EXEC_FAILURE = unchecked((int)0x80080005);
      internal const int E_NOT_LOGGED_ON = unchecked((int)0x8100011E);

      private static MessengerProgram _running;
      private readonly List<Messenger> _clients = new List<Messenger>();
      internal readonly MessengerContact Self;
      internal readonly List<MessengerContact> Contacts = new List<MessengerContact>();

      /// <summary>The sign-in names of each conversation window opened, in order.</summary>
      public readonly List<List<string>> Conversations = new List<List<string>>();
      /// <summary>The sign-in name of each voice call started, in order.</summary>
      public readonly List<string> VoiceCalls = new List<string>();

      /// <summary>The program now running, or null.</summary>
      public static MessengerProgram Running {
         get { return _running; }
      }

      /// <summary>Starts the program from its data file when it is not running yet.</summary>
      internal static MessengerProgram Connect(Messenger client) {
         string path = Environment.GetEnvironmentVariable(DataFileSetting);
         if (string.IsNullOrEmpty(path)) {
            throw new COMException("MSN Messenger is not installed", E_CLASS_NOT_REGISTERED);
         }
         if (_running == null) {
            if (!File.Exists(path)) {
               throw new COMException("MSN Messenger cannot start: no data file " + path, E_SERVER_EXEC_FAILURE);
            }
            _running = new MessengerProgram(File.ReadAllLines(path));
         }
         _running._clients.Add(client);
         return _running;
      }

      private MessengerProgram(string[] lines) {
         foreach (string line in lines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))) {
            string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
            MessengerContact person = new MessengerContact(f[0], Field(f, 1), ParseStatus(Field(f, 2)), Self == null);
            for (int i = 0; i < 3; i++) {
               person.Phones[(MPHONE_TYPE)i] = Field(f, 3 + i);
            }
            person.Blocked = Field(f, 6) == "blocked";
            if (Self == null) {
               Self = person;
            } else {
               Contacts.Add(person);
            }
         }
      }

      private static string Field(string[] f, int i) {
         return i < f.Length ? f[i] : "";
      }

      private static MISTATUS ParseStatus(string name) {
         return name.Length == 0 ? MISTATUS.MISTATUS_OFFLINE : (MISTATUS)Enum.Parse(typeof(MISTATUS), "MISTATUS_" + name, true);
      }

      internal bool SignedIn {
         get { return Self.Status != MISTATUS.MISTATUS_OFFLINE; }
      }

      internal void CheckSignedIn() {
         if (!SignedIn) {
            throw new COMException("Not signed in", E_NOT_LOGGED_ON);
         }
      }

      internal MessengerContact Find(string signinName) {
         if (string.Equals(signinName, Self.SigninName, StringComparison.OrdinalIgnoreCase)) {
            return Self;
         }
         MessengerContact c = Contacts.FirstOrDefault(p => string.Equals(p.SigninName, signinName, StringComparison.OrdinalIgnoreCase));
         if (c == null) {
            throw new ArgumentException("Unknown sign-in name: " + signinName);
         }
         return c;
      }

      private void Raise(Action<Messenger> raise) {
         foreach (Messenger client in _clients.ToArray()) {
            raise(client);
         }
      }

      /// <summary>Changes the status of the user or of a contact and tells every client.</summary>
      public void SetStatus(string signinName, MISTATUS status) {
         MessengerContact person = Find(signinName);
         person.Status = status;
         if (person == Self) {
            Raise(m => m.RaiseMyStatusChange(status));
         } else {
            Raise(m => m.RaiseContactStatusChange(person, status));
         }
      }

      public void SignIn() {
         Self.Status = MISTATUS.MISTATUS_ONLINE;
         Raise(m => m.RaiseSignin());
      }

      public void SignOut() {
         Self.Status = MISTATUS.MISTATUS_OFFLINE;
         Raise(m => m.RaiseSignout());
      }

      public void AddContact(string signinName, string friendlyName, MISTATUS status) {
         MessengerContact person = new MessengerContact(signinName, friendlyName, status, false);
         Contacts.Add(person);
         Raise(m => m.RaiseContactListAdd(person));
      }

      public void RemoveContact(string signinName) {
         MessengerContact person = Find(signinName);
         Contacts.Remove(person);
         Raise(m => m.RaiseContactListRemove(person));
      }

      /// <summary>The program closes: every client is told, and the next client starts it again.</summary>
      public void Exit() {
         _running = null;
         Raise(m => m.RaiseAppShutdown());
      }
   }
}
