// Stand-in for the Skype desktop client, a host program the Skype part attaches to. It holds
// only what the Skype part's own classes use: whether the
// client runs and is signed in, the contact list with presence, placing a call to a contact or a
// phone number, opening a chat, setting the user's own status, and events on change.
// The client's state lives in a data file whose path the setting SKYPE_CLIENT_DATA (an environment
// variable) names; no setting or no file means the client is not running. Lines of the file:
//   user <signin> <status> [display name]        the signed-in user (no user line: signed out)
//   contact <signin> <status> [display name]     one line per contact
// Status words are the ClientStatus names. The file is re-read every second, and on Reload().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SkypeClient
{
    public enum ClientStatus { Unknown, Offline, Online, Away, NotAvailable, DoNotDisturb, Invisible, Busy }

    public class ClientContact
    {
        public string SigninName { get; internal set; }
        public string DisplayName { get; internal set; }
        public ClientStatus Status { get; internal set; }
    }

    /// <summary>A call placed by the client: to a contact's sign-in name, or out to a phone number.</summary>
    public class ClientCall
    {
        public int Id { get; internal set; }
        public string Target { get; internal set; }
        public bool ToPhoneNumber { get; internal set; }
    }

    public class ClientChat
    {
        public int Id { get; internal set; }
        public IList<string> Members { get; internal set; }
    }

    public class ClientContactEventArgs : EventArgs
    {
        public ClientContact Contact { get; private set; }
        public ClientContactEventArgs(ClientContact contact) { Contact = contact; }
    }

    public class Client
    {
        public const string DataFileSetting = "SKYPE_CLIENT_DATA";

        private static readonly Dictionary<string, Client> _running = new Dictionary<string, Client>();

        private readonly object _lock = new object();
        private readonly string _path;
        private readonly Timer _poll;
        private string _lastText;
        private Dictionary<string, ClientContact> _contacts = new Dictionary<string, ClientContact>();
        private readonly List<ClientCall> _calls = new List<ClientCall>();
        private readonly List<ClientChat> _chats = new List<ClientChat>();

        public string CurrentUser { get; private set; }
        public string CurrentUserDisplayName { get; private set; }
        public ClientStatus MyStatus { get; private set; }
        public bool IsRunning { get; private set; }
        public bool SignedIn { get { return IsRunning && CurrentUser != null; } }

        public event EventHandler<ClientContactEventArgs> ContactAdded;
        public event EventHandler<ClientContactEventArgs> ContactRemoved;
        public event EventHandler<ClientContactEventArgs> ContactChanged;
        public event EventHandler MyStatusChanged;
        /// <summary>Raised on sign-in, sign-out and when the client stops running.</summary>
        public event EventHandler SignedInChanged;

        /// <summary>
        /// The running client named by the setting, or null when it is not running. Every caller
        /// gets the same instance while its data file exists.
        /// </summary>
        public static Client Attach()
        {
            string path = Environment.GetEnvironmentVariable(DataFileSetting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            path = Path.GetFullPath(path);
            lock (_running)
            {
                Client client;
                if (!_running.TryGetValue(path, out client))
                {
                    client = new Client(path);
                    _running.Add(path, client);
                }
                return client;
            }
        }

        private Client(string path)
        {
            _path = path;
            IsRunning = true;
            Reload();
            _poll = new Timer(delegate { Reload(); }, null, 1000, 1000);
        }

        public IList<ClientContact> Contacts
        {
            get { lock (_lock) return _contacts.Values.ToList(); }
        }

        public IList<ClientCall> Calls
        {
            get { lock (_lock) return _calls.ToList(); }
        }

        public IList<ClientChat> Chats
        {
            get { lock (_lock) return _chats.ToList(); }
        }

        /// <summary>
        /// Re-reads the data file and raises an event for each difference from what was read last.
        /// A missing file means the client has quit.
        /// </summary>
        public void Reload()
        {
            List<KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact>> contactEvents =
                new List<KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact>>();
            bool signedInChanged = false, myStatusChanged = false;
            lock (_lock)
            {
                if (!IsRunning)
                    return;
                string text = File.Exists(_path) ? ReadAll() : null;
                if (text != null && text == _lastText)
                    return;
                _lastText = text;
                bool wasSignedIn = SignedIn;
                ClientStatus oldStatus = MyStatus;
                string user = null, userName = null;
                ClientStatus userStatus = ClientStatus.Offline;
                Dictionary<string, ClientContact> contacts = new Dictionary<string, ClientContact>();
                if (text == null)
                {
                    IsRunning = false;
                    _poll?.Dispose();
                    lock (_running) _running.Remove(_path);
                }
                else
                {
                    foreach (string raw in text.Split('\n'))
                    {
                        string[] f = raw.Trim().Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                        if (f.Length < 3 || f[0].StartsWith("#"))
                            continue;
                        ClientStatus status;
                        if (!Enum.TryParse(f[2], true, out status))
                            status = ClientStatus.Unknown;
                        string name = f.Length > 3 ? f[3] : f[1];
                        if (f[0] == "user")
                        {
                            user = f[1]; userName = name; userStatus = status;
                        }
                        else if (f[0] == "contact")
                        {
                            contacts[f[1]] = new ClientContact { SigninName = f[1], DisplayName = name, Status = status };
                        }
                    }
                }
                // Signing out or quitting empties the list without reporting each contact as removed.
                if (user == null)
                    contacts.Clear();
                else foreach (ClientContact c in contacts.Values)
                {
                    ClientContact old;
                    if (!_contacts.TryGetValue(c.SigninName, out old))
                        contactEvents.Add(new KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact>(ContactAdded, c));
                    else if (old.Status != c.Status || old.DisplayName != c.DisplayName)
                        contactEvents.Add(new KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact>(ContactChanged, c));
                }
                foreach (ClientContact old in _contacts.Values)
                    if (user != null && !contacts.ContainsKey(old.SigninName))
                        contactEvents.Add(new KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact>(ContactRemoved, old));
                _contacts = contacts;
                CurrentUser = user;
                CurrentUserDisplayName = userName;
                MyStatus = user == null ? ClientStatus.Offline : userStatus;
                signedInChanged = wasSignedIn != SignedIn;
                myStatusChanged = oldStatus != MyStatus;
            }
            foreach (KeyValuePair<EventHandler<ClientContactEventArgs>, ClientContact> e in contactEvents)
                e.Key?.Invoke(this, new ClientContactEventArgs(e.Value));
            if (myStatusChanged)
                MyStatusChanged?.Invoke(this, EventArgs.Empty);
            if (signedInChanged)
                SignedInChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Sets the signed-in user's status and writes it to the data file.</summary>
        public void SetMyStatus(ClientStatus status)
        {
            lock (_lock)
            {
                RequireSignedIn();
                if (status == MyStatus)
                    return;
                StringBuilder text = new StringBuilder();
                foreach (string raw in ReadAll().Split('\n'))
                {
                    string line = raw.TrimEnd('\r');
                    string[] f = line.Trim().Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length >= 3 && f[0] == "user")
                        line = "user " + f[1] + " " + status + (f.Length > 3 ? " " + f[3] : "");
                    text.Append(line).Append('\n');
                }
                File.WriteAllText(_path, text.ToString());
                _lastText = ReadAll();
                MyStatus = status;
            }
            MyStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Calls a Skype user by sign-in name, or, when toPhoneNumber is set, an ordinary phone
        /// number (kept as '+' and digits only).
        /// </summary>
        public ClientCall PlaceCall(string target, bool toPhoneNumber)
        {
            lock (_lock)
            {
                RequireSignedIn();
                string t = (target ?? "").Trim();
                if (toPhoneNumber)
                    t = new string(t.Where((ch, i) => char.IsDigit(ch) || (ch == '+' && i == 0)).ToArray());
                if (t.Length == 0 || t == "+")
                    throw new ArgumentException("Nothing to call: '" + target + "'");
                ClientCall call = new ClientCall { Id = _calls.Count + 1, Target = t, ToPhoneNumber = toPhoneNumber };
                _calls.Add(call);
                return call;
            }
        }

        /// <summary>Opens one chat window holding every named member.</summary>
        public ClientChat OpenChat(IEnumerable<string> signinNames)
        {
            lock (_lock)
            {
                RequireSignedIn();
                List<string> members = signinNames.Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().ToList();
                if (members.Count == 0)
                    throw new ArgumentException("A chat needs at least one member");
                ClientChat chat = new ClientChat { Id = _chats.Count + 1, Members = members };
                _chats.Add(chat);
                return chat;
            }
        }

        private void RequireSignedIn()
        {
            if (!SignedIn)
                throw new InvalidOperationException("The Skype client is not signed in");
        }

        private string ReadAll()
        {
            return File.ReadAllText(_path).Replace("\r", "").TrimEnd('\n');
        }
    }
}
