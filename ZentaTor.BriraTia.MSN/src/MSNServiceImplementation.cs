/*
 * Wraps the Messenger COM object as a third-party service. Initialize creates a Messenger instance
 * and hooks its events, and UnInitialize unhooks them and releases the instance. The public
 * methods call the live Messenger for own status, contact lookups and conversations, convert each
 * COM contact into an MSNIntermediateContact and release the COM reference. The contact and
 * own-status handlers copy the callback data at once and re-raise it through the service's events
 * via BeginInvoke on MainThreadDispatcher. Sign-in and sign-out set Status, and an application
 * shutdown starts a background re-initialisation while _initialised is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.MSN.Contacts.Events;
using ZentaTor.BriraTia.MSN.Types;
using MSNMessengerAPI;

namespace ZentaTor.BriraTia.MSN {
   public class MSNServiceImplementation : ThirdPartyServiceBase, IMSNService {
      #region - Constants -
      /// <summary>
      /// A COMException ErrorCode is a signed int, so Initialize casts it to uint before matching
      /// it against these constants.
      /// </summary>
      private const uint MSGR_E_NOT_LOGGED_ON = 0x8100011E;

      private const uint E_CLS_NOT_REGISTERED = 0x80040154;

      /// <summary>
      /// The handlers treat any hr other than 0 as failure.
      /// </summary>
      private const uint S_OK = 0x0;
      #endregion - Constants -

      #region - Member Variables -
      /// <summary>
      /// Null before Initialize, after a failed creation and after UnInitialize. GetMyStatus checks
      /// for null; the other methods rely on Initialize having succeeded.
      /// </summary>
      private Messenger _messenger;
      /// <summary>
      /// Set only after every handler is hooked and cleared first in UnInitialize, so
      /// _OnAppShutdownHandler restarts only a service that is set up.
      /// </summary>
      private bool _initialised;
      /// <summary>
      /// Cached product version of the messenger process. It stays empty until _getAppVersion finds
      /// one, and ApplicationVersion returns the base value while it is empty.
      /// </summary>
      private string _appVersion = "";
      #endregion - Member Variables -

      public override string FriendlyNameID {
         get {
            return "MSN_MSNService_FriendlyName";
         }
      }

      public override string InternalServiceName {
         get {
            return "Windows Live Messenger";
         }
      }

      public override string ApplicationVersion {
         get {
            if (string.IsNullOrEmpty(_appVersion)) {
               return base.ApplicationVersion;
            } else {
               return _appVersion;
            }
         }
      }

      /// <summary>
      /// Starts Unavailable with an unknown API state; nothing talks to Messenger until Initialize
      /// runs.
      /// </summary>
      public MSNServiceImplementation(Dispatcher AMainThreadDispatcher)
         : base(AMainThreadDispatcher) {
         APIState = ServiceAPIState.ApiUnknownState;
         Status = ServiceAvailabilityStatus.Unavailable;
      }

      #region - IThirdPartyService Members -
      /// <summary>
      /// Connects to the messenger and hooks its events. A messenger that is not installed
      /// (E_CLS_NOT_REGISTERED) leaves the API Faulted, one that cannot be reached leaves it
      /// Faulting, and the service stays Unavailable. Once connected, the service is Available
      /// while the user is signed in and follows the sign-in and sign-out events.
      /// </summary>
      public override void Initialize() {
         // A repeated Initialize first tears down the old instance, so its handlers do not stay
         // hooked.
         if (_messenger != null) {
            UnInitialize();
         }

         try {
            _messenger = new Messenger();
         } catch (COMException exc) {
            // Example: an ErrorCode equal to E_CLS_NOT_REGISTERED counts as not installed and
            // gives Faulted; any other COM error gives Faulting.
            bool notInstalled = (uint)exc.ErrorCode == E_CLS_NOT_REGISTERED;
            InTouchApplicationLog.WriteEntry((notInstalled ? "Messenger is not installed: " : "Cannot connect to Messenger: ") + exc.Message,
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Startups_and_teardowns,
                                             0,
                                             EventLogEntryType.Warning);
            APIState = notInstalled ? ServiceAPIState.Faulted : ServiceAPIState.Faulting;
            Status = ServiceAvailabilityStatus.Unavailable;
            // Leaves _messenger null and _initialised false, so no handlers are hooked.
            return;
         }

         _messenger.OnSignin += _OnSigninHandler;
         _messenger.OnSignout += _OnSignoutHandler;
         _messenger.OnContactListAdd += _OnContactListAddHandler;
         _messenger.OnContactListRemove += _OnContactListRemoveHandler;
         _messenger.OnContactStatusChange += _OnContactStatusChangeHandler;
         _messenger.OnContactPhoneChange += _OnContactPhoneChangeHandler;
         _messenger.OnMyStatusChange += _OnMyStatusChangeHandler;
         _messenger.OnAppShutdown += _OnAppShutdownHandler;
         _initialised = true;
         APIState = ServiceAPIState.Operating;

         // Messenger may already be signed in, so a successful sign-in is simulated to set Status
         // to Available without waiting for OnSignin. Offline and Unknown leave Status
         // Unavailable; GetMyStatus also returns Unknown when reading fails.
         MSNPresence myStatus = GetMyStatus();
         if (myStatus != MSNPresence.msnpOffline && myStatus != MSNPresence.msnpUnknown) {
            _OnSigninHandler((int)S_OK);
         }
      }

      /// <summary>
      /// Unhooks and releases the messenger; the service is Unavailable until the next Initialize.
      /// </summary>
      public override void UnInitialize() {
         // Cleared before the handlers are unhooked, so _OnAppShutdownHandler ignores shutdowns
         // from here on.
         _initialised = false;
         if (_messenger != null) {
            _messenger.OnSignin -= _OnSigninHandler;
            _messenger.OnSignout -= _OnSignoutHandler;
            _messenger.OnContactListAdd -= _OnContactListAddHandler;
            _messenger.OnContactListRemove -= _OnContactListRemoveHandler;
            _messenger.OnContactStatusChange -= _OnContactStatusChangeHandler;
            _messenger.OnContactPhoneChange -= _OnContactPhoneChangeHandler;
            _messenger.OnMyStatusChange -= _OnMyStatusChangeHandler;
            _messenger.OnAppShutdown -= _OnAppShutdownHandler;
            // Decrements the COM wrapper's reference count now rather than at garbage collection;
            // nulling the field afterwards makes GetMyStatus return Unknown.
            if (Marshal.IsComObject(_messenger)) {
               Marshal.ReleaseComObject(_messenger);
            }
            _messenger = null;
         }
         Status = ServiceAvailabilityStatus.Unavailable;
         APIState = ServiceAPIState.ApiUnknownState;
      }
      #endregion - IThirdPartyService Members -

      #region - Public methods -
      /// <summary>
      /// Runs on its own thread, started by _OnAppShutdownHandler. It waits one second, then tears
      /// down and rebuilds the connection inside a lock on the current messenger instance.
      /// </summary>
      private void _execReInitialise() {
         Thread.Sleep(TimeSpan.FromSeconds(1));

         lock (_messenger) {
            UnInitialize();
            Initialize();
         }
      }

      /// <summary>
      /// Copies the contact's flags, names, ids, status and phone numbers into a plain object that
      /// stays readable after the caller releases the COM contact. Status is cast straight from
      /// MISTATUS. Only non-empty home, work and mobile numbers are kept. Example: a contact with
      /// only a mobile number yields a one-entry dictionary keyed msnphMobile, and one with none
      /// yields an empty dictionary rather than null. The argument is not released here; callers do
      /// that.
      /// </summary>
      private MSNIntermediateContact MSNContactToMSNIntermediateContact(object pIMContact) {
         MSNIntermediateContact retVal = new MSNIntermediateContact();
         IMSNMessengerContact msnContact = pIMContact as IMSNMessengerContact;
         IDictionary<MSNPhoneType, string> phoneNumbers = new Dictionary<MSNPhoneType, string>();

         retVal.Blocked = msnContact.Blocked;
         retVal.FriendlyName = msnContact.FriendlyName;
         retVal.IsSelf = msnContact.IsSelf;
         retVal.ServiceId = msnContact.ServiceId;
         retVal.ServiceName = msnContact.ServiceName;
         retVal.SigninName = msnContact.SigninName;
         retVal.Status = (MSNPresence)msnContact.Status;

         if (!string.IsNullOrEmpty(msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_HOME))) {
            phoneNumbers.Add(MSNPhoneType.msnphHome, msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_HOME));
         }
         if (!string.IsNullOrEmpty(msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_WORK))) {
            phoneNumbers.Add(MSNPhoneType.msnphWork, msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_WORK));
         }
         if (!string.IsNullOrEmpty(msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_MOBILE))) {
            phoneNumbers.Add(MSNPhoneType.msnphMobile, msnContact.get_PhoneNumber(MPHONE_TYPE.MPHONE_TYPE_MOBILE));
         }
         retVal.PhoneNumbers = phoneNumbers;
         return retVal;
      }

      /// <summary>
      /// Does nothing once a version is cached. Any failure, such as no access to the process's
      /// main module, is swallowed so sign-in handling goes on with the base version.
      /// </summary>
      private void _getAppVersion() {
         if (string.IsNullOrEmpty(_appVersion)) {
            try {
               Process[] p = Process.GetProcessesByName("msnmsgr");
               if (p.Length > 0) {
                  _appVersion = p[0].MainModule.FileVersionInfo.ProductVersion;
               }
            } catch {
            }
         }
      }

      /// <summary>
      /// Opens one conversation window with the first trimmed name and adds each remaining name to
      /// it, so three names give one window with three contacts. A failure adding one extra contact
      /// is logged and the loop moves on. Any other failure, including an empty list where First
      /// throws, is logged and not thrown.
      /// </summary>
      public void StartIMSession(IEnumerable<string> signinNames) {
         try {
            string signinName = signinNames.First();

            IMSNMessengerContact pContact = _messenger.GetContact(signinName.Trim(), _messenger.MyServiceId) as IMSNMessengerContact;
            IMSNMessengerConversationWnd conversation = (IMSNMessengerConversationWnd)_messenger.InstantMessage(pContact);

            // Released once InstantMessage has used it; the window itself is kept until all the
            // extra contacts are added.
            if (pContact != null && Marshal.IsComObject(pContact)) {
               Marshal.ReleaseComObject(pContact);
            }

            if (signinNames.Count() > 1) {
               IMSNMessengerContact pAdditionalContact;
               foreach (string contactID in signinNames.Skip(1)) {
                  try {
                     pAdditionalContact = _messenger.GetContact(contactID.Trim(), _messenger.MyServiceId) as IMSNMessengerContact;
                     conversation.AddContact(pAdditionalContact);

                     if (pAdditionalContact != null && Marshal.IsComObject(pAdditionalContact)) {
                        Marshal.ReleaseComObject(pAdditionalContact);
                     }
                  } catch (Exception exc) {
                     InTouchApplicationLog.WriteEntry("StartIMSession contact addition failed: " + exc.ToString(),
                                                      LogDetailLevel.Normal,
                                                      InTouchLogCategory.MSN_Noncritical_error,
                                                      0,
                                                      EventLogEntryType.Error);
                  }
               }
            }

            if (conversation != null && Marshal.IsComObject(conversation)) {
               Marshal.ReleaseComObject(conversation);
            }
         } catch (Exception exc) {
            InTouchApplicationLog.WriteEntry("StartIMSession call failed: " + exc.ToString(),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Error);
         }
      }

      /// <summary>
      /// Logs the old and new presence, then assigns the new one cast to MISTATUS. A failure,
      /// including a null messenger, is logged as a warning. StatusChanged is raised only by
      /// _OnMyStatusChangeHandler, not here.
      /// </summary>
      public void SetMyStatus(MSNPresence status) {
         try {
            InTouchApplicationLog.WriteEntry(string.Format("Setting MSN presence; OLD: {0} NEW: {1}", ((MSNPresence)_messenger.MyStatus).ToString(), status.ToString()),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Information);
            _messenger.MyStatus = (MISTATUS)status;
         } catch (Exception exc) {
            InTouchApplicationLog.WriteEntry("Failed to set user's MSN presence: " + exc.ToString(),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Warning);

         }
      }

      /// <summary>
      /// With no messenger instance the result is msnpUnknown, which Initialize treats like
      /// msnpOffline.
      /// </summary>
      public MSNPresence GetMyStatus() {
         MSNPresence retVal = MSNPresence.msnpUnknown;

         if (_messenger != null) {
            try {
               retVal = (MSNPresence)_messenger.MyStatus;

            } catch (Exception exc) {
               InTouchApplicationLog.WriteEntry("Failed to get user's MSN presence: " + exc.ToString(),
                                                LogDetailLevel.Normal,
                                                InTouchLogCategory.MSN_Noncritical_error,
                                                0,
                                                EventLogEntryType.Warning);
               // failure means that our status is unknown, but we don't rethrow the exception
            }
         }

         return retVal;
      }

      public void SetStatusText(string text) {
         // not-implemented
      }

      /// <summary>
      /// Looks up the trimmed name on the user's own service and starts a voice call; any failure
      /// is logged as an error and not thrown.
      /// </summary>
      public void StartVoiceSession(string signinName) {
         try {
            IMSNMessengerContact pContact = _messenger.GetContact(signinName.Trim(), _messenger.MyServiceId) as IMSNMessengerContact;
            _messenger.StartVoice(pContact);
         } catch (Exception exc) {
            InTouchApplicationLog.WriteEntry("StartVoiceSession call failed: " + exc.ToString(),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Error);
         }
      }

      /// <summary>
      /// An ArgumentException is logged as an invalid sign-in name and gives msnpUnknown; other
      /// exceptions reach the caller. Unlike StartIMSession, the name is not trimmed.
      /// </summary>
      public MSNPresence GetContactStatusBySigninName(string signinName) {
         try {
            IMSNMessengerContact pContact = _messenger.GetContact(signinName, _messenger.MyServiceId) as IMSNMessengerContact;
            // Read before the reference is released below.
            MISTATUS retVal = pContact.Status;

            if (pContact != null && Marshal.IsComObject(pContact)) {
               Marshal.ReleaseComObject(pContact);
            }

            return (MSNPresence)retVal;
         } catch (ArgumentException exc) {
            InTouchApplicationLog.WriteEntry("GetContactStatusBySigninName call failed (invalid signin name):\n " + exc.ToString(),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Error);

            return MSNPresence.msnpUnknown;
         }
      }

      /// <summary>
      /// Same lookup as GetContactStatusBySigninName, but it copies the whole contact before
      /// releasing it and returns null on ArgumentException.
      /// </summary>
      public MSNIntermediateContact GetContactBySigninName(string signinName) {
         try {
            IMSNMessengerContact pContact = _messenger.GetContact(signinName, _messenger.MyServiceId) as IMSNMessengerContact;
            MSNIntermediateContact retVal = MSNContactToMSNIntermediateContact(pContact);

            if (pContact != null && Marshal.IsComObject(pContact)) {
               Marshal.ReleaseComObject(pContact);
            }

            return retVal;
         } catch (ArgumentException exc) {
            InTouchApplicationLog.WriteEntry("GetContactBySigninName call failed (invalid signin name):\n " + exc.ToString(),
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.MSN_Noncritical_error,
                                             0,
                                             EventLogEntryType.Error);

            return null;
         }
      }

      /// <summary>
      /// Returns a detached list, so later Messenger changes do not alter it; those changes arrive
      /// through the events instead.
      /// </summary>
      public IEnumerable<MSNIntermediateContact> GetAllServiceContacts() {
         List<MSNIntermediateContact> retVal = new List<MSNIntermediateContact>();
         IMSNMessengerContacts pContacts = _messenger.MyContacts as IMSNMessengerContacts;

         foreach (IMSNMessengerContact c in pContacts) {
            retVal.Add(MSNContactToMSNIntermediateContact(c));
         }

         if (pContacts != null && Marshal.IsComObject(pContacts)) {
            Marshal.ReleaseComObject(pContacts);
         }

         return retVal;
      }
      #endregion - Public methods -

      #region - Event handlers -
      /// <summary>
      /// Called by Messenger and by Initialize with S_OK. Success makes the service Available and
      /// caches the app version; any other hr leaves it Unavailable.
      /// </summary>
      private void _OnSigninHandler(int hr) {
         if (hr == S_OK) {
            Status = ServiceAvailabilityStatus.Available;
            _getAppVersion();
         } else {
            Status = ServiceAvailabilityStatus.Unavailable;
         }
      }

      private void _OnSignoutHandler() {
         Status = ServiceAvailabilityStatus.Unavailable;
      }

      /// <summary>
      /// Copies the contact on the callback thread and hands only the copy to the lambda. The event
      /// is raised later on the dispatcher's thread, and only if it has subscribers at that moment.
      /// </summary>
      private void _OnContactListAddHandler(int hr, object pContact) {
         if (hr == S_OK) {
            MSNIntermediateContact msnContact = MSNContactToMSNIntermediateContact((IMSNMessengerContact)pContact);

            if (MainThreadDispatcher != null) {
               MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                           if (ContactAdded != null) {
                              ContactAdded(this, msnContact);
                           }
                        }
                        ));

            } else {
               throw new PhoneStarModelException("MSNService: MainThreadDispatcher is NULL");
            }
         }

         // Released whether or not hr reported success.
         if (pContact != null && Marshal.IsComObject(pContact)) {
            Marshal.ReleaseComObject(pContact);
         }
      }

      private void _OnContactListRemoveHandler(int hr, object pContact) {
         if (hr == S_OK) {
            // only raise event if we are not disconnected, 
            // to surpress events after signout
            if (GetMyStatus() != MSNPresence.msnpOffline) {
               MSNIntermediateContact msnContact = MSNContactToMSNIntermediateContact((IMSNMessengerContact)pContact);

               if (MainThreadDispatcher != null) {
                  MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                              if (ContactRemoved != null) {
                                 ContactRemoved(this, msnContact);
                              }
                           }
                           ));

               } else {
                  throw new PhoneStarModelException("MSNService: MainThreadDispatcher is NULL");
               }
            }
         }

         if (pContact != null && Marshal.IsComObject(pContact)) {
            Marshal.ReleaseComObject(pContact);
         }
      }

      /// <summary>
      /// This handler has no hr check. The status passed on is the one copied from the contact; the
      /// mStatus parameter is not used.
      /// </summary>
      private void _OnContactStatusChangeHandler(object pContact, MISTATUS mStatus) {
         MSNIntermediateContact msnContact = MSNContactToMSNIntermediateContact((IMSNMessengerContact)pContact);

         if (MainThreadDispatcher != null) {
            MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                        if (ContactStatusChanged != null) {
                           ContactStatusChanged(this, msnContact, msnContact.Status);
                        }
                     }
                     ));

         } else {
            throw new PhoneStarModelException("MSNService: MainThreadDispatcher is NULL");
         }

         if (pContact != null && Marshal.IsComObject(pContact)) {
            Marshal.ReleaseComObject(pContact);
         }
      }

      /// <summary>
      /// Any phone change raises ContactDetailsChanged with a fresh copy of all the contact's
      /// numbers; phoneType and bstrNumber are not passed on.
      /// </summary>
      private void _OnContactPhoneChangeHandler(int hr, object pContact,
                                                MPHONE_TYPE phoneType, string bstrNumber) {
         if (hr == S_OK) {
            MSNIntermediateContact msnContact = MSNContactToMSNIntermediateContact(pContact);

            if (MainThreadDispatcher != null) {
               MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                           if (ContactDetailsChanged != null) {
                              ContactDetailsChanged(this, msnContact);
                           }
                        }
                        ));
            } else {
               throw new PhoneStarModelException("MSNService: MainThreadDispatcher is NULL");
            }
         }

         if (pContact != null && Marshal.IsComObject(pContact)) {
            Marshal.ReleaseComObject(pContact);
         }
      }

      /// <summary>
      /// Unlike the contact handlers, a failed hr or a missing dispatcher drops the event instead
      /// of throwing.
      /// </summary>
      private void _OnMyStatusChangeHandler(int hr, MISTATUS mMyStatus) {
         if (hr == S_OK && MainThreadDispatcher != null) {
            //Due to some quirk, it is possible that the order of message delivery is wrong,
            //and that presence messages are sent out in the wrong order. To factor this out,
            //dispatch the event one thread-level lower than is necesary.
            MainThreadDispatcher.BeginInvoke(new ThreadStart(() => {
                  if (StatusChanged != null) {
                     StatusChanged(this,
                                   (MSNPresence)mMyStatus);
                  }
               }
               ));
         }
      }

      /// <summary>
      /// If the service is set up, it becomes Unavailable at once and _execReInitialise runs on a
      /// new thread, so this callback does not wait for the delay or the reconnect.
      /// </summary>
      private void _OnAppShutdownHandler() {
         if (_initialised) {
            Status = ServiceAvailabilityStatus.Unavailable;
            new Thread(_execReInitialise).Start();
         }
      }
      #endregion - Event handlers -


      #region - IMSNService Members -

      /// <summary>
      /// These events are raised on the dispatcher's thread by the handlers above, each carrying a
      /// detached contact copy.
      /// </summary>
      public event MSNContactAdded ContactAdded;

      public event MSNContactChanged ContactDetailsChanged;

      public event MSNContactRemoved ContactRemoved;

      public event MSNContactStatusChanged ContactStatusChanged;

      public event MSNMyStatusChanged StatusChanged;

      #endregion
   }
}
