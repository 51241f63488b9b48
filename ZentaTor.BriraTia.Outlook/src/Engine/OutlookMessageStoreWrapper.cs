/*
 * Wraps one MAPI message store so the engine can watch chosen contact folders in it. Folders are
 * registered by entry ID string in a locked dictionary: each one is opened, its contents table and
 * delete right are read, and the result is wrapped in a MAPIFolderWrapper that gets the add,
 * modify and delete work-request callbacks. The constructor subscribes store-wide to deleted and
 * moved notifications, and OnNotify turns these into RemoveContact calls on the matching
 * registered folder. RetrieveNames must run before GetStoreTags or AddInterestedFolder, because it
 * resolves the store-specific email tags and fills every column category. Dispose unsubscribes,
 * disposes every folder wrapper and logs off the store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MAPI33;
using MapiTypes = MAPI33.MapiTypes;
using MapiNotifications = MAPI33.MapiNotifications;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Outlook.Engine.Events;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    internal class OutlookMessageStoreWrapper : IDisposable, IEnumerable<MAPIFolderWrapper>
    {
        /// <summary>
        /// A MAPI property tag holds the property ID in its high 16 bits and the type in its low 16
        /// bits, so OR-ing the two builds a full tag. For example, 0x80010000 | PT_STRING8 (0x001E)
        /// gives 0x8001001E. Any type bits already set on tag are kept and merged into the result.
        /// </summary>
        public static MAPI33.Tags IDAndTypeToTag(MAPI33.Tags tag, MAPI33.TagTypes tagtype)
        {
            return (MAPI33.Tags)(((int)tag) | (int)tagtype);
        }
        #region Folder Management
        /// <summary>
        /// Maps ENTRYID.ToString() to the wrapper for every registered folder. Every lookup and
        /// change must use that same string form, and the dictionary object itself serves as the
        /// lock.
        /// </summary>
        private Dictionary<string, MAPIFolderWrapper> _InterestedFolderIDs = new Dictionary<string, MAPIFolderWrapper>();

        private bool _IsInterestedFolder(MAPI33.ENTRYID entryid)
        {
            return _IsInterestedFolder(entryid.ToString());
        }
        /// <summary>
        /// Takes the dictionary lock itself, so it can also be called from code that already holds
        /// it, because Monitor locks are reentrant.
        /// </summary>
        private bool _IsInterestedFolder(string entryid)
        {
            bool retval;
            lock (_InterestedFolderIDs)
                retval = _InterestedFolderIDs.ContainsKey(entryid);
            return retval;
        }

        private Dictionary<FilterTagCategory, Tags[]> _filterTags = new Dictionary<FilterTagCategory, Tags[]>();
        /// <summary>
        /// Throws KeyNotFoundException until RetrieveNames has filled _filterTags.
        /// </summary>
        public Tags[] GetStoreTags(FilterTagCategory Category)
        {
            return _filterTags[Category];
        }

        /// <summary>
        /// Returns the Contact category, so it has the same RetrieveNames precondition.
        /// </summary>
        public Tags[] StoreTags
        {
            get
            {
                return GetStoreTags(FilterTagCategory.Contact);
            }
        }

        private string _StoreName;
        public string StoreName { get { return _StoreName; } }


        public MAPI33.IMAPISession Session { get { return _session; } }

        /// <summary>
        /// Returns the existing wrapper if the folder is already registered. Otherwise it opens the
        /// folder, builds and registers a new wrapper, and returns it. On any MAPI error or
        /// COMException it logs and returns null, and nothing is registered. When foldername is
        /// null it is filled from the folder's display name if that can be read.
        /// </summary>
        public MAPIFolderWrapper AddInterestedFolder(MAPI33.ENTRYID entryid, string foldername, System.Windows.Threading.Dispatcher dispatcher)
        {
            IUnknown unk = null;
            MAPI.TYPE ot = new MAPI.TYPE();
            MAPIFolderWrapper retVal = null;
            // The whole check-open-register sequence holds the lock, so two callers can't register
            // the same entry ID twice.
            lock (_InterestedFolderIDs)
            {
                if (_IsInterestedFolder(entryid))
                {
                    retVal = _InterestedFolderIDs[entryid.ToString()];
                }
                else
                {
                    try
                    {
                        IMAPITable contents_table;
                        Error err;
                        // The folder is opened with MODIFY access.
                        err = _messageStore.OpenEntry(entryid, Guid.Empty, MsgStore.FLAGS.MODIFY, out ot, out unk);
                        if (err != Error.OK)
                        {
                            InTouchApplicationLog.WriteEntry(String.Format("Unable to open folder \"{0}\" - {1} entryID {2}", foldername, err, entryid), ZentaTor.BriraTia.LogUtils.LogDetailLevel.BasicInformationMessages, InTouchLogCategory.OutlookMailHandler, InTouchEventIdOperation.UnhandledProgramError, EventLogEntryType.Error);
                        }
                        else
                        {
                            // Both the raw IUnknown and the folder interface are released at the
                            // end of this block. The contents table is handed to the wrapper and
                            // is not released here.
                            using (IUnknown outeriunk = unk)
                            {
                                using (IMAPIFolder folder = IMAPIFolder.FromIUnknown(unk))
                                {
                                    if (folder != null)
                                    {
                                        err = folder.GetContentsTable(0, out contents_table);

                                        bool allowdeletion = false;
                                        Error err2;
                                        MAPI33.Tags[] prop_tags = { WellKnownTags.PR_DISPLAY_NAME, WellKnownTags.PR_ACCESS };
                                        MapiTypes.Value[] propvals;
                                        err2 = folder.GetProps(prop_tags, MAPIProp.FLAGS.NONE, out propvals);

                                        // A WARNING_NO_MORE_DATA_AVAILABLE result still returns
                                        // values, but any property that could not be read comes
                                        // back as a MapiError. Each value is therefore checked
                                        // before it is used.
                                        if (err2 == Error.OK || err2 == Error.WARNING_NO_MORE_DATA_AVAILABLE)
                                        {
                                            if (foldername == null && !(propvals[0] is MapiTypes.MapiError))
                                                foldername = propvals[0].ToString();
                                            // If the access value is missing or has another type,
                                            // it counts as 0, so deletion stays disallowed.
                                            WellKnownValues.PR_ACCESS access = (WellKnownValues.PR_ACCESS)(propvals[1] is MapiTypes.MapiInt32 ? (propvals[1] as MapiTypes.MapiInt32).Value : 0);
                                            allowdeletion = (access & WellKnownValues.PR_ACCESS.DELETE) == WellKnownValues.PR_ACCESS.DELETE;
                                        }
                                        else
                                        {
                                            InTouchApplicationLog.WriteEntry(String.Format("Can't get folder's name. Error code: {0} \n", err2), ZentaTor.BriraTia.LogUtils.LogDetailLevel.BasicInformationMessages, InTouchLogCategory.OutlookEngine, InTouchEventIdOperation.Unclassified, EventLogEntryType.Warning);
                                        }

                                        if (err == Error.OK)
                                        {
                                            // The wrapper is only created when the contents table
                                            // opened. A failure to read the name or access
                                            // properties only logs a warning and leaves
                                            // allowdeletion false.
                                            retVal = new MAPIFolderWrapper(this, contents_table, entryid, foldername, _addContactWorkRequest, _modifyContactWorkRequest, _deleteContactWorkRequest, dispatcher, allowdeletion);
                                            // Initialise needs the Columns tags, so RetrieveNames
                                            // must already have run or this throws.
                                            retVal.Initialise(GetStoreTags(FilterTagCategory.Columns));
                                            _InterestedFolderIDs.Add(entryid.ToString(), retVal);
                                        }
                                        else
                                        {
                                            InTouchApplicationLog.WriteEntry(String.Format("Unable to get contents table for folder \"{0}\" - {1}", foldername, err), ZentaTor.BriraTia.LogUtils.LogDetailLevel.BasicInformationMessages, InTouchLogCategory.OutlookMailHandler, InTouchEventIdOperation.UnhandledProgramError, EventLogEntryType.Error);
                                        }
                                    }
                                    else
                                    {
                                        InTouchApplicationLog.WriteEntry(String.Format("Unable to case IUnknown as folder for \"{0}\"", foldername), ZentaTor.BriraTia.LogUtils.LogDetailLevel.BasicInformationMessages, InTouchLogCategory.OutlookMailHandler, InTouchEventIdOperation.UnhandledProgramError, EventLogEntryType.Error);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        ApplicationLog<OutlookLogCategories>.WriteEntry(String.Format("Error attmeptiong to register for folder notifications on {0}: {1}", foldername, ex.ToString()), LogDetailLevel.ExtendedInformationMessages, OutlookLogCategories.ContactManagement, OutlookEventIdOperation.Unclassified, EventLogEntryType.Warning);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Handles only the two event types the constructor subscribed to. Other types, and
        /// notifications that don't cast to the expected class, are skipped without logging.
        /// </summary>
        private void OnNotify(MapiNotifications.NOTIFICATION[] Notifications)
        {
            foreach (MapiNotifications.NOTIFICATION notification in Notifications)
            {
                switch (notification.EventType)
                {
                    case IMAPIAdviseSink.EventTypes.ObjectDeleted:
                        MapiNotifications.ObjectDeleted objectdeleted = notification as MapiNotifications.ObjectDeleted;
                        if (objectdeleted != null)
                        {
                            InTouchApplicationLog.WriteEntry("Contact Delete Notification: \n" + objectdeleted.EntryID, LogDetailLevel.ExtendedInformationMessages, InTouchLogCategory.OutlookEngine, InTouchEventIdOperation.Unclassified,EventLogEntryType.Information);
                            HandleItemDeleted(objectdeleted);
                        }
                        break;
                    case IMAPIAdviseSink.EventTypes.ObjectMoved:
                        MapiNotifications.ObjectMoved objectmoved = notification as MapiNotifications.ObjectMoved;
                        if (objectmoved != null)
                        {
                            InTouchApplicationLog.WriteEntry("Contact Moved Notification: \n" + objectmoved.EntryID, LogDetailLevel.ExtendedInformationMessages, InTouchLogCategory.OutlookEngine, InTouchEventIdOperation.Unclassified, EventLogEntryType.Information);
                            HandleItemMoved(objectmoved);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the folder the item left by opening OldParentID and reading its PR_ENTRYID. The
        /// string of that value is the key used when the folder was registered. If any step fails
        /// or the folder isn't registered, nothing happens and no error is reported.
        /// </summary>
        private void HandleItemMoved(MapiNotifications.ObjectMoved moved_notification)
        {
            MAPI.TYPE type;
            IUnknown iunk;
            Error moveerr;
            moveerr = _messageStore.OpenEntry(moved_notification.OldParentID, Guid.Empty, OpenEntryFlags.NONE, out type, out iunk);
            if (moveerr == Error.OK)
            {
                using(IUnknown tmpiunk = iunk)
                using(IMAPIFolder folder = IMAPIFolder.FromIUnknown(iunk))
                {
                    MapiTypes.Value[] values;
                    moveerr = folder.GetProps(new MAPI33.Tags[] { MAPI33.WellKnownTags.PR_ENTRYID }, 0, out values);
                    if (moveerr == Error.OK)
                    {
                        ENTRYID entryid = ENTRYID.Create(values[0]);
                        MAPIFolderWrapper wrapper;
                        if (_InterestedFolderIDs.TryGetValue(entryid.ToString(), out wrapper))
                        {
                            // The contact is removed by its old ID, the ID it had in the folder it
                            // left.
                            wrapper.RemoveContact(moved_notification.OldID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same lookup as HandleItemMoved, but starts from the deleted item's ParentID and
        /// removes it by its own EntryID.
        /// </summary>
        private void HandleItemDeleted(MapiNotifications.ObjectDeleted deleted_notification)
        {
            MAPI.TYPE type;
            IUnknown iunk;
            Error deleteerr;
            deleteerr = _messageStore.OpenEntry(deleted_notification.ParentID, Guid.Empty, OpenEntryFlags.NONE, out type, out iunk);
            if (deleteerr == Error.OK)
            {
                using(IUnknown tmpiunk = iunk)
                using(IMAPIFolder folder = IMAPIFolder.FromIUnknown(iunk))
                {
                    MapiTypes.Value[] values;
                    deleteerr = folder.GetProps(new MAPI33.Tags[] { MAPI33.WellKnownTags.PR_ENTRYID }, 0, out values);
                    if (deleteerr == Error.OK)
                    {
                        ENTRYID entryid = ENTRYID.Create(values[0]);
                        MAPIFolderWrapper wrapper;
                        if (_InterestedFolderIDs.TryGetValue(entryid.ToString(), out wrapper))
                        {
                            wrapper.RemoveContact(deleted_notification.EntryID);
                        }
                    }
                }
            }
        }


        public void RemoveInterestedFolder(MAPIFolderWrapper folderwrapper)
        {
            RemoveInterestedFolder(folderwrapper.EntryID);
        }

        public void RemoveInterestedFolder(MAPI33.ENTRYID entryid)
        {
            RemoveInterestedFolder(entryid.ToString());
        }
        /// <summary>
        /// Every overload ends here. An unknown ID does nothing. A known one is removed from the
        /// dictionary, and its wrapper is disposed while the lock is still held.
        /// </summary>
        public void RemoveInterestedFolder(string entryid)
        {
            MAPIFolderWrapper wrapper = null;
            lock (_InterestedFolderIDs)
            {
                if (_IsInterestedFolder(entryid))
                {
                    wrapper = _InterestedFolderIDs[entryid];
                    _InterestedFolderIDs.Remove(entryid);
                    wrapper.Dispose();
                    wrapper = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only stores the arguments and subscribes to notifications. No folder is registered and
        /// no tags are resolved until AddInterestedFolder and RetrieveNames are called.
        /// </summary>
        public OutlookMessageStoreWrapper(global::Microsoft.Office.Interop.Outlook.NameSpace nameSpace, IMAPISession session, IMsgStore messagestore, ENTRYID storeid, string storeName, bool DefaultStore, OOMFolderWrapperContactWorkRequestEvent addContactWorkRequest, OOMFolderWrapperContactWorkRequestEvent modifyContactWorkRequest, OOMFolderWrapperWorkRequestEvent deleteContactWorkRequest)
        {
            _addContactWorkRequest = addContactWorkRequest;
            _modifyContactWorkRequest = modifyContactWorkRequest;
            _deleteContactWorkRequest = deleteContactWorkRequest;
            _namespace = nameSpace;
            _session = session;
            _storeid = storeid;
            _messageStore = messagestore;
            _StoreName = storeName;
            _DefaultStore = DefaultStore;
            Error err;
            // A null entry ID asks MAPI for notifications from the whole store. Deleted and moved
            // events then reach OnNotify no matter which folder they come from.
            err = _messageStore.Advise(null, IMAPIAdviseSink.EventTypes.ObjectDeleted
                                                            | IMAPIAdviseSink.EventTypes.ObjectMoved
                                                            ,
                                        new WrapperAdviseSink(new WrapperAdviseSinkEvent(OnNotify)), out _connection);
            if (err != Error.OK)
            {
                // Zero marks "not subscribed", so Dispose skips Unadvise. In that state deletions
                // and moves in this store are not seen at all.
                _connection = 0;
                InTouchApplicationLog.WriteEntry(String.Format("messageStore.Advise failed on {1}. Error code: {0}", err.ToString(), storeName), LogDetailLevel.BasicInformationMessages, InTouchLogCategory.OutlookMessageStore, InTouchEventIdOperation.UnhandledProgramError, EventLogEntryType.Warning);
            }
        }

        #region GetDestructors
        /// <summary>
        /// Only logs that Dispose was missed. It doesn't release folders or the store.
        /// </summary>
        ~OutlookMessageStoreWrapper()
        {
            if (!_disposed)
            {
                //NOTE: Do NOT dispose of folders, the application is exitting, shouldn't need to release the space
                ApplicationLog<OutlookLogCategories>.WriteEntry(String.Format("Message Store {0} has not been disposed of.",  _StoreName), LogDetailLevel.ExtendedInformationMessages, OutlookLogCategories.MessageStoreManagement, OutlookEventIdOperation.ReleaseObject, EventLogEntryType.Warning);
            }
        }
        /// <summary>
        /// Runs once, guarded by _disposed. Folder wrappers are disposed first. Then the
        /// notification subscription is removed before logging off and releasing the store, so no
        /// callback comes in on a released store.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                // The dictionary is walked without taking its lock.
                foreach (MAPIFolderWrapper folderwrapper in _InterestedFolderIDs.Values)
                    folderwrapper.Dispose();
                _InterestedFolderIDs.Clear();
                {
                    if (_messageStore != null)
                    {
                        if (_connection != 0)
                        {
                            _messageStore.Unadvise(_connection);
                        }
                        MsgStore.FLAGS msgStoreFlags;
                        msgStoreFlags = 0;
                        _messageStore.StoreLogoff(out msgStoreFlags);
                        _messageStore.Dispose();
                        _messageStore = null;
                    }
                    _connection = 0;
                    if (_namespace != null)
                    {
                        _namespace = null;
                    }
                    _disposed = true;
                }
            }
        }
        private bool _disposed = false;
        #endregion
        #region Names Retrieved
        private bool _namesRetrieved = false;
        public bool NamesRetrieved { get { return _namesRetrieved; } }

        private Tags _email1Address = new Tags();
        private Tags _email2Address = new Tags();
        private Tags _email3Address = new Tags();

        /// <summary>
        /// Resolves three named properties, which come from one property set and are given by the
        /// numbers below, into tags for this store. It then builds every tag category from them. It
        /// runs only once. If GetIDsFromNames fails it throws before anything is stored, so a later
        /// call can try again.
        /// </summary>
        public void RetrieveNames()
        {
            if (!NamesRetrieved)
            {
                MAPINAMEID[] namedProps = {
                                          new MAPINAMEIDInt(new Guid("00062004-0000-0000-C000-000000000046"), 0x8084),
                                          new MAPINAMEIDInt(new Guid("00062004-0000-0000-C000-000000000046"), 0x8094),
                                          new MAPINAMEIDInt(new Guid("00062004-0000-0000-C000-000000000046"), 0x80a4)
                                      };
                MAPI33.Tags[] outtags = new Tags[0];

                // A WARNING_NO_MORE_DATA_AVAILABLE result is accepted, meaning outtags may include
                // names that did not resolve.
                Error err = _messageStore.GetIDsFromNames(namedProps, MAPIProp.FLAGS.NONE, out outtags);
                if (err != Error.OK && err != Error.WARNING_NO_MORE_DATA_AVAILABLE)
                {
                    throw new ZentaTor.BriraTia.Outlook.Errors.OutlookPhoneStarModelException("Error GettingIDsFromNames", err);
                }
                //Rather than compound the tags together we take the property id, and type and then recombine to form the tag
                _email1Address = IDAndTypeToTag(outtags[0], TagTypes.PT_STRING8);
                _email2Address = IDAndTypeToTag(outtags[1], TagTypes.PT_STRING8);
                _email3Address = IDAndTypeToTag(outtags[2], TagTypes.PT_STRING8);

                _filterTags.Add(FilterTagCategory.Contact, new Tags[] {
                            WellKnownTags.PR_ENTRYID, WellKnownTags.PR_STORE_ENTRYID, WellKnownTags.PR_DISPLAY_NAME_W,
                            WellKnownTags.PR_GIVEN_NAME_W, WellKnownTags.PR_SURNAME_W, _email1Address, _email2Address, _email3Address,
                            WellKnownTags.PR_COMPANY_NAME_W, WellKnownTags.PR_TITLE_W,
                            WellKnownTags.PR_ASSISTANT_TELEPHONE_NUMBER_W, WellKnownTags.PR_BUSINESS_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_BUSINESS2_TELEPHONE_NUMBER_W, WellKnownTags.PR_CAR_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_COMPANY_MAIN_PHONE_NUMBER_W, WellKnownTags.PR_HOME_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_HOME2_TELEPHONE_NUMBER_W, WellKnownTags.PR_MOBILE_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_OTHER_TELEPHONE_NUMBER_W, WellKnownTags.PR_PRIMARY_TELEPHONE_NUMBER_W
                            }
                        );

                // Columns is the Contact set plus PR_LONGTERM_ENTRYID_FROM_TABLE. It is the column
                // set AddInterestedFolder gives each folder wrapper.
                _filterTags.Add(FilterTagCategory.Columns, new Tags[] {
                            WellKnownTags.PR_ENTRYID, WellKnownTags.PR_STORE_ENTRYID, WellKnownTags.PR_DISPLAY_NAME_W,
                            WellKnownTags.PR_GIVEN_NAME_W, WellKnownTags.PR_SURNAME_W, _email1Address, _email2Address, _email3Address,
                            WellKnownTags.PR_COMPANY_NAME_W, WellKnownTags.PR_TITLE_W,
                            WellKnownTags.PR_ASSISTANT_TELEPHONE_NUMBER_W, WellKnownTags.PR_BUSINESS_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_BUSINESS2_TELEPHONE_NUMBER_W, WellKnownTags.PR_CAR_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_COMPANY_MAIN_PHONE_NUMBER_W, WellKnownTags.PR_HOME_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_HOME2_TELEPHONE_NUMBER_W, WellKnownTags.PR_MOBILE_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_OTHER_TELEPHONE_NUMBER_W, WellKnownTags.PR_PRIMARY_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_LONGTERM_ENTRYID_FROM_TABLE
                            }
                        );
                // Full holds only the email and phone tags. It has no entry ID, name or company
                // fields.
                _filterTags.Add(FilterTagCategory.Full, new Tags[] {
                            _email1Address, _email2Address, _email3Address,
                            WellKnownTags.PR_ASSISTANT_TELEPHONE_NUMBER_W, WellKnownTags.PR_BUSINESS_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_BUSINESS2_TELEPHONE_NUMBER_W, WellKnownTags.PR_CAR_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_COMPANY_MAIN_PHONE_NUMBER_W, WellKnownTags.PR_HOME_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_HOME2_TELEPHONE_NUMBER_W, WellKnownTags.PR_MOBILE_TELEPHONE_NUMBER_W,
                            WellKnownTags.PR_OTHER_TELEPHONE_NUMBER_W, WellKnownTags.PR_PRIMARY_TELEPHONE_NUMBER_W
                            }
                        );
                // Basic is deliberately empty, and Search holds only the three name fields.
                _filterTags.Add(FilterTagCategory.Basic, new Tags[] {
                            }
                        );
                _filterTags.Add(FilterTagCategory.Search, new Tags[] {
                            WellKnownTags.PR_DISPLAY_NAME_W, WellKnownTags.PR_GIVEN_NAME_W,
                            WellKnownTags.PR_SURNAME_W
                            }
                        );
                // Set last, so a repeat call won't add the same dictionary keys twice, which would
                // throw.
                _namesRetrieved = true;
            }
        }
        /// <summary>
        /// These read as default tags until RetrieveNames has run.
        /// </summary>
        public Tags Email1Address { get { return _email1Address; } }

        public Tags Email2Address { get { return _email2Address; } }
        public Tags Email3Address { get { return _email3Address; } }


        #endregion

        private MAPI33.ENTRYID _storeid = new MAPI33.ENTRYID();
        private IMsgStore _messageStore;

        public MAPI33.ENTRYID EntryID { get { return _storeid; } }


        /// <summary>
        /// Passes the call straight to the underlying store. The caller owns the returned IUnknown.
        /// </summary>
        public Error OpenEntry(ENTRYID EntryID, Guid Interface, MsgStore.FLAGS Flags, out MAPI.TYPE ObjType, out IUnknown Unk)
        {
            return _messageStore.OpenEntry(EntryID, Interface, Flags, out ObjType, out Unk);
        }

        /// <summary>
        /// Finds the calendar through the inbox. It looks up the receive folder for "IPM.Note",
        /// reads PR_IPM_APPOINTMENT_ENTRYID from it, then opens that entry with MODIFY access. It
        /// returns null if the receive folder or either open fails, but throws if the inbox
        /// property can't be read. The returned folder is not disposed here.
        /// </summary>
        public IMAPIFolder GetCalendarFolder()
        {
            IMAPIFolder calendar_folder = null;
            MAPI.TYPE type;
            IUnknown iunk;
            ENTRYID folderEntryID;
            string folderclass;
            Error err;
            err = _messageStore.GetReceiveFolder("IPM.Note", 0, out folderEntryID, out folderclass);
            if (err == Error.OK)
            {
                err = _messageStore.OpenEntry(folderEntryID, Guid.Empty, 0, out type, out iunk);
                if (err == Error.OK)
                {
                    using (iunk)
                    {
                        IMAPIFolder inbox;
                        inbox = IMAPIFolder.FromIUnknown(iunk);
                        using (inbox)
                        {
                            MapiTypes.Value[] values;
                            err = inbox.GetProps(new MAPI33.Tags[] { MAPI33.WellKnownTags.PR_IPM_APPOINTMENT_ENTRYID }, 0, out values);
                            if (err != Error.OK)
                            {
                                throw new ZentaTor.BriraTia.Outlook.Errors.OutlookPhoneStarModelException("Unable to get props on Root Container of message stores " + _StoreName, err);
                            }
                            err = _messageStore.OpenEntry(MAPI33.ENTRYID.Create(values[0]), Guid.Empty, MAPI33.MsgStore.FLAGS.MODIFY, out type, out iunk);
                            using (iunk)
                            {
                                if (err == Error.OK)
                                {
                                    calendar_folder = IMAPIFolder.FromIUnknown(iunk);
                                }
                            }
                        }
                    }
                }
            }
            return calendar_folder;
        }

        public bool DefaultStore { get { return _DefaultStore; } }


        /// <summary>
        /// Both enumerators go straight over the dictionary's values without locking it.
        /// Registering or removing a folder during enumeration makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        IEnumerator<MAPIFolderWrapper> IEnumerable<MAPIFolderWrapper>.GetEnumerator()
        {
            return _InterestedFolderIDs.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _InterestedFolderIDs.Values.GetEnumerator();
        }


        /// <summary>
        /// Advise connection number. 0 means there is no subscription to remove.
        /// </summary>
        private uint _connection = 0;

        private bool _DefaultStore;


        #region Events

        /// <summary>
        /// These callbacks are held only so they can be passed to each folder wrapper that
        /// AddInterestedFolder creates.
        /// </summary>
        private OOMFolderWrapperContactWorkRequestEvent _addContactWorkRequest;
        private OOMFolderWrapperContactWorkRequestEvent _modifyContactWorkRequest;
        private OOMFolderWrapperWorkRequestEvent _deleteContactWorkRequest;
        #endregion Events
        #region Enums
        /// <summary>
        /// These are the keys of _filterTags. All five get an entry in RetrieveNames, and none of
        /// them exist before it runs.
        /// </summary>
        public enum FilterTagCategory
        {
            Contact,
            Columns,
            Full,
            Basic,
            Search
        }
        #endregion
        /// <summary>
        /// Held only so Dispose can null it out. No other code here reads it.
        /// </summary>
        private global::Microsoft.Office.Interop.Outlook.NameSpace _namespace;

        /// <summary>
        /// Exposed through Session. Dispose doesn't release it.
        /// </summary>
        private IMAPISession _session;
    }
}
