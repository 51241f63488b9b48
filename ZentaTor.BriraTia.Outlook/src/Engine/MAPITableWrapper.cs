/*
 * Presents a MAPI table as a cursor over a windowed row buffer, with search and change
 * notifications. Callers construct it with a contents table and a main-thread dispatcher, call
 * Initialise once with the columns to read, then move with MoveTo or MoveNext and read the row
 * through Current. Rows are fetched in batches of up to BATCH_SIZE into _current, and Position is
 * the batch's start index plus the offset inside it. Search and table-modified notifications both
 * re-run _doSearch under _tableLock, which restricts the table, refreshes the row count and
 * reloads the first batch. Events reach subscribers through the dispatcher.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.LogUtils;
using MAPI33;
using MAPI33.MapiNotifications;
using MAPI33.MapiRestrictions;
using MAPI33.MapiTypes;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    #region MAPI wrapper

    public abstract class MAPITableWrapper : IDisposable
    {
        const int BOOKMARK_BEGINNING = 0;
        const int BOOKMARK_CURRENT = 1;
        const int BOOKMARK_END = 2;


        /// <summary>
        /// Rows fetched per QueryRows call. It also sets how far back MoveTo reloads when stepping
        /// to the row just before the buffer.
        /// </summary>
        const int BATCH_SIZE = 500;

        /// <summary>Columns the service reads from the stores table and from the rows: the entry id, the
        /// default-store flag, and the folder row's long-term entry id (its column 20).</summary>
        public const Tags PR_ENTRYID = Tags.PR_ENTRYID;
        public const Tags PR_DEFAULT_STORE = Tags.PR_DEFAULT_STORE;
        public const Tags PR_CONTAINER_ENTRYID = Tags.PR_LONGTERM_ENTRYID_FROM_TABLE;

        private bool _disposed = false;
        /// <summary>
        /// Set only after Initialise succeeds, and cleared again by Dispose.
        /// </summary>
        private bool _initialised = false;

        MAPI33.IMAPITable _contentsTable;

        /// <summary>
        /// Row count of the table under its current restriction, refreshed by each _doSearch and
        /// used to bound _readFromTable.
        /// </summary>
        private int _count = 0;

        private MAPI33.Tags[] _tags = new MAPI33.Tags[0];

        private string _foldername;
        /// <summary>
        /// Set while Invalidate runs, so a notification arriving during a refresh does not start a
        /// nested one.
        /// </summary>
        private bool _invalidating = false;
        /// <summary>
        /// Held while the buffer, count and position change or are read, so a refresh from a
        /// change notification does not interleave with the worker thread's reads.
        /// </summary>
        private readonly object _tableLock = new object();

        /// <summary>
        /// To make threading easier, all results are produced in the main thread,
        /// though they may not, usually, be produced on a main thread callback.
        /// </summary>
        System.Windows.Threading.Dispatcher _mainThreadDispatcher;

        /// <summary>
        /// The search text last applied. Invalidate re-runs it and Search compares against it to
        /// skip repeats. It starts empty, matching the unrestricted table.
        /// </summary>
        string _currentSearch = "";
        /// <summary>
        /// True while the table has no restriction. This lets _doSearch skip a Restrict call that
        /// would only clear a restriction that is not there.
        /// </summary>
        bool _lastRestrictionWasNull = true;

        #region ABSTRACT METHODS

        protected abstract bool _getCanCreateContacts();

        protected abstract MAPI33.ENTRYID _getEntryID();

        protected abstract void DoDispose();

        protected abstract MAPI33.MapiRestrictions.Restriction _getFullUnfilteredRestriction();

        protected abstract MAPI33.MapiRestrictions.Restriction _getBasicUnfilteredRestriction();


        protected abstract MAPI33.MapiRestrictions.Restriction _getSearchRestriction(string search_value);

        #endregion

        public string FolderName
        {
            get
            {
                return _getFolderName();
            }
        }

        protected virtual string _getFolderName()
        {
            return _foldername;
        }

        /// <summary>
        /// A dispatcher instance that refers to the main thread on which this object
        /// was created. This dispatcher will be used to call back to clients regarding
        /// the results of operations.
        /// </summary>
        protected System.Windows.Threading.Dispatcher MainThreadDispatcher
        {
            get
            {
                return _mainThreadDispatcher;
            }
        }

        internal Tags[] Columns
        {
            get
            {
                return _tags;
            }
        }

        /// <summary>
        /// Offset of the current row inside the buffer, or -1 when there is no current row.
        /// </summary>
        private int _internal_position = -1;

        /// <summary>
        /// The finaliser only logs a warning when Dispose was never called; it releases nothing.
        /// </summary>
        ~MAPITableWrapper()
        {
            if (!_disposed)
            {
                InTouchApplicationLog.WriteTraceEntry(
                    "Folder has not been disposed of.", LogDetailLevel.Debug, InTouchLogCategory.Outlook,
                    InTouchEventIdOperation.Uninitialise, EventLogEntryType.Warning);
            }
        }

        #region TAG AND TAG TYPE MANIPULATION METHODS

        public MAPI33.ENTRYID EntryID
        {
            get
            {
                return _getEntryID();
            }
        }

        public bool Initialised
        {
            get { return _initialised; }
        }

        public bool CanCreateContacts
        {
            get
            {
                return _getCanCreateContacts();
            }
        }

        public int Count
        {
            get
            {
                if (!Initialised)
                {
                    throw new NotSupportedException("Must call initialise() before Count is available");
                }
                return _count;
            }
        }

        protected bool _tagIsType(Tags tag, TagTypes tag_type)
        {
            // MAPI property tags keep the property type in their low 16 bits, so the mask isolates
            // it for the comparison.
            TagTypes actualType = (TagTypes)(((uint)tag) & 0xFFFF);
            return actualType == tag_type;
        }

        #endregion

        #region SEARCHING

        public bool Search(string search_value)
        {
            lock (_tableLock)
            {
                // Repeating the current search does nothing and returns false. Because
                // _currentSearch starts empty, Search("") right after Initialise also returns
                // false.
                if (_currentSearch != search_value)
                {
                    _currentSearch = search_value;
                    return _doSearch(search_value);
                }

                return false;
            }
        }

        /// <summary>
        /// Search the table.
        /// </summary>
        /// <param name="search_value"></param>
        /// <returns>True if the search had an effect.</returns>
        private bool _doSearch(string search_value)
        {
            bool successful = false;

            bool isSearch = !string.IsNullOrEmpty(search_value);

            MAPI33.MapiRestrictions.Restriction r = null;

            // A null or empty value means no restriction, which clears any earlier search.
            if (isSearch)
            {
                r = _getSearchRestriction(search_value);
            }

            MAPI33.MAPITable.FLAGS flags = MAPITable.FLAGS.TBL_ASYNC;

            MAPI33.Error err = Error.NoError;

            TimeSpan restrict_time = TimeSpan.Zero;
            // Restrict is skipped only when both the previous and the new restriction are null. In
            // every other case it runs, and a null restriction removes the previous one.
            if (!(_lastRestrictionWasNull && (r == null)))
            {
                DateTime restrict_start = DateTime.Now;
                err = _contentsTable.Restrict(r, flags);
                restrict_time = DateTime.Now - restrict_start;
            }

            _lastRestrictionWasNull = (r == null);
            
            if (err == Error.NoError)
            {
                // Refreshes _count, which _readFromTable uses as its upper bound.
                err = _contentsTable.GetRowCount( ref _count );

                // restrict_time stays zero when Restrict was skipped, so the logged time covers
                // the Restrict call alone.
                InTouchApplicationLog.WriteEntry(
                    string.Format("Search in {0} for \"{1}\" took {2} and returned {3} rows", _foldername, search_value, restrict_time, _count),
                     LogDetailLevel.Debug, InTouchLogCategory.Data, 
                     InTouchEventIdOperation.General, EventLogEntryType.Information);
                    
                //OK
                if (err != Error.NoError)
                {//Failed to get contents table or row count
                    SetCurrent(-1, 0, new Value[0, 0]);
                }
                
                // Reloads the first batch, positioned on row 0. With a count of zero,
                // _readFromTable empties the buffer and returns false, but this method still
                // returns true because the restriction step succeeded.
                _readFromTable(0, 0);
                successful = true;
            }
            else if (isSearch && ((uint)err) == ((uint)Error.TooComplex))
            {
                //BeMoreSpecific event            
                _onBeMoreSpecific(search_value);
            }

            // True only when Restrict succeeded or was skipped. A failure other than TooComplex on
            // a search just returns false.
            return successful;
        }

        /// <summary>
        /// Executes the BeMoreSpecific event.
        /// </summary>
        /// <param name="search_value"></param>
        private void _onBeMoreSpecific(string search_value)
        {
            string failed_search_string = search_value;//some implementations reset the _currentSearch member, so don't use that member here
            // BeginInvoke posts the handler call to the main thread and returns at once, so
            // subscribers run later and outside _tableLock.
            _mainThreadDispatcher.BeginInvoke(
                new ThreadStart(
                () =>
                {
                    // The handler is checked on the main thread when the posted call runs, not
                    // when it is queued.
                    if (BeMoreSpecific != null)
                    {
                        BeMoreSpecific(this, new SearchRestrictionFailedArgs(this, failed_search_string));
                    }
                })
            );
        }

        #endregion

        public virtual bool PresenceEligable()
        {
            return false;
        }


        public Value[] Current
        {
            get
            {
                lock (_tableLock)
                {
                    if (!Initialised)
                    {
                        throw new NotSupportedException("Must call initialise() before Current is available");
                    }

                    // Position is -1 after any failed read or empty result, which yields an empty
                    // array instead of an exception.
                    if (Position < 0)
                    {
                        return new Value[0];
                    }

                    // Copies the current row out of the shared buffer, so callers keep a stable
                    // array after later moves or refreshes.
                    Value[] result = new Value[_columncount];

                    for (int i = 0; i < _columncount; i++)
                    {
                        result[i] = _current[_internal_position, i];
                    }
                    return result;
                }
            }
        }

        public int Position
        {
            get
            {
                if (!Initialised)
                {
                    throw new NotSupportedException("Must call initialise() before Position is available");
                }
                // For a buffer starting at table row 500 with offset 3 this gives 503. After a
                // failed read it gives 0 + -1 = -1.
                return _internal_start_index + _internal_position;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // Errors while releasing the table are swallowed, so DoDispose and the state reset
                // still run.
                try
                {
                    // _connection is zero when Advise failed in the constructor, so Unadvise is
                    // attempted only for a real registration.
                    if (_connection != 0)
                    {
                        _contentsTable.Unadvise(_connection);
                    }
                    _contentsTable.Dispose();
                    _contentsTable = null;                    
                }
                catch {// Eat it.   
                }

                // Lets the subclass release what it owns once the table is gone.
                DoDispose();

                _disposed = true;
                _initialised = false;
            }
        }

        private void SetCurrent(int position, int start, Value[,] value)
        {
            _current = value;
            // Rows in the buffer equal total elements divided by column count: 500 rows of 20
            // columns give 10000 / 20 = 500. A zero column count gives zero rather than dividing
            // by zero.
            _internal_count = _columncount == 0 ? 0 : _current.Length / _columncount;
            _internal_position = position;
            _internal_start_index = start;
        }

        private void _onNotify(MAPI33.MapiNotifications.NOTIFICATION[] Notifications)
        {
            // Only table-modified events are acted on; other event types fall through the switch
            // unhandled.
            foreach (NOTIFICATION notification in Notifications)
            {
                switch (notification.EventType)
                {
                    case NOTIFICATION.EVENT.EVENT_TABLE_MODIFIED:
                        {
                            MAPI33.MapiNotifications.TableModified mod =
                                notification as MAPI33.MapiNotifications.TableModified;
                            if (mod != null)
                            {
                                switch (mod.TableEvent)
                                {
                                    // For a changed row, the row's first value is taken as its
                                    // entry id and passed to _Modified before the refresh.
                                    case MAPI33.MapiNotifications.TableModified.EventType.TABLE_ROW_MODIFIED:
                                        {
                                            //Allow implementations to handle the notification first.
                                            _Modified(ENTRYID.Create(mod.Row[0]));
                                        } break;
                                    default:
                                        { } break;
                                }
                            }
                            // Every table-modified event, whatever its kind, re-runs the current
                            // search and reloads from row 0.
                            Invalidate();
                        } break;
                }
            }

            return;
        }

        protected virtual void _Modified(ENTRYID entry_id)
        {
            //To be logged by sub classes
        }

        private void Invalidate()
        {
            // Re-entry is skipped rather than queued, so a change that arrives during a refresh
            // does not trigger another one.
            if (!_invalidating)
            {
                try
                {
                    _invalidating = true;

                    // The refresh runs under _tableLock, so a reader never sees the count and
                    // buffer half updated.
                    lock (_tableLock)
                    {
                        _doSearch( _currentSearch );
                    }
                    
                    // The handler is checked before posting and read again when the posted call
                    // runs on the main thread.
                    if (OnInvalidate != null)
                    {
                        _mainThreadDispatcher.BeginInvoke(
                            new ThreadStart(
                            () =>
                            {
                                OnInvalidate(this, EventArgs.Empty);
                            })
                        );
                    }
                }
                finally
                {
                    _invalidating = false;
                }
            }
        }

        public event EventHandler OnInvalidate = null;
        public event EventHandler<SearchRestrictionFailedArgs> BeMoreSpecific = null;

        public void Initialise(Tags[] tags)
        {
            if (_initialised)
            {
                throw new NotSupportedException("Don't initialise more than once!");
            }

            if (_disposed)
            {
                throw new NotSupportedException("Can't initialise after Dispose!");
            }

            // SetColumns runs synchronously, so the column count matches the table before any row
            // is read.
            Error err = _contentsTable.SetColumns(tags, MAPI33.MAPITable.FLAGS.SYNC);

            if (err == Error.NoError)
            {//All good
                _columncount = tags.Length;
            }            
            else // Couln't set columns error
            {
                // On failure the wrapper stays uninitialised. Count, Position, Current and MoveTo
                // keep throwing, and Initialise may be called again.
                SetCurrent(-1, 0, new Value[0, 0]);
                return;
            }

            //Sort the table
            SortOrderSet sos = new SortOrderSet(1);
            sos.Segments[0] = new SortOrder();
            sos.Segments[0].Tag = Tags.PR_DISPLAY_NAME;
            sos.Segments[0].Order = SortOrder.TYPE.ASC;

            // Rows are sorted by display name, ascending. A failed sort is only logged, and
            // initialisation continues.
            err = _contentsTable.SortTable(sos, MAPI33.MAPITable.FLAGS.SYNC);

            if (err != Error.NoError)
            {
                InTouchApplicationLog.WriteEntry(
                    string.Format("Unable to sort {0} on {1}: {2}", _foldername, sos.Segments[0].Tag, err),
                    LogDetailLevel.Debug, InTouchLogCategory.Data, 
                    InTouchEventIdOperation.None, EventLogEntryType.Warning);
            }

            _tags = tags;

            // Treats the table as unrestricted, so the empty search that follows skips Restrict
            // and only reads the count and the first batch.
            _lastRestrictionWasNull = true;
            lock (_tableLock)
            {
                _doSearch("");
            }

            _initialised = true;
        }

        public bool MoveNext()
        {
            // From Position -1 this asks for row 0, so the first MoveNext after an empty result
            // reads from the start.
            return MoveTo(Position + 1);
        }

        public bool MoveTo(int new_position)
        {
            lock (_tableLock)
            {
                if (!Initialised)
                {
                    throw new NotSupportedException("Can not move until initialised");
                }
            
                // Inside the buffer, a move only changes the offset and does not touch the table.
                if (_positionIsInBuffer(new_position))
                {
                    int seek = new_position - this.Position;                
                    _internal_position += seek;
                    return true;
                }

                int internal_seek;
                int internal_new_position = this.Position;

                // Stepping to the row just before the buffer reloads the previous batch and lands
                // on its last row. With the buffer at 500, moving to 499 seeks 0 with offset 499.
                // With the buffer at 200, the seek is -300, so it is clamped to 0 and the offset
                // becomes 499 - 300 = 199, which is again table row 199.
                if ((new_position == (_internal_start_index - 1)))//First record in batch.
                {
                    internal_seek = (_internal_start_index - BATCH_SIZE);
                    internal_new_position = BATCH_SIZE - 1;
                    if (internal_seek < 0)
                    {
                        internal_new_position = internal_new_position + internal_seek; 
                        internal_seek = 0;
                    }
                }            
                else
                {
                    // Any other jump starts a fresh batch at the requested row, with offset 0.
                    internal_seek = new_position;
                    internal_new_position = 0;
                }

                return _readFromTable(internal_seek, internal_new_position);
            }
        }

        private bool _readFromTable(int seek_to, int internal_new_position)
        {

            // Rows outside 0 to Count - 1 empty the buffer and return false. With _count at zero,
            // every read fails here.
            if ((seek_to >= _count) || (seek_to < 0))
            {
                SetCurrent(-1, 0, new Value[0, 0]);
                InTouchApplicationLog.WriteEntry(
                    string.Format(
                        "readFromTable({0}, {1}) called on \"{2}\". Count is {3}:\n{4}",
                        seek_to.ToString(),
                        internal_new_position.ToString(),
                        _getFolderName(),
                        _count.ToString(),
                        new StackTrace().ToString()
                ),
                 LogDetailLevel.Normal, InTouchLogCategory.Outlook,
                 InTouchEventIdOperation.General, EventLogEntryType.Warning);
                return false;
            }

            int result = 0;
            
            // The seek is absolute, counted from the first row of the restricted, sorted table.
            Error err = _contentsTable.SeekRow(MAPI33.MAPITable.SEEK.BEGINNING, seek_to, ref result);

            if (err != Error.NoError)
            {
                InTouchApplicationLog.WriteEntry(
                    string.Format(
                        "readFromTable({0}, {1}) called on \"{2}\". SeekRow returned {3}:\n{4}",
                        seek_to.ToString(),
                        internal_new_position.ToString(),
                        _getFolderName(),
                        err.ToString(),
                        new StackTrace().ToString()
                ),
                 LogDetailLevel.Normal, InTouchLogCategory.Outlook,
                 InTouchEventIdOperation.General, EventLogEntryType.Warning);                
                
                SetCurrent(-1, 0, new Value[0, 0]);

                return false;
            }

            Value[,] replacement;
            // Reads up to BATCH_SIZE rows from the seek point. Fewer rows come back near the end,
            // and SetCurrent sizes the buffer from what arrived.
            err = _contentsTable.QueryRows(BATCH_SIZE, MAPI33.MAPITable.FLAGS.BG_OK, out replacement);

            if (err == Error.NoError)
            {
                InTouchApplicationLog.WriteTraceEntry(
                     string.Format(
                     "readFromTable({0}, {1}) on \"{2}\":\n{3}",
                     seek_to.ToString(),
                     internal_new_position.ToString(),
                     _getFolderName(),
                     TableDataToString(this.Columns, replacement)),
                     LogDetailLevel.Debug, InTouchLogCategory.Outlook,
                    InTouchEventIdOperation.General, EventLogEntryType.Information);

                // After this, Position equals seek_to plus internal_new_position.
                SetCurrent(internal_new_position, seek_to, replacement);
                return true;
            }

            InTouchApplicationLog.WriteEntry(
             string.Format(
                "readFromTable({0}, {1}) called on \"{2}\". QueryRows returned {3}:\n{4}",
                seek_to.ToString(),
                internal_new_position.ToString(),
                _getFolderName(),
                err.ToString(),
                new StackTrace().ToString()
             ),
             LogDetailLevel.Normal, InTouchLogCategory.Outlook,            
             InTouchEventIdOperation.General, EventLogEntryType.Warning);

            // Every failure path leaves the same empty state: Position -1 and no buffered rows.
            SetCurrent(-1, 0, new Value[0, 0]);
            return false;
        }        


        /// <summary>
        /// Writes a header line of column tags, a separator, then one line per row with
        /// comma-and-tab separated values. Values that print as NotFound appear as "-". Formatting
        /// errors are appended to the text instead of being thrown.
        /// </summary>
        public static string TableDataToString(Tags[] columns, Value[,] data)
        {
            StringBuilder sb = new StringBuilder();
            try
            {

                bool first = true;
                foreach (Tags tag in columns)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(",\t");
                    }
                    sb.Append(tag);
                }
                sb.Append("\n=====\n");
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    for (int j = 0; j < data.GetLength(1); j++)
                    {
                        if (j > 0)
                        {
                            sb.Append(",\t");
                        }
                        string data_as_string = data[i, j].ToString();
                        if ("NotFound" == data_as_string)
                        {
                            data_as_string = "-";
                        }
                        sb.Append(data_as_string);
                    }
                    sb.Append("\n");
                }
            }
            catch( Exception e )
            {
                sb.Append("\nException formatting data: " + e);
            }
            return sb.ToString();
        }

        private int _internal_start_index;
        private int _columncount;
        private int _internal_count = 0;

        /// <summary>
        /// With the buffer starting at 500 and holding 500 rows, positions 500 through 999 count as
        /// buffered.
        /// </summary>
        private bool _positionIsInBuffer(int new_position)
        {
            return (_internal_start_index <= new_position) && (new_position < (_internal_start_index + _internal_count));
        }

        private MAPI33.MapiTypes.Value[,] _current;

        /// <summary>
        /// Advise connection id; zero means there is no registration to cancel.
        /// </summary>
        private uint _connection = 0;

        public MAPITableWrapper(MAPI33.IMAPITable contents_table, string foldername, System.Windows.Threading.Dispatcher main_thread_dispatcher)
        {
            if ((contents_table == null) || (main_thread_dispatcher == null))
            {
                throw new System.ArgumentNullException();
            }

            _mainThreadDispatcher = main_thread_dispatcher;
            
            _contentsTable = contents_table;
            _foldername = foldername;

            // Subscribes to table-modified events, so _onNotify can refresh the buffer when the
            // table changes.
            Error err = 
                _contentsTable.Advise(IMAPIAdviseSink.EventTypes.fnevTableModified, new WrapperAdviseSink(_onNotify), out _connection);
                
            if (err != Error.NoError)
            {
                // Failure is only logged. The wrapper still works but will not refresh on changes.
                _connection = 0;
                InTouchApplicationLog.WriteTraceEntry("Unable to register Advise Sink: " + err,
                        LogDetailLevel.Debug, InTouchLogCategory.Outlook, InTouchEventIdOperation.General,  EventLogEntryType.Warning);
            }
        }        
    }
    #endregion
}
