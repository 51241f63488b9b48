using System.Collections;

/*
  WHY THE NEED FOR THREADPOOLS : 
  To load directories, and also to create and delete contacts, the directories may need to contact an external service,
  such as lync or exchange, and this blocks for seconds.
*/

namespace ZentaTor.BriraTia.Model.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ZentaTor.BriraTia.LogUtils;
    using ZentaTor.BriraTia.Model.Services;
    using System.Xml;
    using System.IO;
    using System.IO.IsolatedStorage;
    
    /// <summary>
    /// Declares a Contact Directory which is a catalogue of Contacts
    /// </summary>
    public abstract class ContactDirectoryBase : IContactDirectory
    {
        /// <summary>
        /// The service the directory is part of
        /// </summary>
        private IThirdPartyService _parentService;
        
        /// <summary>
        /// Gets the UniqueIdentifier of the directory
        /// </summary>
        /// <remarks>
        /// This string must be unique throughout the whole lifetime of the Application
        /// </remarks>
        public abstract string UniqueNonLocalizedName_NoSpaces { get; }

        /// <summary>
        /// Gets or sets the search matching filter
        /// </summary>
        private string _searchTerm;

        /// <summary>
        /// Gets the name of the directory
        /// </summary>
        public abstract string Name { get; }
        
        /// <summary>
        /// Gets the number of contacts in the directory for the current filter
        /// </summary>
        public abstract int Count { get; }
        
        /// <summary>
        /// Gets or sets the contact directory's filter and sort term
        /// </summary>
        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                // An unchanged value, including setting null again, starts no new search; only a
                // real change reaches NewSearchTerm.
                if (_searchTerm != value)
                {
                    _searchTerm = value;
                    // The field is set before the subclass is told, so a subclass reading
                    // SearchTerm inside NewSearchTerm sees the new term.
                    NewSearchTerm(value);
                }
            }
        }

        /// <summary>
        /// Requests the return of the contact at a specific index
        /// </summary>
        /// <param name="index">index of the contact to get</param>
        public abstract void GetContactAt(int index);

        /// <summary>
        /// Requests the return of the contact at a range of indices
        /// </summary>
        /// <param name="index">index of first contact to get</param>
        /// <param name="count">number of contacts to get</param>
        public virtual void GetContactsAt(int index, int count)
        {
            // Requires index >= 0 and index + count <= Count, so index 3 with count 2 needs at
            // least 5 contacts; a count of zero or less requests nothing and does not throw.
            if ((index < 0) || ((index + count) > this.Count))
            {
                throw new ArgumentOutOfRangeException();
            }

            // Each contact is requested one at a time; answers come back through
            // GetContactAt_Response, not as a return value.
            for (int i = index; i < (index + count); i++)
            {
                this.GetContactAt(i);
            }
        }


        /// <summary>
        /// Tells the contact directory to start searching for new matches
        /// </summary>
        /// <param name="new_search_term">the new search string</param>
        protected abstract void NewSearchTerm(string new_search_term);

        /// <summary>
        /// The handler for a new search term has failed, such as being able to locate the directory due to service being shutdown
        /// </summary>
        protected void OnSearchFailed(string search_string, string message_localization_id)
        {
            // With no subscribers nothing is raised; the args constructor throws on an empty
            // search string or message id, so callers must pass both.
            if (null != _searchFailed)
            {
                _searchFailed(this, new ContactDirectorySearchFailedArgs(this, search_string, message_localization_id));
            }
        }
        
        /// <summary>
        /// The handler for a contact being included or excluded from the list
        /// </summary>
        private event EventHandler<ZentaTor.BriraTia.Utils.EventArgs.ListEventArgs<IContact>> _includedContactsOperation;

        /// <summary>
        /// Handles an included contact operation
        /// </summary>
        private void _OnIncludedContactsOperation(IContact contact, ZentaTor.BriraTia.Utils.EventArgs.ListOperation operation)
        {
            // A failing subscriber is logged and swallowed so that Include and Exclude still
            // return normally after the set has changed.
            try
            {
                if (null != _includedContactsOperation)
                {
                    _includedContactsOperation(this, new ZentaTor.BriraTia.Utils.EventArgs.ListEventArgs<IContact>(contact, operation));
                }
            }
            catch (Exception ex)
            {
                InTouchApplicationLog.WriteEntry(string.Format("Exception in IncludedContactsOperation handler for {0}:\n{1}", Name, ex.ToString()), LogDetailLevel.Normal, InTouchLogCategory.Contacts, InTouchEventIdOperation.Error, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// A notification that a request has completed and a contact is available
        /// </summary>
        protected void OnGetContactAt_Response(int index, string search_term, IContact contact)
        {
            // Raised on whatever thread the subclass calls from; no dispatch to the main thread is
            // done here.
            if (null != _getContactAtResponse)
            {
                _getContactAtResponse(this, new GetContactResponseArgs(this, index, search_term, contact));
            }
        }       
        
        #region Backup of Included Contacts

        /// <summary>
        /// A data file to save the included contacts to
        /// </summary>
        private XmlDataFile _DataFile;
        
        /// <summary>
        /// The collection of contacts which are included to be searched for
        /// </summary>
        private UniqueIdHashSet _IncludedContactIds;

        /// <summary>
        /// A special xml serialiser for the object itself
        /// </summary>
        private XmlDataFileMetaData _DataFileMetaData;
        
        /// <summary>
        /// Notification that a directory would like to be searchable for this contact
        /// </summary>
        /// <param name="contact">contact to be searchable</param>
        /// <returns>true if it has been added, false if failed</returns>
        public bool Include(IContact contact)
        {

            bool retVal = false;
            if (contact != null)
            {
                // The set is read and written by the loader thread and callers, so every access
                // goes through this lock.
                lock (_IncludedContactIds)
                {
                    // Adding an id already present is not treated as a failure; the change is
                    // still flagged and the Add notification still raised.
                    _IncludedContactIds.Add(contact.UniqueIdentifier);
                }
                
                // Only marks the set dirty; nothing is written until SaveIncludedContacts is
                // called.
                _IncludedContactIdsHaveUnsavedChanges = true;
                _OnIncludedContactsOperation(contact, ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Added);
                retVal = true;

                // Verbose Logging required for installation due to it has
                // the actual contact names displayed in the event logging
                InTouchApplicationLog.WriteTraceEntry(string.Format("Asked to include \"{0}\" from \"{1}\" (uniqueId {2})\nReturning {3}",
                    contact.Name.DisplayName, this.Name, contact.UniqueIdentifier, retVal.ToString()), LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Unspecified, System.Diagnostics.EventLogEntryType.Information);
            }
            return retVal;
        }
        
        /// <summary>
        /// Notification that a directory would like to remove search ability for a particular contact
        /// </summary>
        /// <param name="contact">contact to not be searchable</param>
        /// <returns>true if it has been removed, false if failed</returns>
        public bool Exclude(IContact contact)
        {
            bool retVal = false;
            if (contact != null)
            {
                bool was_included;
                lock (_IncludedContactIds)
                {
                    // Remove reports whether the id was present, so excluding an unknown contact
                    // leaves the dirty flag and listeners untouched and returns false.
                    was_included = _IncludedContactIds.Remove(contact.UniqueIdentifier);
                }
                if (was_included)
                {
                    _IncludedContactIdsHaveUnsavedChanges = true;
                    _OnIncludedContactsOperation(contact, ZentaTor.BriraTia.Utils.EventArgs.ListOperation.Removed);
                    retVal = true;
                }

                // Verbose Logging required for installation due to it has
                // the actual contact names displayed in the event logging
                InTouchApplicationLog.WriteTraceEntry(string.Format("Asked to exclude \"{0}\" from directory \"{1}\" (uniqueId {2})\nReturning {3}",
                    contact.Name.DisplayName, this.Name, contact.UniqueIdentifier, retVal.ToString()), LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Unspecified, System.Diagnostics.EventLogEntryType.Information);
            }
            return retVal;
        }
        
        /// <summary>
        /// Tells the service whether a particular contact should be included
        /// </summary>
        /// <param name="contact">the contact to check</param>
        /// <returns>whether it should be included or not</returns>
        public bool IsIncluded(IContact contact)
        {
            // Unlike Include and Exclude, which return false for null, a null contact here throws.
            if (contact == null)
            {
                throw new ArgumentNullException();
            }

            bool retVal;
            lock (_IncludedContactIds)
            {
                retVal = _IncludedContactIds.Contains(contact.UniqueIdentifier);
            }
            return retVal;
        }

        /// <summary>
        /// Returns all the included contact unique ids for analysis purposes
        /// </summary>
        protected IEnumerable<string> IncludedContactIds
        {
            get
            {
                // concretise a list for a thread safe report
                List<string> retval;
                lock (_IncludedContactIds)
                {
                    // A copy is returned so callers can enumerate it without holding the lock
                    // while the set changes.
                    retval = new List<string>(_IncludedContactIds);
                }
                return retval;
            }
        }
        
        /// <summary>
        /// Save the list of included contacts immediately
        /// </summary>
        public void SaveIncludedContacts()
        {
            // The flag is cleared before invalidating, so a change made during the save marks the
            // set dirty again for the next call.
            if (_IncludedContactIdsHaveUnsavedChanges)
            {
                _IncludedContactIdsHaveUnsavedChanges = false;
                // Both the id set and the metadata section are invalidated so the saved file
                // carries fresh metadata alongside the ids.
                _IncludedContactIds.Invalidate();
                _DataFile.Invalidate(_DataFileMetaData.SectionTag);
            }
        }
        
        /// <summary>
        /// Whether the included contact ids have changes that are not yet saved
        /// </summary>
        private bool _IncludedContactIdsHaveUnsavedChanges;
        
        #endregion

        #region Notify Listeners

        /// <summary>
        /// Whether the directory has been fully loaded so that all the items are known
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// To support measurement of loading time - note that this is blocking on setup threads
        /// </summary>
        private ManualResetEvent _loadingWaitHandle;

        /// <summary>
        /// Event raised when a contact is included or excluded
        /// </summary>
        protected event EventHandler<ZentaTor.BriraTia.Utils.EventArgs.ListEventArgs<IContact>> IncludedContactsOperation
        {
            // Subscribers added here receive the notifications raised by Include and Exclude.
            add { _includedContactsOperation += value; }
            remove { _includedContactsOperation -= value; }
        }

        /// <summary> 
        /// The handler for a contact being retrieved at a specific index
        /// </summary>
        private event EventHandler<GetContactResponseArgs> _getContactAtResponse;
        
        /// <summary>
        /// Event raised when a contact is retreived at a specific index
        /// </summary>
        public event EventHandler<GetContactResponseArgs> GetContactAt_Response
        {
            add { _getContactAtResponse += value; }
            remove { _getContactAtResponse -= value; }
        }

        /// <summary>
        /// Event raised when a search operation fails
        /// </summary>
        private event EventHandler<ContactDirectorySearchFailedArgs> _searchFailed;

        /// <summary>
        /// Event to raise wheneve directory has changed (thread safe)
        /// </summary>
        private event EventHandler _changed;

        /// <summary>
        /// Event raised when a search operation fails
        /// </summary>
        public event EventHandler<ContactDirectorySearchFailedArgs> SearchFailed
        {
            add { _searchFailed += value; }
            remove { _searchFailed -= value; }
        }

        /// <summary>
        /// Raises the notification that the directory has changed
        /// </summary>
        protected virtual void OnChanged()
        {
            // Called from the main thread after loading via the dispatcher; overrides must still
            // call this to reach Changed subscribers.
            if (null != _changed)
            {
                _changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event raised when the directory has changed
        /// </summary>
        public event EventHandler Changed
        {
            add { _changed += value; }
            remove { _changed -= value; }
        }

        /// <summary>
        /// Whether the directory has been fully loaded from user storage so that all the items are known.
        /// Note that this may return false for local directories that do need asynchronous setup threads for normal setup conditions.
        /// </summary>
        protected bool IsLoaded
        {
            get { return _isLoaded; }
        }

        /// <summary>
        /// For measurement of loading time - note that this is blocking on setup threads
        /// </summary>
        protected System.Threading.WaitHandle LoadingWaitHandle
        {
            get { return _loadingWaitHandle; }
        }

        /// <summary>
        /// The service that the directory comes from
        /// </summary>
        protected IThirdPartyService ParentService
        {
            get
            {
                return _parentService;
            }
        }
        
        #endregion

        #region New contact controls

        /// <summary>
        /// Gets whether Contacts can be created
        /// </summary>
        public virtual bool CreatesContacts
        {
            get { return false; }
        }

        /// <summary>
        /// uses a contact directory as an editor to replace contents from a given source contact
        /// </summary>
        public virtual void EditContact(IContact contact)
        {
        }

        /// <summary>
        /// Gets whether a contact is a candidate to be editted
        /// </summary>
        public virtual bool EditsContact(IContact contact)
        {
            return false;
        }

        /// <summary>
        /// uses a contact directory as a contact creator
        /// </summary>
        public virtual void CreateContact()
        {
        }
        #endregion

        #region Serialisation
        
        /// <summary>
        /// Waits until the directory has loaded its included contacts
        /// </summary>
        /// <param name="ATimeout">the maximum amount of time to wait for the load to complete</param>
        /// <remarks>
        /// For directories that need asynchronous thread setup and thus don't return IsLoaded immediately,
        /// this will wait until they are ready or the timeout.
        /// </remarks>
        public bool BlockUntiInitialised(TimeSpan ATimeout)
        {
            bool retVal = true;
            // Returns true at once when already loaded; otherwise waits on the handle set by the
            // loader and logs how long it took or that it timed out.
            if (!IsLoaded)
            {
                DateTime startWait = DateTime.Now;
                // LoadingWaitHandle is only created by Constructor, so a directory built with the
                // protected parameterless constructor must call Constructor before this is used.
                retVal = LoadingWaitHandle.WaitOne(ATimeout);
                string message;
                if (retVal)
                {
                    // The elapsed time is measured with DateTime.Now, so a clock change during the
                    // wait skews the logged figure.
                    message = "Had to wait for " + (DateTime.Now - startWait).TotalMilliseconds.ToString("##0.##ms") + " until contactDirectory data was loaded";
                }
                else
                {
                    message = "Had to wait until contactDirectory data was loaded, but timed out after " + ATimeout.TotalMilliseconds.ToString("##0.##ms"); ;
                }
                InTouchApplicationLog.WriteEntry(message, LogDetailLevel.Verbose, InTouchLogCategory.Services, InTouchEventIdOperation.InitialisationIssue, System.Diagnostics.EventLogEntryType.Warning);
            }
            return retVal;
        }

        /// <summary>
        /// A notification for the directory to load its state from wherever it needs to
        /// </summary>
        /// <param name="parent_service">the service that hosts this directory</param>
        protected virtual void Constructor(IThirdPartyService parent_service)
        {
            // The parent service is required because its dispatcher is used to raise Changed on
            // the main thread.
            if (parent_service == null)
            {
                throw new ArgumentNullException();
            }
            _parentService = parent_service;

            // the private variable for the wait handle so that it can be measured
            _loadingWaitHandle = new ManualResetEvent(false);

            // trace log for performance monitoring
            try
            {
                InTouchApplicationLog.WriteTraceEntry(string.Format("Loading contacts included in \"{0}\"...", Name)
                    , LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Loading, System.Diagnostics.EventLogEntryType.Information);
            }
            catch { }

            // store the file in context of the processs
            _DataFile = new XmlDataFile(ParentService.MainThreadDispatcher, "directory_" + UniqueNonLocalizedName_NoSpaces);

            // store the file in the configuration directory
            _DataFile.FileName = Path.Combine(ZentaTor.BriraTia.Conf.PhoneStarConfiguration.Instance.ConfigDir, "directory_" + UniqueNonLocalizedName_NoSpaces + ".xml");
            // The backup sits beside the data file with the same name and a .bak extension.
            _DataFile.BackupFileName = Path.ChangeExtension(_DataFile.FileName, ".bak");

            // setup the special serialser of the data file
            _DataFileMetaData = new XmlDataFileMetaData(_DataFile, this);

            // setup the serialser of the set of included ids
            _IncludedContactIds = new UniqueIdHashSet(_DataFile, "IncludedContacts");

            // this callback is to tell the subclasses
            _IncludedContactIds.Loaded += _handleIncludedContactIdsLoaded;

            // load async on the thread pool
            bool queued_thread_success = ThreadPool.QueueUserWorkItem
            (
                (unusedParam) =>
                {
                    // Load runs off the main thread and may block; the loaded flag and wait handle
                    // are only set after it returns, so waiters never see a partial set.
                    _IncludedContactIds.Load();
                    // If Load throws here, the flag and handle are never set and
                    // BlockUntiInitialised waits until its timeout.
                    _isLoaded = true;
                    _loadingWaitHandle.Set();
                    // raise the change notification on the main thread
                    ParentService.MainThreadDispatcher.BeginInvoke(
                        new ThreadStart(delegate() 
                        { 
                            // Changed is raised on the main thread so subscribers can touch UI
                            // directly.
                            OnChanged(); // tells anyone watching the directory that they can read
                        }));
                    
                    
                    // trace log for performance monitoring
                    try
                    {
                        InTouchApplicationLog.WriteTraceEntry(string.Format("Finished loading {0} contacts included in \"{1}\""
                            , _IncludedContactIds.Count, Name)
                            , LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Loading, System.Diagnostics.EventLogEntryType.Information);
                    }
                    catch { }
                    
                }
            );

            // When the work item cannot be queued, the same load runs inline, but no Changed
            // notification is raised on this path.
            if (!queued_thread_success)
            {
                // fall back to synchronous load (which will block the subclass constructor until done)
                _IncludedContactIds.Load();
                _isLoaded = true;
                _loadingWaitHandle.Set();

                // trace log for performance monitoring
                try
                {
                    InTouchApplicationLog.WriteEntry(string.Format("Async load failed. Finished loading {0} contacts sychronously included in \"{1}\""
                        , _IncludedContactIds.Count, Name)
                        , LogDetailLevel.Normal, InTouchLogCategory.Contacts, InTouchEventIdOperation.Loading, System.Diagnostics.EventLogEntryType.Warning);
                }
                catch { }
            }
        }
        
        /// <summary>
        /// A callback for a loaded included contact-id collection container
        /// </summary>
        /// <remarks>
        /// this needs an empty stub so that it is never null
        /// </remarks>
        protected virtual void _handleIncludedContactIdsLoaded(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// create a directory that is populated from idSet information that is persisted in user storage
        /// </summary>
        /// <param name="parent_service">the service that owns the directory</param>
        public ContactDirectoryBase(IThirdPartyService parent_service)
        {
            // Constructor calls virtual members such as Name and UniqueNonLocalizedName_NoSpaces,
            // which run in the subclass before its own constructor body.
            Constructor(parent_service);
        }

        #endregion

        /// <summary>
        /// Leaves every field unset; a subclass using this must call Constructor itself before the
        /// directory is used.
        /// </summary>
        protected ContactDirectoryBase()
        {
          
        }

        /// <summary>
        /// A serialiser that allows a contact directory to record diagnostic state such as its name and save and load times
        /// </summary>
        private class XmlDataFileMetaData : IXmlDataFileSection
        {   
            private readonly XmlDataFile _parentXmlDataFile;
            private readonly ContactDirectoryBase _directory;
            DateTime _lastLoaded = DateTime.MinValue;
            /// <summary>
            /// Errors while writing the diagnostics are swallowed so the section still saves,
            /// possibly with fewer child elements.
            /// </summary>
            XmlElement IXmlDataFileSection.SaveToXML(XmlDocument OwnerDocument)
            {
                XmlElement retval = OwnerDocument.CreateElement(SectionTag);
                try
                {
                    // set the directory name as a diagnostic
                    XmlElement diagnosticElement = OwnerDocument.CreateElement("name");
                    diagnosticElement.InnerText = _directory.Name;
                    retval.AppendChild(diagnosticElement); 
                    
                    // set the time of save as a diagnostic
                    diagnosticElement = OwnerDocument.CreateElement("saved");
                    diagnosticElement.InnerText = DateTime.Now.ToString("hh:mm:ss.fff d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    retval.AppendChild(diagnosticElement); 
                    
                    // set the time of load as a diagnostic
                    diagnosticElement = OwnerDocument.CreateElement("loaded");
                    // MinValue marks that no load has happened yet, written as a dash.
                    if (DateTime.MinValue == _lastLoaded)
                    {
                        diagnosticElement.InnerText = "-";
                    }
                    else
                    {
                        diagnosticElement.InnerText = _lastLoaded.ToString("hh:mm:ss.fff d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    retval.AppendChild(diagnosticElement); 
                }
                catch {}
                return retval;
            }
            void IXmlDataFileSection.LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement)
            {
                // Only the time of load is kept; the saved name and times in the element are not
                // read back.
                _lastLoaded = DateTime.Now;
            }
            public string SectionTag
            {
                get { return "metadata"; }
            }
            public XmlDataFileMetaData(XmlDataFile parentXmlDataFile, ContactDirectoryBase directory)
            {
                if (parentXmlDataFile == null)
                {
                    throw new ArgumentNullException("parentXmlDataFile");
                }
                if (directory == null)
                {
                    throw new ArgumentNullException("directory");
                }
                _directory = directory;
                _parentXmlDataFile = parentXmlDataFile;
                // Registering in the constructor is what makes the file call SaveToXML and
                // LoadFromXML for this section.
                _parentXmlDataFile.RegisterSection(this);
            }
        }
        
    }
    
    /// <summary>
    /// Declares that a request to change the contact filter or sort term failed, such as not being able to contact an external service
    /// </summary>
    public class ContactDirectorySearchFailedArgs : EventArgs
    {
        /// <summary>
        /// Which directory the request was for
        /// </summary>
        private IContactDirectory _directory;
        
        /// <summary>
        /// Gets the directory that the search was for
        /// </summary>
        public IContactDirectory Directory
        {
            get { return _directory; }
        }

        /// <summary>
        /// Which search term the failure is related to
        /// </summary>
        private string _searchString;
        
        /// <summary>
        /// Gets the search string the failure is for
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
        }

        /// <summary>
        /// Which diagnostic is to be returned
        /// </summary>
        private string _messageLocalizationID;
        
        /// <summary>
        /// Gets the localization id of the failure message
        /// </summary>
        public string MessageLocalizationID
        {
            get { return _messageLocalizationID; }
        }


        /// <summary>
        /// the constructor to populate the arguments
        /// </summary>
        /// <param name="directory">the directory that the reason relates to</param>
        /// <param name="search_string">the search condition that was attempted</param>
        /// <param name="message_localization_id">the reason why it failed</param>
        public ContactDirectorySearchFailedArgs(IContactDirectory directory, string search_string, string message_localization_id)
        {
            if (directory == null)
            {
                throw new ArgumentNullException();
            }
            // Empty or null search strings and message ids are rejected, so a failure can never be
            // reported for an empty search.
            if (string.IsNullOrEmpty(search_string))
            {
                throw new ArgumentException();
            }
            if (string.IsNullOrEmpty(message_localization_id))
            {
                throw new ArgumentException();
            }
            _directory = directory;
            _searchString = search_string;
            _messageLocalizationID = message_localization_id;
        }
    }
}
