using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using SkypeClient;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype.Contacts.Events;
using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype {
   /// <summary>
   /// Talks to the running Skype client as an ISkypeService. Client callbacks are turned into
   /// events raised on the main thread dispatcher, carrying plain copies of the client's data.
   /// </summary>
   public class SkypeServiceImplementation : ThirdPartyServiceBase, ISkypeService {
      private Client _client;

      public override string FriendlyNameID {
         get {
            return "Skype_SkypeService_FriendlyName";
         }
      }

      /// <summary>
      /// Also the key of the service images in InTouchImageMaps.
      /// </summary>
      public override string InternalServiceName {
         get {
            return "Skype";
         }
      }

      public SkypeServiceImplementation(Dispatcher AMainThreadDispatcher)
         : base(AMainThreadDispatcher) {
      }

      /// <summary>
      /// Attaches to the running client. Available only while it is signed in. No running client
      /// faults the API state, which sends the host's node offline to call this again every retry
      /// interval.
      /// </summary>
      public override void Initialize() {
         if (_client == null) {
            _client = Client.Attach();
            if (_client != null) {
               _client.SignedInChanged += _OnSignedInChangedHandler;
               _client.ContactAdded += _OnContactAddedHandler;
               _client.ContactRemoved += _OnContactRemovedHandler;
               _client.ContactChanged += _OnContactChangedHandler;
               _client.MyStatusChanged += _OnMyStatusChangedHandler;
            }
         }
         APIState = _client != null ? ServiceAPIState.Operating : ServiceAPIState.Faulted;
         Status = _client != null && _client.SignedIn ? ServiceAvailabilityStatus.Available : ServiceAvailabilityStatus.Unavailable;
      }

      public override void UnInitialize() {
         _detach();
         Status = ServiceAvailabilityStatus.Unavailable;
      }

      private void _detach() {
         if (_client != null) {
            _client.SignedInChanged -= _OnSignedInChangedHandler;
            _client.ContactAdded -= _OnContactAddedHandler;
            _client.ContactRemoved -= _OnContactRemovedHandler;
            _client.ContactChanged -= _OnContactChangedHandler;
            _client.MyStatusChanged -= _OnMyStatusChangedHandler;
            _client = null;
         }
      }

      #region - Public methods -
      private static SkypeIntermediateContact _copy(ClientContact c) {
         return new SkypeIntermediateContact { SigninName = c.SigninName, FriendlyName = c.DisplayName, Status = (SkypePresence)c.Status };
      }

      private static SkypeUserPresence _toUserPresence(ClientStatus status) {
         switch (status) {
            case ClientStatus.Offline: return SkypeUserPresence.Offline;
            case ClientStatus.Online: return SkypeUserPresence.Online;
            case ClientStatus.Away: return SkypeUserPresence.Away;
            case ClientStatus.NotAvailable: return SkypeUserPresence.NotAvailable;
            case ClientStatus.Busy:
            case ClientStatus.DoNotDisturb: return SkypeUserPresence.DoNotDisturb;
            case ClientStatus.Invisible: return SkypeUserPresence.Hidden;
            default: return SkypeUserPresence.Unknown;
         }
      }

      /// <summary>
      /// Unknown and the display-only values have no client status, so setting them is logged and
      /// dropped.
      /// </summary>
      public void SetMyStatus(SkypeUserPresence status) {
         try {
            ClientStatus clientStatus;
            switch (status) {
               case SkypeUserPresence.Offline: clientStatus = ClientStatus.Offline; break;
               case SkypeUserPresence.Online: clientStatus = ClientStatus.Online; break;
               case SkypeUserPresence.Away: clientStatus = ClientStatus.Away; break;
               case SkypeUserPresence.NotAvailable: clientStatus = ClientStatus.NotAvailable; break;
               case SkypeUserPresence.DoNotDisturb: clientStatus = ClientStatus.DoNotDisturb; break;
               case SkypeUserPresence.Hidden: clientStatus = ClientStatus.Invisible; break;
               default: throw new ArgumentException("No client status for " + status);
            }
            _client.SetMyStatus(clientStatus);
         } catch (Exception exc) {
            _logFailure("Failed to set user's Skype presence: ", exc);
         }
      }

      /// <summary>
      /// Returns Unknown when no client is attached.
      /// </summary>
      public SkypeUserPresence GetMyStatus() {
         Client client = _client;
         return client != null && client.SignedIn ? _toUserPresence(client.MyStatus) : SkypeUserPresence.Unknown;
      }

      public void StartIMSession(IEnumerable<string> signinNames) {
         try {
            _client.OpenChat(signinNames);
         } catch (Exception exc) {
            _logFailure("StartIMSession call failed: ", exc);
         }
      }

      public void StartCall(string signinName) {
         try {
            _client.PlaceCall(signinName, false);
         } catch (Exception exc) {
            _logFailure("StartCall call failed: ", exc);
         }
      }

      public void StartSkypeOutCall(string phoneNumber) {
         try {
            _client.PlaceCall(phoneNumber, true);
         } catch (Exception exc) {
            _logFailure("StartSkypeOutCall call failed: ", exc);
         }
      }

      /// <summary>
      /// Gives a snapshot list; empty when no client is attached.
      /// </summary>
      public IEnumerable<SkypeIntermediateContact> GetAllServiceContacts() {
         Client client = _client;
         return client == null ? new List<SkypeIntermediateContact>() : client.Contacts.Select(_copy).ToList();
      }

      private void _logFailure(string what, Exception exc) {
         InTouchApplicationLog.WriteEntry(what + exc.ToString(),
                                          LogDetailLevel.Normal,
                                          InTouchLogCategory.Skype_service,
                                          0,
                                          EventLogEntryType.Error);
      }
      #endregion - Public methods -

      #region - Event handlers -
      /// <summary>
      /// Client callbacks come from its own thread; each is replayed on the main thread.
      /// </summary>
      private void _onMainThread(Client client, Action action) {
         MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                     // Dropped when the client was detached or replaced meanwhile.
                     if (client == _client) {
                        action();
                     }
                  }));
      }

      /// <summary>
      /// Signing out makes the service Unavailable; a client that has quit is also let go, so the
      /// next Initialize attaches to a new one.
      /// </summary>
      private void _OnSignedInChangedHandler(object sender, EventArgs e) {
         Client client = (Client)sender;
         _onMainThread(client, () => {
               if (!client.IsRunning) {
                  _detach();
                  APIState = ServiceAPIState.Faulted;
               }
               Status = client.SignedIn ? ServiceAvailabilityStatus.Available : ServiceAvailabilityStatus.Unavailable;
            });
      }

      private void _OnContactAddedHandler(object sender, ClientContactEventArgs e) {
         SkypeIntermediateContact contact = _copy(e.Contact);
         _onMainThread((Client)sender, () => ContactAdded?.Invoke(this, contact));
      }

      private void _OnContactRemovedHandler(object sender, ClientContactEventArgs e) {
         SkypeIntermediateContact contact = _copy(e.Contact);
         _onMainThread((Client)sender, () => ContactRemoved?.Invoke(this, contact));
      }

      private void _OnContactChangedHandler(object sender, ClientContactEventArgs e) {
         SkypeIntermediateContact contact = _copy(e.Contact);
         _onMainThread((Client)sender, () => ContactStatusChanged?.Invoke(this, contact));
      }

      private void _OnMyStatusChangedHandler(object sender, EventArgs e) {
         Client client = (Client)sender;
         SkypeUserPresence status = _toUserPresence(client.MyStatus);
         _onMainThread(client, () => StatusChanged?.Invoke(this, status));
      }
      #endregion - Event handlers -

      #region - ISkypeService Members -
      public event SkypeContactChanged ContactAdded;

      public event SkypeContactChanged ContactRemoved;

      public event SkypeContactChanged ContactStatusChanged;

      public event SkypeMyStatusChanged StatusChanged;
      #endregion
   }
}
