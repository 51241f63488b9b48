/*
 * Keeps a provider's contact list in step with a parent service, mirrors that list to an XML cache
 * file and raises events when contacts are added, removed or updated. The constructor wires
 * monitored collections and parent service events. Availability changes flow through a handler
 * into a subclass hook and the Available property, and a complete list is saved when the service
 * goes from Available to Unavailable. Subclasses hand fresh lists to
 * CompleteContactListAquiredFromService, Initialize loads the cache when the service starts
 * unavailable, and Uninitialize saves it. Cache loads and saves run on the thread pool but merge
 * and serialize through the main-thread dispatcher, while added contacts get their provider links
 * restored through the child provider tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Utils.Timers;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public abstract class ContactProviderBase : IContactProvider
    {
        /// <summary>
        /// May be null; then no service events are wired, Available stays at its default and
        /// MainThreadDispatcher throws unless a subclass overrides it.
        /// </summary>
        private IThirdPartyService _ParentService;

        /// <summary>
        /// Changes made through its MonitoredCollection reach _Handle_ContactsChanged and become
        /// ContactListOperation events; it is looked up both by unique identifier and by position.
        /// </summary>
        private ContactCollection _Contacts;

        /// <summary>
        /// Raw list behind _MonitoredChildProviders; only adds and removes made through the
        /// monitored wrapper (the ChildProviders property) raise the child provider change event.
        /// </summary>
        private List<IContactProvider> _ChildProviders;

        private List<IContactDirectory> _ContactDirectories;

        private ICollection<IContactProvider> _MonitoredChildProviders;

        private ServiceAvailabilityStatus _Available;

        private IContactListSerializerFactory _ContactListSerializerFactory;

        /// <summary>
        /// Lock held by the pool-thread part of each save, so overlapping saves write, move and
        /// replace the cache files one at a time.
        /// </summary>
        private object _saveToCacheCriticalSection = new object();

        /// <summary>
        /// Set once a full list has arrived from the service and cleared on the Available to
        /// Unavailable edge; saves on that edge and in Uninitialize happen only while it is true.
        /// </summary>
        private bool _ContactListIsComplete;

        protected const int maxMillisecondsMainthreadShouldBeBlocked = 50;

        public ContactProviderBase(IThirdPartyService AParentService)
        {
            _ParentService = AParentService;
            _Contacts = new ContactCollection();
            _Contacts.MonitoredCollection.Changed += _Handle_ContactsChanged;
            _ChildProviders = new List<IContactProvider>();
            MonitorableCollection<IContactProvider> monitorableCollection = new MonitorableCollection<IContactProvider>(_ChildProviders);
            monitorableCollection.Changed += _Handle_ChildProvidersChanged;
            _MonitoredChildProviders = monitorableCollection;
            _ContactDirectories = new List<IContactDirectory>();
            _ContactListIsComplete = false;
            _ContactListSerializerFactory = new ContactListSerializerFactory();
            // This calls the abstract RegisterTypesForSerialization from the constructor, so a
            // subclass override runs before the subclass constructor body and must not depend on
            // fields that body sets.
            _RegisterTypesForSerialization(_ContactListSerializerFactory);
            if (ParentService != null)
            {
                ParentService.ServiceAvailabilityChanged += _Handle_ParentServiceAvailabilityStatusChanged;
                ParentService.ServiceAPIStateChanged += _Handle_ParentServiceAPIStateChanged;
            }
        }

        public abstract ContactProviderType Type { get; }

        public abstract IContact MyContact { get; }

        /// <summary>
        /// Lets a subclass add its own contact types on top of the base types, so its cached
        /// contacts can be written and read back.
        /// </summary>
        public abstract void RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory);

        /// <summary>
        /// Called before the base class updates Available or saves the cache, so the hook still
        /// sees the old value in Available.
        /// </summary>
        protected abstract void ParentService_AvailabilityStatusChanged(ServiceAvailabilityStatus AOldStatus, ServiceAvailabilityStatus ANewStatus);

        private void _Handle_ContactsChanged(object sender, IndexedListEventArgs<IContact> contactListOperation)
        {
            // Forwards the index carried by the collection event, so listeners get the position
            // the monitored collection reported.
            OnContactListOperation(contactListOperation.Item, contactListOperation.Operation, contactListOperation.ItemIndex);
        }

        private void _Handle_ChildProvidersChanged(object sender, System.EventArgs e)
        {
            // Only list events are passed on; the item is cast to ContactProviderBase, so a child
            // of another type reaches OnChildProvidersListOperation as null.
            ListEventArgs<IContactProvider> listEventArgs = e as ListEventArgs<IContactProvider>;
            if (listEventArgs != null)
            {
                OnChildProvidersListOperation(listEventArgs.Item as ContactProviderBase, listEventArgs.Operation);
            }
        }

        private void _Handle_ParentServiceAvailabilityStatusChanged(IThirdPartyService ASender, ServiceAvailabilityStatus AOldStatus, ServiceAvailabilityStatus ANewStatus)
        {
            ParentService_AvailabilityStatusChanged(AOldStatus, ANewStatus);
            // Only the Available to Unavailable edge saves the cache, and only if a full list was
            // received from the service, so a partial list never overwrites a good cache.
            if (AOldStatus == ServiceAvailabilityStatus.Available && ANewStatus == ServiceAvailabilityStatus.Unavailable)
            {
                if (_ContactListIsComplete)
                {
                    SaveToCache_NonBlocking(null);
                }
                _ContactListIsComplete = false;
            }
            // The Available setter raises AvailabilityChanged only when the status actually
            // differs from the stored one.
            Available = ANewStatus;
        }

        private void _Handle_ParentServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
        {
            ParentService_ServiceAPIStateChanged(sender, old_state, new_state);
        }

        private void _RegisterTypesForSerialization(IContactListSerializerFactory serializer_factory)
        {
            serializer_factory.RegisterTypeForSerialization(typeof(ContactBase));
            serializer_factory.RegisterTypeForSerialization(typeof(UnassociatedContact));
            serializer_factory.RegisterTypeForSerialization(typeof(AmalgamatedContact));
            serializer_factory.RegisterTypeForSerialization(typeof(ContactEntryBase));
            serializer_factory.RegisterTypeForSerialization(typeof(IMContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(IMPhoneContactEntryBase));
            serializer_factory.RegisterTypeForSerialization(typeof(IMSMSContactEntryBase));
            serializer_factory.RegisterTypeForSerialization(typeof(EmailContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(SimpleContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(SMSContactEntry));
            serializer_factory.RegisterTypeForSerialization(typeof(ServicePresenceContactEntryBase));
            serializer_factory.RegisterTypeForSerialization(typeof(PhoneNumberContactEntry));
            RegisterTypesForSerialization(serializer_factory);
        }

        /// <summary>
        /// Contacts read from the cache come back with no ContactProvider, so their links are
        /// rebuilt from the stored ContactProviderClass. A contact that already has a provider is
        /// skipped with all its children. The top contact takes this provider when its class is
        /// this Type or None; otherwise it stays unset while its children are still processed. For
        /// example, a contact of this Type whose child has a child provider's type gets this
        /// provider, and the child gets the child provider that ContactProviderFromType finds.
        /// </summary>
        private void _ReattachProvidersToContacts(IContact AContact)
        {
            ContactBase contactBase = AContact as ContactBase;
            if (contactBase != null && contactBase.ContactProvider == null)
            {
                ReattachProvidersToChildContactsDelegate reattachProvidersDelegate = null;
                // Walks nested Contacts depth first, recursing by calling itself through the ASelf
                // parameter.
                reattachProvidersDelegate = delegate (IUnassociatedContact AChildContact, ReattachProvidersToChildContactsDelegate ASelf)
                {
                    ContactBase childContactBase = AChildContact as ContactBase;
                    if (childContactBase != null)
                    {
                        if (childContactBase.ContactProvider == null)
                        {
                            if (childContactBase.ContactProviderClass == ContactProviderType.None)
                            {
                                // This exception leaves OnContactListOperation before the
                                // ContactListOperation event is raised for the added contact.
                                throw new PhoneStarModelException("Child contacts have no origin");
                            }
                            // ContactProviderFromType returns null when no provider in the tree
                            // has that type, and then the child stays without a provider.
                            childContactBase.ContactProvider = ContactProviderFromType(childContactBase.ContactProviderClass);
                        }
                        foreach (IUnassociatedContact item in childContactBase.Contacts)
                        {
                            ASelf(item, ASelf);
                        }
                    }
                };
                if (contactBase.ContactProviderClass == Type || contactBase.ContactProviderClass == ContactProviderType.None)
                {
                    contactBase.ContactProvider = this;
                }
                foreach (IUnassociatedContact contact in contactBase.Contacts)
                {
                    reattachProvidersDelegate(contact, reattachProvidersDelegate);
                }
            }
        }

        /// <summary>
        /// The explicit interface members hand out the underlying lists, so the child providers
        /// seen here are the unmonitored list.
        /// </summary>
        IEnumerable<IContact> IContactProvider.Contacts
        {
            get { return _Contacts; }
        }

        IEnumerable<IContactProvider> IContactProvider.ChildProviders
        {
            get { return _ChildProviders; }
        }

        IEnumerable<IContactDirectory> IContactProvider.ContactDirectories
        {
            get { return _ContactDirectories; }
        }

        public virtual IEnumerable<IContact> SearchForContacts(string AContains)
        {
            List<IContact> matchingContacts = new List<IContact>();
            // Each contact is cast to ContactBase by the foreach, so a contact of any other type
            // makes the search throw.
            foreach (ContactBase contact in Contacts)
            {
                if (contact.ContainsSubstring(AContains))
                {
                    matchingContacts.Add(contact);
                }
            }
            return matchingContacts;
        }

        /// <summary>
        /// The result is whatever the ContactCollection indexer gives for the identifier;
        /// MergeContactsIntoList treats null from it as not present.
        /// </summary>
        public virtual IContact GetContactByUniqueID(string id)
        {
            return _Contacts[id];
        }

        public virtual ServiceAvailabilityStatus Available
        {
            get { return _Available; }
            set
            {
                if (value != _Available)
                {
                    _Available = value;
                    OnAvailabilityChanged();
                }
            }
        }

        public virtual void Initialize()
        {
            // Reading the dispatcher first makes Initialize throw before any child is initialized
            // when no main-thread dispatcher can be found.
            Dispatcher mainThreadDispatcher = MainThreadDispatcher;
            foreach (IContactProvider childProvider in _ChildProviders)
            {
                childProvider.Initialize();
            }
            if (_ParentService != null)
            {
                // Copying the service status through the setter can raise AvailabilityChanged
                // during initialization.
                Available = ParentService.Status;
                // Unavailable at start-up means no list will come from the service, so the cached list
                // is shown instead and nothing is updated or removed.
                if (ParentService.Status == ServiceAvailabilityStatus.Unavailable)
                {
                    LoadFromCache_Blocking(AUpdateAlreadyExistingContacts: false, ARemoveNonCachedContacts: false);
                }
            }
        }

        public virtual void Uninitialize()
        {
            // The cache is written synchronously here only when the service is still available and
            // a complete list was received.
            if (Available == ServiceAvailabilityStatus.Available && _ContactListIsComplete)
            {
                SaveToCache_Blocking();
            }
            foreach (IContactProvider childProvider in _ChildProviders)
            {
                // Each child is uninitialized in its own try, so a failing child is logged and the
                // remaining children are still handled.
                try
                {
                    childProvider.Uninitialize();
                }
                catch (Exception ex)
                {
                    InTouchApplicationLog.WriteEntry("The following error occurred during contact provider un-initialization: " + ex, LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.ContactProviderUninitialization, EventLogEntryType.Error);
                }
            }
        }

        public event EventHandler<IndexedListEventArgs<IContact>> ContactListOperation;

        public event EventHandler ContactListUpdated;

        public event EventHandler AvailabilityChanged;

        protected ContactCollection Contacts
        {
            get { return _Contacts; }
        }

        protected ICollection<IContact> MonitoredContacts
        {
            get { return _Contacts.MonitoredCollection; }
        }

        protected ICollection<IContactProvider> ChildProviders
        {
            get { return _MonitoredChildProviders; }
        }

        protected ICollection<IContactDirectory> ContactDirectories
        {
            get { return _ContactDirectories; }
        }

        protected IThirdPartyService ParentService
        {
            get { return _ParentService; }
        }

        protected virtual void ParentService_ServiceAPIStateChanged(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
        {
        }

        /// <summary>
        /// A null list skips the merge but still marks the list complete, so the current contents
        /// count as cacheable.
        /// </summary>
        protected void CompleteContactListAquiredFromService(IEnumerable<IContact> AContacts)
        {
            if (AContacts != null)
            {
                MergeContactsIntoList(AContacts, AUpdateAlreadyExistingContacts: true, ARemoveUnlistedContacts: true);
            }
            _ContactListIsComplete = true;
        }

        /// <summary>
        /// Searches depth first: this provider, then each child in order and that child's
        /// descendants, returning the first match or null. Each child is cast to
        /// ContactProviderBase by the foreach. For example, a type held only by a grandchild is
        /// found through the first child whose subtree contains it.
        /// </summary>
        protected virtual IContactProvider ContactProviderFromType(ContactProviderType AType)
        {
            IContactProvider result = null;
            if (AType == Type)
            {
                result = this;
            }
            else
            {
                foreach (ContactProviderBase childProvider in ChildProviders)
                {
                    result = ((childProvider.Type != AType) ? childProvider.ContactProviderFromType(AType) : childProvider);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        protected virtual string CacheFileName
        {
            get
            {
                // For a subclass named X this gives cache_X.xml in the configured directory.
                return Path.Combine(PhoneStarConfiguration.Instance.ConfigDir, $"cache_{GetType().Name}.xml");
            }
        }

        protected virtual string BackupCacheFileName
        {
            get
            {
                // ChangeExtension swaps the .xml ending, giving cache_X.bak next to the cache
                // file.
                return Path.ChangeExtension(CacheFileName, ".bak");
            }
        }

        protected virtual Dispatcher MainThreadDispatcher
        {
            get
            {
                Dispatcher dispatcher = null;
                if (ParentService != null)
                {
                    dispatcher = ParentService.MainThreadDispatcher;
                }
                if (dispatcher == null)
                {
                    throw new PhoneStarModelException("MainThreadDispatcher of " + GetType() + " requested, but is not available from service, and getter has not been overriden");
                }
                return dispatcher;
            }
        }

        /// <summary>
        /// Mark and sweep merge: every current contact is unmarked, each incoming one is matched by
        /// unique identifier and marked, new ones are added through MonitoredContacts so they raise
        /// events, and unmarked ones are removed if requested. For example, with {A, B} held and
        /// {B, C} incoming with both flags true, B is updated, C is added, A is removed and
        /// ContactListUpdated fires once. A duplicate identifier later in the incoming list finds
        /// the contact already added and, when updating, assigns from it.
        /// </summary>
        protected virtual void MergeContactsIntoList(IEnumerable<IContact> ANewContactList, bool AUpdateAlreadyExistingContacts, bool ARemoveUnlistedContacts)
        {
            if (ANewContactList != null)
            {
                bool contactsChanged = false;
                foreach (IContact contact in Contacts)
                {
                    contact.ProviderFunctions.Marked = false;
                }
                foreach (IContact newContact in ANewContactList)
                {
                    IContact contact = Contacts[newContact.UniqueIdentifier];
                    if (contact == null)
                    {
                        MonitoredContacts.Add(newContact);
                        contactsChanged = true;
                        // Marking the added contact keeps the sweep below from removing it again.
                        newContact.ProviderFunctions.Marked = true;
                        continue;
                    }
                    contact.ProviderFunctions.Marked = true;
                    if (AUpdateAlreadyExistingContacts)
                    {
                        contact.ProviderFunctions.AssignFrom(newContact);
                        // Any matched contact counts as a change when updating is on, even if its
                        // data is the same.
                        contactsChanged = true;
                    }
                }
                if (ARemoveUnlistedContacts)
                {
                    // Runs from the end so RemoveAt does not shift the indices still to be
                    // visited.
                    for (int i = Contacts.Count - 1; i >= 0; i--)
                    {
                        if (!Contacts[i].ProviderFunctions.Marked)
                        {
                            IContact item = Contacts[i];
                            // Removal goes through Contacts rather than MonitoredContacts, and the
                            // event is raised by hand with index -1.
                            Contacts.RemoveAt(i);
                            OnContactListOperation(item, ListOperation.Removed, -1);
                            contactsChanged = true;
                        }
                    }
                }
                if (contactsChanged)
                {
                    OnContactListUpdated();
                }
            }
        }

        /// <summary>
        /// Returns false when there are no directories and true as soon as one directory includes
        /// the contact.
        /// </summary>
        protected bool IsIncludedInContactDirectories(IContact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException();
            }
            bool result = false;
            foreach (IContactDirectory contactDirectory in ContactDirectories)
            {
                if (contactDirectory.IsIncluded(contact))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Polls and pumps messages instead of blocking on WaitOne, so that when this runs on the
        /// main thread the dispatcher calls made by the pool work can still be processed. After
        /// 120000 ms it logs and returns while the load may still be running; if the work could not
        /// be queued, the handle is never set and the full wait is spent.
        /// </summary>
        protected virtual void LoadFromCache_Blocking(bool AUpdateAlreadyExistingContacts, bool ARemoveNonCachedContacts)
        {
            WaitHandle waitHandle = LoadFromCache_NonBlocking(AUpdateAlreadyExistingContacts, ARemoveNonCachedContacts, null);
            DateTime deadline = DateTime.Now.AddMilliseconds(120000.0);
            while (!waitHandle.WaitOne(0) && !(DateTime.Now >= deadline))
            {
                System.Threading.Thread.Sleep(0);
                System.Windows.Forms.Application.DoEvents();
            }
            if (DateTime.Now >= deadline)
            {
                InTouchApplicationLog.WriteEntry("Timed out trying to load contacts from " + GetType().Name + " cache file", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The pool work tries the cache file, falls back to the backup file when that yields
        /// nothing, merges any result on the main thread at ApplicationIdle priority, then runs the
        /// callback and sets the handle. The handle is set even when both files fail, so waiters
        /// are released without a merge.
        /// </summary>
        protected virtual WaitHandle LoadFromCache_NonBlocking(bool AUpdateAlreadyExistingContacts, bool ARemoveNonCachedContacts, ThreadStart AOnCompleteCallback)
        {
            LoadCachedContactsDelegate loadCachedContacts = delegate (string AXmlFile)
            {
                List<IContact> loadedContacts = null;
                if (_ContactListSerializerFactory != null)
                {
                    XmlSerializer xmlSerializer = _ContactListSerializerFactory.CreateContactListSerializer();
                    try
                    {
                        if (xmlSerializer == null)
                        {
                            throw new Exception("XML serialization unavailable");
                        }
                        TextReader textReader = new StreamReader(AXmlFile);
                        try
                        {
                            // The file's root must deserialize to a List of ContactBase; anything
                            // else fails the cast and is handled by the catch like any other read
                            // error.
                            List<ContactBase> list = (List<ContactBase>)xmlSerializer.Deserialize(textReader);
                            loadedContacts = new List<IContact>();
                            foreach (ContactBase item in list)
                            {
                                loadedContacts.Add(item);
                            }
                        }
                        finally
                        {
                            textReader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A missing file is expected on a first run, so it is only logged as
                        // verbose information, while other failures are warnings.
                        if (ex is FileNotFoundException)
                        {
                            InTouchApplicationLog.WriteEntry("Contacts cache file not found: " + AXmlFile, LogDetailLevel.Verbose, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Information);
                        }
                        else
                        {
                            InTouchApplicationLog.WriteEntry("Unable to load contacts from cache file " + AXmlFile + ": " + ex.Message, LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Warning);
                        }
                        loadedContacts = null;
                    }
                }
                else
                {
                    InTouchApplicationLog.WriteEntry("Unable to load contacts from cache file, ContactListSerializerFactory not set", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Error);
                }
                return loadedContacts;
            };
            // Manual reset keeps the handle signalled once set, so every later WaitOne(0) poll
            // sees completion.
            EventWaitHandle waitResult = new EventWaitHandle(false, EventResetMode.ManualReset);
            bool queued = ThreadPool.QueueUserWorkItem(delegate
            {
                List<IContact> cachedContacts = loadCachedContacts(CacheFileName);
                if (cachedContacts == null)
                {
                    cachedContacts = loadCachedContacts(BackupCacheFileName);
                }
                if (cachedContacts != null)
                {
                    MainThreadDispatcher.Invoke(DispatcherPriority.ApplicationIdle, (ThreadStart)delegate
                    {
                        MergeCachedContacts(cachedContacts, AUpdateAlreadyExistingContacts, ARemoveNonCachedContacts);
                    });
                }
                if (AOnCompleteCallback != null)
                {
                    MainThreadDispatcher.Invoke(DispatcherPriority.Normal, AOnCompleteCallback);
                }
                waitResult.Set();
            });
            if (queued)
            {
                // Schedules a check that only logs a warning if the load has not signalled by the
                // time the timer fires; it does not cancel anything.
                Timeoutable timeoutWarning = new Timeoutable(delegate
                {
                    if (!waitResult.WaitOne(0))
                    {
                        InTouchApplicationLog.WriteEntry("LoadFromCache_NonBlocking() unexpected timeout loading contacts from " + GetType().Name + " cache", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Warning);
                    }
                }, true);
                MultiTimer.Instance.ScheduleObject(timeoutWarning, new TimerCounter(118000));
            }
            else
            {
                InTouchApplicationLog.WriteEntry("LoadFromCache_NonBlocking() could not queue loading of contacts from " + GetType().Name + " cache", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Warning);
            }
            return waitResult;
        }

        /// <summary>
        /// Hook that lets a subclass change how cached contacts are merged; by default it is a
        /// plain merge with the given flags.
        /// </summary>
        protected virtual void MergeCachedContacts(IEnumerable<IContact> ACachedContacts, bool AUpdateAlreadyExistingContacts, bool ARemoveNonCachedContacts)
        {
            MergeContactsIntoList(ACachedContacts, AUpdateAlreadyExistingContacts, ARemoveNonCachedContacts);
        }

        protected virtual IEnumerable<ContactBase> ContactsToCache()
        {
            List<ContactBase> list = new List<ContactBase>();
            foreach (IContact contact in Contacts)
            {
                // Each contact supplies its own SerializationObject, so what is saved is that
                // object rather than the contact as listed.
                list.Add(contact.ProviderFunctions.SerializationObject);
            }
            return list;
        }

        protected virtual void SaveToCache_Blocking()
        {
            WaitHandle waitHandle = SaveToCache_NonBlocking(null);
            DateTime deadline = DateTime.Now.AddMilliseconds(120000.0);
            // Same pumping wait and 120000 ms limit as LoadFromCache_Blocking, for the same
            // reason.
            while (!waitHandle.WaitOne(0) && !(DateTime.Now >= deadline))
            {
                System.Threading.Thread.Sleep(0);
                System.Windows.Forms.Application.DoEvents();
            }
            if (DateTime.Now >= deadline)
            {
                InTouchApplicationLog.WriteEntry("Timed out trying to save contacts to " + GetType().Name + " cache file", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.SaveContactsCache, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The contacts are copied on the calling thread before queuing, so later list changes do
        /// not affect this save. The pool work writes to a temporary file and then moves it over
        /// the cache; when the move throws IOException because the cache exists, File.Replace swaps
        /// it in and keeps the old cache as the backup file that loading falls back to.
        /// </summary>
        protected virtual WaitHandle SaveToCache_NonBlocking(ThreadStart AOnCompleteCallback)
        {
            List<ContactBase> contactsToSave = new List<ContactBase>(ContactsToCache());
            EventWaitHandle waitResult = new EventWaitHandle(false, EventResetMode.ManualReset);
            bool queued = ThreadPool.QueueUserWorkItem(delegate
            {
                lock (_saveToCacheCriticalSection)
                {
                    if (_ContactListSerializerFactory != null)
                    {
                        XmlSerializer serializer = _ContactListSerializerFactory.CreateContactListSerializer();
                        if (serializer == null)
                        {
                            InTouchApplicationLog.WriteEntry("Unable to save contacts to cache file " + CacheFileName + ": XML serialization unavailable", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.LoadContactsCache, EventLogEntryType.Warning);
                        }
                        else
                        {
                            // The thread id in hex makes the name unique per pool thread, for
                            // example cache_X.xml.writing.1a on thread 26.
                            string tempName = CacheFileName + ".writing." + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("x");
                            try
                            {
                            TextWriter writer = new StreamWriter(tempName);
                            try
                            {
                                // Serialization itself runs on the main thread at ApplicationIdle
                                // priority while the pool thread waits, holding the lock, for it
                                // to finish.
                                MainThreadDispatcher.Invoke(DispatcherPriority.ApplicationIdle, (ThreadStart)delegate
                                {
                                    serializer.Serialize(writer, contactsToSave);
                                });
                            }
                            finally
                            {
                                writer.Close();
                            }
                            try
                            {
                                File.Move(tempName, CacheFileName);
                            }
                            catch (IOException)
                            {
                                File.Replace(tempName, CacheFileName, BackupCacheFileName);
                            }
                            }
                            catch (Exception ex)
                            {
                                InTouchApplicationLog.WriteEntry("Unable to save contacts to cache file " + CacheFileName + ": " + ex.Message, LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.SaveContactsCache, EventLogEntryType.Warning);
                                try
                                {
                                    // Any error from deleting the temporary file is ignored, so
                                    // the failure already logged above is the only one reported.
                                    File.Delete(tempName);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry("Unable to save contacts to cache file, ContactListSerializerFactory not set", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.SaveContactsCache, EventLogEntryType.Error);
                    }
                    // The callback and the handle signal run inside the lock, so a waiter released
                    // by the handle sees this save fully finished.
                    if (AOnCompleteCallback != null)
                    {
                        MainThreadDispatcher.Invoke(DispatcherPriority.Normal, AOnCompleteCallback);
                    }
                    waitResult.Set();
                }
            });
            if (queued)
            {
                Timeoutable timeoutWarning = new Timeoutable(delegate
                {
                    if (!waitResult.WaitOne(0))
                    {
                        InTouchApplicationLog.WriteEntry("SaveToCache_NonBlocking() unexpected timeout saving contacts to " + GetType().Name + " cache", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.SaveContactsCache, EventLogEntryType.Warning);
                    }
                }, true);
                MultiTimer.Instance.ScheduleObject(timeoutWarning, new TimerCounter(118000));
            }
            else
            {
                InTouchApplicationLog.WriteEntry("SaveToCache_NonBlocking() could not queue saving of contacts to " + GetType().Name + " cache", LogDetailLevel.Normal, InTouchLogCategory.ContactProvider, InTouchEventIdOperation.SaveContactsCache, EventLogEntryType.Warning);
            }
            return waitResult;
        }

        protected virtual void OnContactListOperation(IContact AContact, ListOperation AOperation)
        {
            // Only additions carry a position, looked up in Contacts; other operations report
            // index -1.
            int indexOfContact = ((AOperation != ListOperation.Added) ? (-1) : Contacts.IndexOf(AContact));
            OnContactListOperation(AContact, AOperation, indexOfContact);
        }

        protected virtual void OnContactListOperation(IContact AContact, ListOperation AOperation, int AIndex)
        {
            if (AOperation == ListOperation.Added)
            {
                // Providers are reattached before listeners are told, so handlers of
                // ContactListOperation see added contacts already linked.
                _ReattachProvidersToContacts(AContact);
            }
            this.ContactListOperation?.Invoke(this, new IndexedListEventArgs<IContact>(AContact, AOperation, AIndex));
        }

        /// <summary>
        /// Empty hook called for child provider list changes; the item may be null, as noted in
        /// _Handle_ChildProvidersChanged.
        /// </summary>
        protected virtual void OnChildProvidersListOperation(IContactProvider AItem, ListOperation AOperation)
        {
        }

        protected virtual void OnContactListUpdated()
        {
            this.ContactListUpdated?.Invoke(this, System.EventArgs.Empty);
        }

        protected virtual void OnAvailabilityChanged()
        {
            this.AvailabilityChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private delegate List<IContact> LoadCachedContactsDelegate(string AXmlFile);

        /// <summary>
        /// The delegate takes itself as a parameter so the anonymous method in
        /// _ReattachProvidersToContacts can recurse.
        /// </summary>
        private delegate void ReattachProvidersToChildContactsDelegate(IUnassociatedContact AChildContact, ReattachProvidersToChildContactsDelegate ASelf);
    }
}
