/*
 * Connects the application to Outlook through MAPI and the Outlook object model, turning
 * address-book entries and contact folders into OutlookIntermediateContact objects and mining
 * calendars for presence. Initialize starts one STA worker thread that logs on, opens message
 * stores and address-book containers, then runs work items from four priority queues until
 * UnInitialize or a fault stops it. Results return to the main thread through
 * MainThreadDispatcher.BeginInvoke, and contact changes are raised as events or buffered until
 * TriggerUpdates. A repeating timer queues at most one calendar-mining item at a time.
 * SetOutlookApp must be called before Initialize.
 */
namespace ZentaTor.BriraTia.Outlook.Service
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Runtime.InteropServices;
    using MAPI33;
    using MapiTypes = MAPI33.MapiTypes;
    using ZentaTor.BriraTia.Model.Error;
    using ZentaTor.BriraTia.Model.Contacts;
    using ZentaTor.BriraTia.Model.Services;
    using ZentaTor.BriraTia.LogUtils;
    using ZentaTor.BriraTia.Outlook.Contacts;
    using ZentaTor.BriraTia.Outlook.Engine;
    using ZentaTor.BriraTia.Outlook.Errors;
    using ZentaTor.BriraTia.Outlook.Service.Events;
    using ZentaTor.BriraTia.Outlook.CalendarMining;
    using ZentaTor.BriraTia.Outlook.Engine.WorkItems;
    using ZentaTor.BriraTia.Outlook.Contacts.Events;
    using ZentaTor.BriraTia.Utils.Collections;
    using ZentaTor.BriraTia.Outlook.Engine.Events;
    using ZentaTor.BriraTia.Outlook.Contacts.Presence;
    using ZentaTor.BriraTia.Utils.Timers;

    using System.Windows;
    using _AppointmentItem = global::Microsoft.Office.Interop.Outlook._AppointmentItem;
    using _ContactItem = global::Microsoft.Office.Interop.Outlook._ContactItem;
    using OlBusyStatus = global::Microsoft.Office.Interop.Outlook.OlBusyStatus;
    using OlItemType = global::Microsoft.Office.Interop.Outlook.OlItemType;
    using _Application = global::Microsoft.Office.Interop.Outlook._Application;
    using _MailItem = global::Microsoft.Office.Interop.Outlook._MailItem;
    using MailItem = global::Microsoft.Office.Interop.Outlook.MailItem;
    using NameSpace = global::Microsoft.Office.Interop.Outlook.NameSpace;
    using ContactItem = global::Microsoft.Office.Interop.Outlook.ContactItem;
    using MAPIFolder = global::Microsoft.Office.Interop.Outlook.MAPIFolder;
    using Items = global::Microsoft.Office.Interop.Outlook.Items;

    /// <summary>
    /// Implements the Outlook service on top of the third-party service base. As an ITimeoutable it
    /// is registered with MultiTimer while the worker runs, and each Timeout may queue a
    /// calendar-mining work item. Most MAPI work happens on the single worker thread, and many
    /// public methods only enqueue work. ShowContact, CreateEmail and NewContact instead call the
    /// Outlook object model directly on the caller's thread.
    /// </summary>
    internal class OutlookService : ThirdPartyServiceBase, IOutlookService, ITimeoutable
    {
        #region Fields
        #region WorkItemQueues
        /// <summary>
        /// The numeric values matter. GetHighestPriorityItem walks from Immediate up to Last with
        /// ++ and &lt;=, so the members must stay contiguous and ascending. A new priority also
        /// needs its own queue added in the constructor, because the queues are indexed without a
        /// lookup check.
        /// </summary>
        private enum QueuePriority
        {
            Immediate = 0,  //Must attempt next opportunity (some sort of user action)
            Sooner = 1,     //Must attempt soon (a user would notice the delay)
            Later = 2,      //Should attempt soon (a user would notice lots of delay)
            Last = 3,       //Should complete before app exit
        }

        /// <summary>
        /// Serves both as the mutex for _workItemQueues and as the Monitor object for Wait and
        /// PulseAll. Scheduling, clearing, termination and OnAPIStateChanged all pulse this same
        /// object, and that pulse is what wakes a worker blocked in GetHighestPriorityItem.
        /// </summary>
        private object _work_item_queue_critical_Section = new object();
        /// <summary>
        /// Maps each priority to its FIFO queue. Within one priority, items run in the order they
        /// were scheduled, and the deleted-contact handling depends on that order.
        /// </summary>
        private Dictionary<QueuePriority, Queue<IWorkItem>> _workItemQueues = new Dictionary<QueuePriority, Queue<IWorkItem>>();
        #endregion //WorkItemQueues

        /// <summary>
        /// Pause in milliseconds after each successfully completed item. A failing item skips the
        /// pause because the sleep sits inside the try after WorkDone.
        /// </summary>
        private const int cINTER_WORK_ITEM_SLEEP_TIME_MS = 1;
        private const int cMax_contact_rows_to_query = 100;
        private const int cMax_folder_rows_to_query = 100;
        /// <summary>
        /// Batch size used in two places. _QueueOpenContactsWorkItems splits id lists into work
        /// items of this size, and _OpenContactsWorkItem hands converted contacts to its callback
        /// in groups of this size.
        /// </summary>
        private const int cMax_contacts_to_report_at_once = 1000;

        /// <summary>
        /// Set to true by _requestWorkThreadTermination and by OnAPIStateChanged, and reset to
        /// false by Initialize before a new thread starts. The worker loop reads it only between
        /// items, never while an item is running.
        /// </summary>
        private bool _terminateWorkerThread;
        /// <summary>
        /// False until Initialize runs and false again once termination is requested. While it is
        /// false, _scheduleWorkItem discards every item, so calls such as CreateReminder made
        /// before Initialize or after UnInitialize have no effect.
        /// </summary>
        private bool _allowWorkItemScheduling;

        /// <summary>
        /// A non-null value means a worker is treated as running: Initialize refuses to start
        /// another, and UnInitialize requires one. It is cleared when the thread procedure ends and
        /// when OnAPIStateChanged sees Faulting.
        /// </summary>
        private System.Threading.Thread _workerThread;

        /// <summary>
        /// Period of the calendar-mining timer. It is five minutes unless MiningInterval is set
        /// before the worker registers the timer.
        /// </summary>
        private System.TimeSpan _MiningInterval = System.TimeSpan.FromMinutes(5);
        /// <summary>
        /// Session returned by LogonEx in _Logon. Every MAPI open, compare and identity call in
        /// this class goes through it, and _Logoff logs it off and nulls it.
        /// </summary>
        private IMAPISession _session;
        /// <summary>
        /// Address book opened from the session. _OpenAddressBooks reads its search path, and the
        /// calendar-folder lookup for mined contacts receives it.
        /// </summary>
        private IAddrBook _addressBook;
        /// <summary>
        /// Address-book container wrapper built in _OpenAddressBooks. Include hands it to an
        /// OpenAddressbookContactsWorkItem for every table that is not a folder wrapper.
        /// </summary>
        private ABContainerWrapper _gal;
        /// <summary>
        /// Entry ids of the contacts the service knows about. IsPresenceEligible tests membership
        /// here, so a contact can be registered for calendar mining only after its id has been
        /// added, for example by _OpenAddressBookContacts or _AddContact.
        /// </summary>
        private MonitorableList<ENTRYID> _contacts = new MonitorableList<ENTRYID>();

        /// <summary>
        /// Every wrapper that exposes contacts: folder wrappers from message stores and the
        /// address-book container. ContactTables returns a copy of this list, and _Logoff disposes
        /// each entry.
        /// </summary>
        private List<MAPITableWrapper> _contactTables = new List<MAPITableWrapper>();
        /// <summary>
        /// Wrapped message stores opened during logon, with the default store first. _getStoreByID
        /// searches this list to attach address-book folders to their store.
        /// </summary>
        private List<OutlookMessageStoreWrapper> _stores = new List<OutlookMessageStoreWrapper>();
        /// <summary>
        /// Change batches that could not be raised because no handler was attached, the service was
        /// not Operating, or the batch was Supressed. TriggerUpdates replays and clears them, and
        /// UnInitialize discards them.
        /// </summary>
        private List<OutlookContactChangeEventArgs> _missedUpdates = new List<OutlookContactChangeEventArgs>();

        /// <summary>
        /// The key set is the list of contacts being mined for presence. Each value keeps the last
        /// computed presence and a calendar folder, which the miner opens on first use when it is
        /// still null.
        /// </summary>
        private Dictionary<ENTRYID, PresenceCalendarPair> _calendarFolders = new Dictionary<ENTRYID,PresenceCalendarPair>();
        /// <summary>
        /// Folders taken out of _calendarFolders on other threads wait here until _DisposeOfFolders
        /// releases them on the worker thread.
        /// </summary>
        private List<IMAPIFolder> _calendarFoldersToDispose = new List<IMAPIFolder>();

        /// <summary>
        /// Calendar folder of the default message store. _MineCalendars reads it for the current
        /// user's presence, and _Logoff disposes it.
        /// </summary>
        private IMAPIFolder _currentUserCalendarFolder;

        /// <summary>
        /// Outlook application object supplied through SetOutlookApp. Initialize refuses to run
        /// without it. It supplies the MAPI namespace, creates appointment and mail items, and
        /// reports the application version.
        /// </summary>
        private _Application _Outlook;
        /// <summary>
        /// MAPI namespace obtained in Initialize and cleared in UnInitialize. Store wrappers
        /// receive it, and ShowContact and NewContact look items up through it.
        /// </summary>
        private NameSpace _NameSpace;

        /// <summary>
        /// Guards _currentUser and _currentUserCalendarFolder between the worker, which replaces
        /// them, and GetCurrentUser called on other threads.
        /// </summary>
        private object _currentUserLock = new object();
        private OutlookIntermediateContact _currentUser;

        /// <summary>
        /// Guards _is_calendar_mine_scheduled, which Timeout sets and _ClearMinerScheduled resets.
        /// </summary>
        private object _calendar_mine_lock = new object();

        private bool _is_calendar_mine_scheduled;
        #endregion //Fields

        #region Work Item Queue Management
        /// <summary>
        /// Empties the Work Item queues. Any waiting items not already scheduled get cancelled.
        /// </summary>
        private void _clearWorkItemQueue()
        {
            // Every item still queued gets WorkCancelled so its owner can react. The pulse then
            // wakes any waiter so it can re-check state.
            lock (_work_item_queue_critical_Section)
            {
                IWorkItem work_item = null;
                
                foreach (Queue<IWorkItem> work_item_queue in _workItemQueues.Values)
                {
                    while (work_item_queue.Count > 0)
                    {
                        work_item = work_item_queue.Dequeue();
                        // WorkCancelled runs while the queue lock is held. Any handler it calls
                        // therefore blocks other threads that try to schedule or dequeue until the
                        // whole drain has finished.
                        work_item.WorkCancelled();
                    }
                }

                System.Threading.Monitor.PulseAll(_work_item_queue_critical_Section);                
            }
        }
        
        /// <summary>
        /// Schedules the work item to be executed, in the queue of the given priority
        /// </summary>
        /// <param name="work_item">The work item to be executed</param>
        /// <exception cref="PhoneStarModelException">Argument work_item cannot be null</exception>
        private void _scheduleWorkItem(IWorkItem work_item, QueuePriority priority)
        {
            // When scheduling is disabled, items are dropped silently and WorkCancelled is never
            // called on them. The null check happens only while scheduling is allowed.
            if (this._allowWorkItemScheduling)
            {
                if (work_item != null)
                {
                    lock (_work_item_queue_critical_Section)
                    {
                        // Indexing throws KeyNotFoundException for a priority whose queue was not
                        // created in the constructor.
                        _workItemQueues[priority].Enqueue(work_item);
                        // The only Monitor.Wait on this object is in GetHighestPriorityItem. The
                        // pulse therefore lets the worker pick the new item up at once instead of
                        // staying blocked.
                        System.Threading.Monitor.PulseAll(_work_item_queue_critical_Section);
                    }
                }
                else
                {
                    throw new PhoneStarModelException("null reference was passed!");
                }
            }
        }

        /// <summary>
        /// Stops the worker by flagging it to exit and waking it, and optionally blocks until it
        /// has finished. When the caller does not wait, it returns while the current item may still
        /// be running.
        /// </summary>
        private void _requestWorkThreadTermination(bool wait_for_termination)
        {
            // The field is copied first because the worker sets _workerThread to null as it exits.
            // The local copy still lets Join target the thread.
            Thread worker = _workerThread;
            lock (_work_item_queue_critical_Section)
            {
                // Both flags are set inside the lock before the pulse. A waiting worker then sees
                // them as soon as it wakes, and no new item can slip in after shutdown starts.
                this._allowWorkItemScheduling = false;
                this._terminateWorkerThread = true;
                System.Threading.Monitor.PulseAll(_work_item_queue_critical_Section);
            }

            if (wait_for_termination)
            {
                // Join blocks the caller until _workerThreadProc has logged off and returned.
                worker.Join();
            }
        }

        /// <summary>
        /// Runs on the worker thread for its whole life. A null item means the worker was woken
        /// with nothing to do, so the loop simply re-checks the termination flag and asks again.
        /// </summary>
        private void _doWorkerThreadLoop()
        {
            // The flag is checked only between items. Termination therefore waits for the current
            // item to finish, or for the pulse that wakes GetHighestPriorityItem.
            while (!this._terminateWorkerThread)
            {
                IWorkItem work_item = null;
                work_item = GetHighestPriorityItem();

                if (work_item != null)
                {
                    try
                    {
                        // WorkDone is called only when Work returns normally. An exception from
                        // either call leads to WorkDoneWithError instead.
                        work_item.Work();
                        work_item.WorkDone();

                        // Keeping a 1 ms pause between items lets other threads run between
                        // back-to-back COM and MAPI calls.
                        System.Threading.Thread.Sleep(cINTER_WORK_ITEM_SLEEP_TIME_MS);
                    }
                    catch (Exception exception)
                    {
                        // Exceptions of other types are wrapped with the original as the inner
                        // exception, so WorkDoneWithError always receives a
                        // PhoneStarModelException.
                        PhoneStarModelException phoneStarModelException = exception as PhoneStarModelException;
                        if (null == phoneStarModelException)
                        {
                            phoneStarModelException = new PhoneStarModelException(exception.Message, exception);
                        }
                        // If this call itself throws, the exception leaves the loop and reaches
                        // the catch in _workerThreadProc, which puts the service into the Faulting
                        // state.
                        work_item.WorkDoneWithError(phoneStarModelException);
                        try
                        {
                            // Failures are reported to the main thread as an ErrorOccurred event
                            // with empty arguments, and the loop then goes on with the next item.
                            // One failing item does not stop the worker.
                            MainThreadDispatcher.BeginInvoke((System.Threading.ThreadStart)delegate()
                            {
                                // The handler field is checked when the delegate runs on the main
                                // thread, not when it was queued.
                                if (this.ErrorOccurred != null)
                                {
                                    ErrorOccurred(this, EventArgs.Empty);
                                }
                            });
                        }
                        catch (Exception exc)
                        {
                            ApplicationLog<OutlookLogCategories>.WriteEntry("Exception in Outlook Worker Thread while invoking Error Notification in Main Thread: " + exc.ToString(), LogDetailLevel.Minimal,
                                OutlookLogCategories.CAT_ERROR, OutlookLogEventIDs.GeneralFailure, EventLogEntryType.Error);
                        }
                    }
                }
            }
        }

        //This method will get the next available work item in the queue, i.e. we need to perform the higher priority
        //queues first, then the lower ones
        private IWorkItem GetHighestPriorityItem()
        {
            // All queue access is under this one lock. Schedule, clear and terminate pulse the
            // same object, so the worker's Wait can be woken by any of them.
            lock (_work_item_queue_critical_Section)
            {
                // Higher priorities always win. For example, with one Immediate item and three
                // Later items queued, the Immediate item is returned first, and Later items run
                // only once the Immediate and Sooner queues are empty.
                for (QueuePriority priority = QueuePriority.Immediate; priority <= QueuePriority.Last; priority++)
                {
                    Queue<IWorkItem> work_item_queue = _workItemQueues[priority];
                    if (work_item_queue.Count > 0)
                    {
                        return work_item_queue.Dequeue();
                    }
                }

                //If there were no work items then just wait for more work items to become available
                Monitor.Wait(_work_item_queue_critical_Section);
            }
            // Reached only after Wait returns, which happens on a new item, a clear or a
            // termination request. The caller loops and asks again.
            return null;
        }
        #endregion //Work Item Queue Management

        #region Worker Thread Main body



        //The worker thread procedure
        private void _workerThreadProc()
        {
            try
            {
                // A failure anywhere in logon, including opening stores and address books, jumps
                // to the catch below. The worker then never enters its loop, and the finally still
                // logs off.
                this._Logon();
                // Operating is set only after logon has finished. Contact changes passed to
                // RaiseOutlookContactChangeEvent while the state is not yet Operating are buffered
                // in _missedUpdates.
                this.APIState = ServiceAPIState.Operating;
                this.Status = ServiceAvailabilityStatus.Available;
                
                // The calendar-mining timer is registered only after a successful logon and
                // removed once the loop ends. The interval is read once here, so later changes to
                // MiningInterval do not reschedule it.
                MultiTimer.Instance.ScheduleObject(this, new TimerCounter((int)_MiningInterval.TotalMilliseconds));
                this._doWorkerThreadLoop();
                MultiTimer.Instance.UnScheduleObject(this);
                
                // Anything still queued after the loop exits is cancelled before logoff releases
                // the MAPI objects those items would use.
                this._clearWorkItemQueue();
            }

            catch (ThreadAbortException)
            {
                // The runtime re-raises ThreadAbortException at the end of this catch. The finally
                // below still runs, but the statement after it does not.
                this.APIState = ServiceAPIState.Faulting;
            }
            catch (Exception exception)
            {
                // Any other exception is logged, and the service is marked Faulting before logoff.
                ApplicationLog<OutlookLogCategories>.WriteEntry("Exception in Outlook Worker Thread: " + exception.ToString(), LogDetailLevel.Minimal,
                    OutlookLogCategories.CAT_ERROR, OutlookLogEventIDs.GeneralFailure, EventLogEntryType.Error);
                this.APIState = ServiceAPIState.Faulting;
            }
            finally
            {
                try
                {
                    // Logoff sits in the finally, so MAPI objects are released on every exit path:
                    // normal termination, a logon failure or an error escaping the loop.
                    _Logoff();
                }
                catch (Exception e)
                {
                    ApplicationLog<OutlookLogCategories>.WriteEntry("Unhandled exception while logging off from Outlook: " + e, LogDetailLevel.Minimal,
                        OutlookLogCategories.CAT_ERROR, 0, EventLogEntryType.Error);
                    this.APIState = ServiceAPIState.Faulting;
                }
                // Faulted and Unavailable are set on every exit, including an ordinary shutdown
                // through UnInitialize.
                this.APIState = ServiceAPIState.Faulted;
                this.Status = ServiceAvailabilityStatus.Unavailable;
            }

            // Clearing the field lets a later Initialize start a fresh worker.
            this._workerThread = null;
        }

        //Logon to Outlook
        private void _Logon()
        {
            // The steps run in a fixed order: MAPI initialisation, session logon, address book,
            // current user, message stores, then address-book containers. Each fatal MAPI failure
            // throws an OutlookPhoneStarModelException carrying the error code.
            MAPI33.Error err;

            // Initialise MAPI connection
            err = MAPI33.MAPI.Initialize(new MAPI33.MAPIINIT() { Flag = MAPIINIT.FLAGS.None });
            if (err != MAPI33.Error.Success)
            {
                throw new OutlookPhoneStarModelException("Could not Initialize MAPI.", err);
            }

            // Open connection to Outlook
            err =  MAPI33.MAPI.LogonEx(IntPtr.Zero, null, null, MAPI33.MAPI.FLAGS.None, ref this._session);
            // LogonEx is called with no window handle, profile name or password and no flags. Any
            // result other than success stops logon.
            if( err != MAPI33.Error.Success ) 
            {
                throw new OutlookPhoneStarModelException("Could not connect to Outlook.", err);
            }

            //Open access to the Outlook Address Book
            err = this._session.OpenAddressBook(IntPtr.Zero, Guid.Empty, MAPISession.FLAGS.None, ref this._addressBook);
            if (err != MAPI33.Error.Success)
            {
                // Only this one code is treated as non-fatal. It is logged as a warning and logon
                // carries on with whatever address book was returned. Any other failure aborts
                // logon.
                if (Error.S_ERRORSRETURNED == err)
                {
                    MAPIERROR mError;
                    if (this._session.GetLastError(err, out mError) == Error.Success)
                    {
                        // Builds a multi-line report of the MAPIERROR fields, one labelled line
                        // per field, for the warning entry.
                        StringBuilder b = new StringBuilder("\n");
                        b.AppendFormat("Component:       {0}\n", mError.Component);
                        b.AppendFormat("Context:         {0}\n", mError.Context);
                        b.AppendFormat("Error:           {0}\n", mError.Error);
                        b.AppendFormat("Low Level Error: {0}\n", mError.LowLevelError);
                        b.AppendFormat("Version:         {0}\n", mError.Version);
                        InTouchApplicationLog.WriteEntry("OpenAddressBook returned errors: " + b.ToString(), LogDetailLevel.Minimal,
                            InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry("OpenAddressBook returned errors but Outlook is unable to tell us what.", LogDetailLevel.Minimal,
                            InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                    }
                }
                else
                {
                    throw new OutlookPhoneStarModelException("Could not connect to Outlook Address Book.", err);
                }
            }

            //Precache global address list etc.
            this._GetCurrentUser(null);
            // Message stores must be open before the address books, because _OpenAddressBooks
            // finds the store for each folder row by searching _stores.
            this._OpenMessageStores(null);
            this._OpenAddressBooks(null);

        }

        //Logoff from Outlook
        private void _Logoff()
        {
            // Releases objects in dependency order. The contact tables and container wrapper go
            // first, then calendar folders and queued folders, the contact id list, the current
            // user and its calendar, the stores and the address book. The session goes last.
            try
            {
                //Contacts Tables
                lock (this._contactTables)
                {
                    // Each wrapper is disposed under the table lock, and ContactTables takes the
                    // same lock, so a copy is never made from a half-cleared list.
                    foreach (MAPITableWrapper wrapper in this._contactTables)
                    {
                        wrapper.Dispose();
                    }
                    this._contactTables.Clear();
                }
                if (null != this._gal)
                {
                    this._gal.Dispose();
                    this._gal = null;
                }

                // Folders held by registered mining contacts are disposed here directly, and the
                // registrations themselves are dropped as well.
                lock (this._calendarFolders)
                {
                    foreach (PresenceCalendarPair calendarFolderPair in this._calendarFolders.Values)
                    {
                        if (null != calendarFolderPair.CalendarFolder)
                        {
                            calendarFolderPair.CalendarFolder.Dispose();
                        }
                    }
                    this._calendarFolders.Clear();
                }
                // Runs the same disposal as the queued work item, synchronously on this thread, so
                // folders still waiting for release are not left behind.
                this._DisposeOfFolders(null);

                //Contacts List
                lock (this._contacts)
                {
                    // After this, IsPresenceEligible returns false for every id until contacts are
                    // loaded again.
                    this._contacts.Clear();
                }

                //Current User
                lock (this._currentUserLock)
                {
                    // With the user cleared, GetCurrentUser returns null after logoff.
                    this._currentUser = null;
                    if (null != this._currentUserCalendarFolder)
                    {
                        this._currentUserCalendarFolder.Dispose();
                    }
                    this._currentUserCalendarFolder = null;
                }

                //Offline Access
                lock (this._stores)
                {
                    foreach (OutlookMessageStoreWrapper store in this._stores)
                    {
                        store.Dispose();
                    }
                    this._stores.Clear();
                }

                if (null != this._addressBook)
                {
                    this._addressBook.Dispose();
                }

                if (null != this._session)
                {
                    // The session is logged off before its wrapper object is disposed.
                    this._session.Logoff(IntPtr.Zero, MAPISession.FLAGS.None);
                    this._session.Dispose();
                }
            }
            catch (Exception e)
            {
                // A failure in any step is logged once, and the steps after it are skipped. The
                // finally block still clears the store list and the session and address-book
                // fields.
                ApplicationLog<OutlookLogCategories>.WriteEntry("Error in OutlookService._Logoff: " + e.ToString(), LogDetailLevel.Minimal, OutlookLogCategories.CAT_ERROR, OutlookLogEventIDs.GeneralFailure, EventLogEntryType.Error);
            }
            finally
            {
                // The finally block runs even when a dispose above throws, so the session and
                // address book fields are always nulled and cannot be reused after logoff.
                if (null != this._stores)
                {
                    this._stores.Clear();
                }
                this._addressBook = null;
                this._session = null;
            }
        }

        #region Cache Management
        /// <summary>
        /// Builds a path under the current user's roaming application data folder by plain string
        /// concatenation with backslash separators.
        /// </summary>
        private string CacheFilename
        {
            get
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Minotra\\InTouch\\outlook_cached_ids.xml";
            }
        }

        /// <summary>
        /// Opens every message store listed in the session's store table. Each store is wrapped
        /// with callbacks that turn folder change notifications into Later work items. A store that
        /// fails to open or to return properties is logged and skipped. An unexpected exception
        /// type aborts the method, and during logon it aborts the whole logon.
        /// </summary>
        private void _OpenMessageStores(IWorkItem workitem)
        {
            IMAPITable table;
            // A failure to get the store table is fatal for logon.
            MAPI33.Error err = this._session.GetMsgStoresTable(MAPISession.FLAGS.None, out table);
            if( err != Error.Success ) 
            {
                throw new OutlookPhoneStarModelException("Unable to open message stores table", err);
            }

            // The using block releases the table on every path, including the throws below.
            using (table)
            {
                // Exactly two columns are set: index 0 is the entry id and index 1 the
                // default-store flag. The row parsing below reads them by these positions.
                err = table.SetColumns(new MAPI33.Tags[] {MAPITableWrapper.PR_ENTRYID,MAPITableWrapper.PR_DEFAULT_STORE}, MAPITable.FLAGS.None);
                if (err != Error.Success)
                {
                    throw new OutlookPhoneStarModelException("Unable to set columns on message stores table", err);
                }

                // The table is sorted descending on the default-store flag so the default store
                // comes first. It is then opened and added before the others.
                SortOrderSet orderSet = new SortOrderSet(1);
                orderSet.Segments[0] = new SortOrder();
                orderSet.Segments[0].Tag = MAPITableWrapper.PR_DEFAULT_STORE;
                orderSet.Segments[0].Order = SortOrder.TYPE.DESCENDING;

                err = table.SortTable(orderSet, MAPITable.FLAGS.None);
                if (err != Error.Success)
                {
                    throw new OutlookPhoneStarModelException("Unable to sort message stores table", err);
                }

                int rowsPosition = 0;
                // Rewinds to the first row. The returned position is not used.
                table.SeekRow(MAPITable.SEEK.BEGINNING, 0, ref rowsPosition);

                // Seeded with the largest value so the loop body runs at least once.
                int rowsRemaining = Int32.MaxValue;
                MAPI33.MapiTypes.Value[,] pRows;
                // The loop runs until QueryRows fails or returns an empty batch. Rows are fetched
                // 10 at a time.
                while (err == Error.Success && 0 < rowsRemaining)
                {
                    // Asks for up to ten rows per call. An empty result marks the end of the
                    // table.
                    err = table.QueryRows(10, MAPITable.FLAGS.None, out pRows);
                    if (err == Error.Success)
                    {
                        InTouchApplicationLog.WriteTraceEntry(
                            new StringBuilder("OpenMessageStores() QueryRows:\n").Append(
                                MAPITableWrapper.TableDataToString(
                                    new MAPI33.Tags[] { MAPITableWrapper.PR_ENTRYID, MAPITableWrapper.PR_DEFAULT_STORE }, pRows)
                                ).ToString(),
                            LogDetailLevel.VeryVerbose,
                            InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Information);
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry(
                            "OpenMessageStores() called. QueryRows returned " + err + ":\n" + new StackTrace().ToString(),
                            LogDetailLevel.Minimal,
                            InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Warning);
                    }

                    // Two columns were set on the table, so each row holds two values. Halving the
                    // total gives the row count: 20 values means 10 rows. A batch of zero rows
                    // ends the loop.
                    rowsRemaining = pRows.Length / 2;

                    for (int rownum = 0; rownum < rowsRemaining; rownum++)
                    {
                        // Column 0 holds the store's entry id.
                        ENTRYID storeId = ENTRYID.Create(pRows[rownum, 0]);

                        bool default_store = false;
                        // A missing or error value in column 1 leaves the store treated as not
                        // default.
                        if (pRows[rownum, 1] is MapiTypes.MapiBoolean)
                        {
                            default_store = ((MapiTypes.MapiBoolean)pRows[rownum, 1]).Value;
                        }

                        IMsgStore msgStore = null;
                        // BestAccess requests the highest access the store allows.
                        err = this._session.OpenMsgStore(
                            IntPtr.Zero,
                            storeId,
                            Guid.Empty,
                            MAPISession.FLAGS.BestAccess,
                            out msgStore);
                        if (err == Error.Success)
                        {
                            try
                            {
                                //Try to get the name of this store.
                                MAPI33.MapiTypes.Value[] props;
                                // Three properties are requested, but only the display name at
                                // index 1 is read below. The default flag comes from the table
                                // instead.
                                err = msgStore.GetProps(
                                    new MAPI33.Tags[] { MAPI33.Tags.PR_IPM_SUBTREE_ENTRYID, MAPI33.Tags.PR_DISPLAY_NAME_W, MAPITableWrapper.PR_DEFAULT_STORE },
                                    MAPIProp.FLAGS.None,
                                    out props);
                                // This second code value is accepted like Success. The property
                                // array still comes back, possibly with error entries for some
                                // tags, which is why each value's type is checked before it is
                                // read.
                                if (Error.Success == err || Error.S_ERRORSRETURNED == err)
                                {
                                    // A display name that came back as anything other than a
                                    // Unicode string is replaced by a fixed placeholder name.
                                    string storename = props[1] is MapiTypes.MapiUnicode ? ((MapiTypes.MapiUnicode)props[1]).Value : "Error getting Store Name";

                                    // The three callbacks route added, modified and deleted
                                    // contact notifications from this store's folders into
                                    // _scheduleWorkItem at Later priority.
                                    OutlookMessageStoreWrapper store =
                                        new OutlookMessageStoreWrapper(
                                            this._NameSpace,
                                            this._session,
                                            msgStore,
                                            storeId,
                                            storename,
                                            default_store,
                                            new OOMFolderWrapperContactWorkRequestEvent(this._OOMFolderWrapperContactAddedWorkRequestEvent),
                                            new OOMFolderWrapperContactWorkRequestEvent(this._OOMFolderWrapperContactModifiedWorkRequestEvent),
                                            new OOMFolderWrapperWorkRequestEvent(this._OOMFolderWrapperContactDeletedWorkRequestEvent));
                                    // Ownership of the store handle passes to the wrapper here.
                                    // Nulling the local keeps the dispose below from releasing a
                                    // handle the wrapper still uses.
                                    msgStore = null;

                                    // Named-property ids are resolved once here.
                                    // _OpenContactsWorkItem still checks NamesRetrieved before
                                    // parsing.
                                    store.RetrieveNames();

                                    // Stores are appended in table order, so the default store,
                                    // sorted first, is also first in _stores.
                                    this._stores.Add(store);

                                    if (default_store)
                                    {
                                        // Only the default store supplies the current user's
                                        // calendar folder, which _MineCalendars mines for the
                                        // user's own presence.
                                        this._currentUserCalendarFolder = store.GetCalendarFolder();
                                    }
                                }
                                else
                                {
                                    ApplicationLog<OutlookLogCategories>.WriteEntry(
                                        string.Format("Unable to getprops on message store {0}. Error Returned was {1}", storeId.ToString(), err.ToString())
                                        , LogDetailLevel.VeryVerbose, OutlookLogCategories.CAT_INTERNAL, OutlookLogEventIDs.Contact_Acquisition_MessageStore_GetProps_Failed, EventLogEntryType.Warning);
                                }

                            }
                            catch (OutlookPhoneStarModelException exception)
                            {
                                // An OutlookPhoneStarModelException from the wrapper is logged at
                                // VeryVerbose, and the next store is tried.
                                ApplicationLog<OutlookLogCategories>.WriteEntry(
                                    string.Format("Exception opening Message Store store {0}. Exception was {1}", storeId.ToString(), exception.ToString()),
                                    LogDetailLevel.VeryVerbose, OutlookLogCategories.CAT_INTERNAL, OutlookLogEventIDs.Contact_Acquisition_MessageStore_Exception_While_Opening, EventLogEntryType.Error);
                            }
                            catch (Exception exception)
                            {
                                // Any other exception type stops the enumeration of the remaining
                                // stores and is rethrown wrapped.
                                throw new PhoneStarModelException("Unknown exception creating message store wrapper", exception);
                            }
                        }
                        else
                        {
                            // An open failure is logged, and the loop moves on to the next row.
                            ApplicationLog<OutlookLogCategories>.WriteEntry(
                                string.Format("Unable to open Message Store store {0}. Error returned was {1}", storeId.ToString(), err.ToString()),
                                LogDetailLevel.VeryVerbose, OutlookLogCategories.CAT_INTERNAL, OutlookLogEventIDs.Contact_Acquisition_MessageStore_Error_Opening, EventLogEntryType.Warning);
                        }

                        // This is reached only when the store was never handed to a wrapper: the
                        // open failed, GetProps failed, or an OutlookPhoneStarModelException was
                        // caught.
                        if (null != msgStore)
                        {
                            msgStore.Dispose();
                        }
                    }
                }
            }
        }

        #region OOM Events
        //Handle events derived from changes to the Outlook Object model
        private void _OOMFolderWrapperContactAddedWorkRequestEvent(ENTRYID contactid, MAPIFolderWrapper folderwrapper)
        {
            // This is the first stage of an add. The notification only queues a
            // NewOrUpdatedContactWorkItem, and when that item runs it queues a second item that
            // actually opens the contact.
            this._scheduleWorkItem(new NewOrUpdatedContactWorkItem(_OOMFolderWrapperContactAdded, folderwrapper, contactid), QueuePriority.Later);
        }
        /// <summary>
        /// Turns one added id into a single-entry enumeration item whose callback is the folder
        /// wrapper's AddContacts and whose change type is Added. Include calls this at Immediate
        /// priority, but the enumeration item it queues always goes to the Later queue.
        /// </summary>
        private void _OOMFolderWrapperContactAdded(IWorkItem workitem)
        {
            // Work items of any other type are ignored without error.
            NewOrUpdatedContactWorkItem workItem = workitem as NewOrUpdatedContactWorkItem;
            if (null != workItem)
            {
                List<IFailableEntryID> EntryIDs = new List<IFailableEntryID>();
                EntryIDs.Add(new FailableEntryID(workItem.EntryID));

                this._scheduleWorkItem(new EnumerateContactsWorkItem(
                        this._OpenContactsWorkItem,
                        EntryIDs,
                        workItem.MessageStore,
                        workItem.FolderWrapper,
                        workItem.FolderWrapper.AddContacts,
                        OutlookContactChangeType.Added), QueuePriority.Later);

            }
        }

        private void _OOMFolderWrapperContactModifiedWorkRequestEvent(ENTRYID contactid, MAPIFolderWrapper folderwrapper)
        {
            // Uses the same two-stage path as an add, with UpdateContacts as the eventual
            // callback.
            this._scheduleWorkItem(new NewOrUpdatedContactWorkItem(_OOMFolderWrapperContactModified, folderwrapper, contactid), QueuePriority.Later);
        }
        /// <summary>
        /// Builds the same single-entry enumeration as _OOMFolderWrapperContactAdded, but with
        /// UpdateContacts and the Modified change type.
        /// </summary>
        private void _OOMFolderWrapperContactModified(IWorkItem workitem)
        {
            NewOrUpdatedContactWorkItem workItem = workitem as NewOrUpdatedContactWorkItem;
            if (null != workItem)
            {
                List<IFailableEntryID> EntryIDs = new List<IFailableEntryID>();
                EntryIDs.Add(new FailableEntryID(workItem.EntryID));

                this._scheduleWorkItem(new EnumerateContactsWorkItem(
                        this._OpenContactsWorkItem,
                        EntryIDs,
                        workItem.MessageStore,
                        workItem.FolderWrapper,
                        workItem.FolderWrapper.UpdateContacts,
                        OutlookContactChangeType.Modified), QueuePriority.Later);
            }
        }

        /// <summary>
        /// A deletion notice carries only the folder. The deleted contacts are therefore found by
        /// tagging and re-reading the whole folder.
        /// </summary>
        private void _OOMFolderWrapperContactDeletedWorkRequestEvent(MAPIFolderWrapper folderwrapper)
        {
            this._scheduleWorkItem(new CheckForDeletedContactsWorkItem(this._OOMFolderWrapperContactDeleted, folderwrapper), QueuePriority.Later);
        }
        /// <summary>
        /// Works in three steps: it tags every contact in the folder, queues enumeration items for
        /// every entry still in the folder, then queues _AfterOOMFolderWrapperContactDeleted. All
        /// of them go into the Later queue. Because each queue is FIFO, the final item runs after
        /// the enumeration items queued before it, so the tagged set is read only after they have
        /// run.
        /// </summary>
        private void _OOMFolderWrapperContactDeleted(IWorkItem workitem)
        {
            CheckForDeletedContactsWorkItem workItem = workitem as CheckForDeletedContactsWorkItem;
            if (null != workItem)
            {
                //Mark all contacts as "Deleted"
                workItem.FolderWrapper.TagContactsBeforeUpdate();

                MAPI33.MAPI.TYPE type;
                MAPI33.IUnknown pUnk;
                // The folder is reopened through its parent store each time. A failure throws
                // before the follow-up item is queued, so the contacts keep their tags and no
                // deletion event is sent for this notice.
                MAPI33.Error err = workItem.FolderWrapper.ParentStore.OpenEntry(
                    workItem.FolderWrapper.EntryID,
                    Guid.Empty,
                    MsgStore.FLAGS.None,    // Must pass 0 for all IMAPIContainers and friends
                    out type,
                    out pUnk);

                if (err != Error.Success)
                {
                    throw new OutlookPhoneStarModelException("Unable to open MAPI folder for " + workItem.FolderName, err);
                }

                // Both the raw IUnknown and the folder interface are disposed once the enumeration
                // items have been queued.
                using (IUnknown unknownFolder = pUnk)
                {
                    using (IMAPIFolder folder = IMAPIFolder.FromIUnknown(pUnk))
                    {
                        // The change type is Supressed, so RaiseOutlookContactChangeEvent stores
                        // these updates in _missedUpdates instead of raising them. Only the
                        // deletions are announced.
                        this._QueueOpenContactsWorkItems(
                            workItem.FolderWrapper,
                            folder,
                            workItem.FolderWrapper.UpdateContacts,
                            OutlookContactChangeType.Supressed,
                            QueuePriority.Later,
                            true);
                    }
                }
            }

            //Complete the deletion notification business.
            this._scheduleWorkItem(new CheckForDeletedContactsWorkItem(
                    _AfterOOMFolderWrapperContactDeleted,
                    workItem.FolderWrapper
                    ), QueuePriority.Later);
        }

        /// <summary>
        /// Collects ids into EnumerateContactsWorkItem batches that use _OpenContactsWorkItem, the
        /// folder's parent store, and the given callback and change type. With open_if_exists true
        /// every id is queued, as the deletion pass requests. With false, only ids the folder does
        /// not already contain are queued.
        /// </summary>
        private void _QueueOpenContactsWorkItems(MAPIFolderWrapper FolderWrapper, IEnumerable<IFailableEntryID> entry_ids,
                    ContactOpenedCallback Callback, OutlookContactChangeType ChangeType, QueuePriority priority, bool open_if_exists)
        {
            List<IFailableEntryID> new_entry_ids = new List<IFailableEntryID>();
            foreach (IFailableEntryID EntryID in entry_ids)
            {
                // When open_if_exists is false, ids the folder wrapper already holds are skipped.
                // Only new contacts get opened.
                if (open_if_exists || !FolderWrapper.ContainsID(EntryID.EntryID))
                {
                    new_entry_ids.Add(EntryID);
                    // Work items are split into batches of at most 1000 ids. A folder of 2500 new
                    // contacts yields three items: 1000, 1000 and 500.
                    if (new_entry_ids.Count >= cMax_contacts_to_report_at_once)
                    {
                        this._scheduleWorkItem(new EnumerateContactsWorkItem(
                                this._OpenContactsWorkItem,
                                new_entry_ids,
                                FolderWrapper.ParentStore,
                                FolderWrapper,
                                Callback,
                                ChangeType), priority);

                        new_entry_ids.Clear();
                    }
                }
            }

            // Any remainder smaller than a full batch is queued as a final item. An empty input
            // queues nothing.
            if (new_entry_ids.Count > 0)
            {
                this._scheduleWorkItem(new EnumerateContactsWorkItem(
                        this._OpenContactsWorkItem,
                        new_entry_ids,
                        FolderWrapper.ParentStore,
                        FolderWrapper,
                        Callback,
                        ChangeType), priority);
            }
        }

        /// <summary>
        /// Opens the folder's contents table and feeds its entry ids into the overload above. All
        /// batches are built and queued while the table is still open, and the table is released
        /// when the using block ends.
        /// </summary>
        private void _QueueOpenContactsWorkItems(MAPIFolderWrapper FolderWrapper, IMAPIFolder Folder,
            ContactOpenedCallback Callback, OutlookContactChangeType ChangeType, QueuePriority priority, bool open_if_exists)
        {
            IMAPITable contents_table;
            // A failure to open the contents table throws, and no items are queued.
            Error hr = Folder.GetContentsTable(MAPIContainer.FLAGS.None, out contents_table);
            if (hr != Error.Success)
            {
                throw new OutlookPhoneStarModelException("Unable to open Contents table on " + FolderWrapper.FolderName, hr);
            }

            using (contents_table)
            {
                EnumerableTableOfEntryIDs EntryIDs = new EnumerableTableOfEntryIDs(contents_table);
                this._QueueOpenContactsWorkItems(FolderWrapper, EntryIDs, Callback, ChangeType, priority, open_if_exists);
            }
        }

        /// <summary>
        /// Final step of deletion handling. The contacts still tagged are removed from the folder
        /// wrapper and announced to the main thread as one Deleted event.
        /// </summary>
        private void _AfterOOMFolderWrapperContactDeleted(IWorkItem workitem)
        {
            CheckForDeletedContactsWorkItem workItem = workitem as CheckForDeletedContactsWorkItem;
            if (null != workItem)
            {
                // The tagged set is read before the tags are removed, so the event carries the
                // deleted contacts.
                IEnumerable<OutlookIntermediateContact> deleteditems = workItem.FolderWrapper.GetTaggedContacts();
                workItem.FolderWrapper.RemoveTaggedContacts();
                // The event is raised on the main thread. The removal itself has already happened
                // here on the worker.
                this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate
                {
                    this.RaiseOutlookContactChangeEvent(new OutlookContactChangeEventArgs(deleteditems, OutlookContactChangeType.Deleted));
                });
            }
        }

        #endregion //OOM Events

        #region GAL Handling
        /// <summary>
        /// Builds the contact tables from the address book's search path. Rows carrying a store and
        /// folder id become folder wrappers registered with their message store. Rows with only an
        /// entry id are opened through the session and, if they are address-book containers,
        /// wrapped as ABContainerWrapper. Rows without usable ids are logged and skipped, while
        /// MAPI open or contents-table failures throw and end the scan.
        /// </summary>
        private void _OpenAddressBooks(IWorkItem workitem)
        {
            // Called during logon after OpenAddressBook. A null book here stops logon.
            if (null == this._addressBook)
            {
                throw new PhoneStarModelException("_addressBook is null!");
            }

            MAPI33.MapiTypes.Value[,] pRows;
            // The Unicode flag asks for string properties in wide form. Each row of the result
            // describes one container.
            MAPI33.Error hr = this._addressBook.GetSearchPath(AddrBook.FLAGS.Unicode, out pRows);
            if (hr != Error.Success)
            {
                throw new OutlookPhoneStarModelException("Error in _addressBook.GetSearchPath", hr);
            }
            else
            {
                // An empty search path is not an error. Logon continues with no entries added to
                // _contactTables.
                if (null == pRows || pRows.Length == 0)
                {
                    InTouchApplicationLog.WriteEntry("Addressbooktable was null or Empty - no Outlook contacts will be available",
                        LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                }
                else
                {
                    // The first dimension is rows, and the second holds the properties of each
                    // row.
                    int rows = pRows.GetLength(0);
                    int columns = pRows.GetLength(1);
                    // Builds the tag that each value below is compared against. Rows holding a
                    // value with this tag are treated as folder-backed.
                    MAPI33.Tags PR_EMAIL_ADDRESS_ENTRYID =
                        CalendarMiner.IDAndTypeToTag((MAPI33.Tags)0x66100000, MAPI33.TagTypes.BINARY);

                    InTouchApplicationLog.WriteEntry(string.Format("addressbooktable is {0} rows by {1} cols", rows, columns),
                        LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Information);

                    // type and pUnk are declared once and passed by ref to OpenEntry for each
                    // container row.
                    MAPI33.MAPI.TYPE type = default(MAPI33.MAPI.TYPE);
                    MAPI33.IUnknown pUnk = null;
                    for (int row = 0; row < rows; row++)
                    {
                        // Ids and name are reset for each row, so values from one row never carry
                        // into the next.
                        ENTRYID entryid = null;
                        ENTRYID folderentryid = null;
                        ENTRYID storeentryid = null;
                        string displayname = "";

                        for (int column = 0; column < columns; column++)
                        {
                            // Values are matched by tag rather than by column position, so the
                            // order of a row's properties does not matter. If a tag occurs twice,
                            // the later value wins.
                            MapiTypes.Value pRow = pRows[row, column];
                            if (null == pRow)
                            {
                                InTouchApplicationLog.WriteEntry(string.Format("Addressbook Value at row {0}, column {1} was null", row, column),
                                LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                            }
                            else
                            {
                                if (pRow.PropTag == MAPI33.Tags.PR_ENTRYID)
                                {
                                    entryid = ENTRYID.Create(pRow);
                                }
                                else if (pRow.PropTag == PR_EMAIL_ADDRESS_ENTRYID)
                                {
                                    folderentryid = ENTRYID.Create(pRow);
                                }
                                else if (pRow.PropTag == MAPI33.Tags.PR_STORE_ENTRYID)
                                {
                                    storeentryid = ENTRYID.Create(pRow);
                                }
                                else if ((pRow.PropTag == MAPI33.Tags.PR_DISPLAY_NAME_A) || (pRow.PropTag == MAPI33.Tags.PR_DISPLAY_NAME_W))
                                {
                                    // Either the ANSI or the Unicode display name is accepted,
                                    // converted through ToString.
                                    displayname = pRow.ToString();
                                }
                            }
                        }

                        InTouchApplicationLog.WriteEntry(
                            string.Format("The following entry IDs for addressbook row {4} \"{0}\" are valid. entryid {1} folderentryid {2} storeentryid {3}",
                                displayname,
                                null != entryid,
                                null != folderentryid,
                                null != storeentryid,
                                row),
                            LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Information);

                        // A row that carries a folder id is treated as a folder inside a message
                        // store. A row with only an entry id is opened as an address-book
                        // container and becomes _gal.
                        if (null != folderentryid)
                        {
                            if (null != storeentryid)
                            {
                                // Returns null when no opened store matches, and that case is
                                // logged below.
                                OutlookMessageStoreWrapper store = _getStoreByID(storeentryid);
                                if (null != store)
                                {
                                    // Returns null when the store cannot supply the folder. Only a
                                    // non-null wrapper is kept.
                                    MAPIFolderWrapper ABProvider = store.AddInterestedFolder(folderentryid, displayname, this.MainThreadDispatcher);
                                    if (null != ABProvider)
                                    {
                                        // Changes reported by the folder wrapper flow into the
                                        // same raise-or-buffer path as the service's own change
                                        // events.
                                        ABProvider.ContactsChanged += this.RaiseOutlookContactChangeEvent;
                                        lock (this._contactTables)
                                        {
                                            this._contactTables.Add(ABProvider);
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(displayname))
                                    {
                                        InTouchApplicationLog.WriteEntry(string.Format("store failed to return folder for row {0} of addressbooktable. Unable to use this ABProvider", row), LogDetailLevel.Minimal,
                                            InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                    }
                                    else
                                    {
                                        InTouchApplicationLog.WriteEntry(string.Format("store failed to return folder for row {0} of addressbooktable - folder: {1}. Unable to use this ABProvider", row, displayname), LogDetailLevel.Minimal,
                                            InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(displayname))
                                    {
                                        InTouchApplicationLog.WriteEntry(string.Format("store was null for row {0} of addressbooktable. Unable to use this ABProvider", row), LogDetailLevel.Minimal,
                                            InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                    }
                                    else
                                    {
                                        InTouchApplicationLog.WriteEntry(string.Format("storee was null for row {0} of addressbooktable - folder: {1}. Unable to use this ABProvider", row, displayname), LogDetailLevel.Minimal,
                                        InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                    }
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(displayname))
                                {
                                    InTouchApplicationLog.WriteEntry(string.Format("storeentryid was null for row {0} of addressbooktable. Unable to use this ABProvider", row), LogDetailLevel.Minimal,
                                        InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                }
                                else
                                {
                                    InTouchApplicationLog.WriteEntry(string.Format("storeentryid was null for row {0} of addressbooktable - folder: {1}. Unable to use this ABProvider", row, displayname), LogDetailLevel.Minimal,
                                        InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                }
                            }
                        }
                        else if (null == entryid)
                        {
                            if (string.IsNullOrEmpty(displayname))
                            {
                                InTouchApplicationLog.WriteEntry(string.Format("entryid was null for row {0} of addressbooktable. Unable to use this ABProvider", row), LogDetailLevel.Minimal,
                                        InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                            }
                            else
                            {
                                InTouchApplicationLog.WriteEntry(string.Format("entryid was null for row {0} of addressbooktable - folder: {1}. Unable to use this ABProvider", row, displayname), LogDetailLevel.Minimal,
                                    InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                            }
                        }
                        else
                        {
                            // Opened with BestAccess. The object type comes back in type and
                            // decides the branch below.
                            hr = this._session.OpenEntry(entryid, Guid.Empty, MAPISession.FLAGS.BestAccess, ref type, ref pUnk);
                            if (hr != Error.Success)
                            {
                                // A failure here throws, and the remaining rows are not processed.
                                throw new OutlookPhoneStarModelException("Error opening Address book provider", hr);
                            }

                            // Only address-book containers are used. Any other object type is
                            // released at once and the row is skipped.
                            if (type != MAPI33.MAPI.TYPE.ABCONT)
                            {
                                pUnk.Dispose();
                                if (string.IsNullOrEmpty(displayname))
                                {
                                    InTouchApplicationLog.WriteEntry(string.Format("EntryID returned at row {0} of addressbooktable was not an Address Book Provider.", row), LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                }
                                else
                                {
                                    InTouchApplicationLog.WriteEntry(string.Format("EntryID returned at row {0} of addressbooktable was not an Address Book Provider - folder: {1}", row, displayname), LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                                }
                            }
                            else
                            {
                                IUnknown unknown = pUnk;
                                using (unknown)
                                {
                                    // The container interface comes from the same unknown that the
                                    // using block disposes at its end.
                                    IABContainer pABCont = IABContainer.FromIUnknown(pUnk);
                                    IMAPITable contents_table;
                                    hr = pABCont.GetContentsTable(MAPIContainer.FLAGS.None, out contents_table);
                                    if (hr != Error.Success)
                                    {
                                        throw new OutlookPhoneStarModelException("Could not get contents table for (GAL) address book provider", hr);
                                    }
                                    else
                                    {
                                        // Each container row replaces _gal, so when several rows
                                        // qualify, the last one processed is the one kept.
                                        _gal = new ABContainerWrapper(entryid, pABCont, contents_table, displayname, this.MainThreadDispatcher);
                                        // Initialise receives the same AddressBookTags list that
                                        // _GetCurrentUser and _OpenAddressBookContacts request.
                                        // That is the layout
                                        // _OutlookIntermediateContactFromPropValues reads by
                                        // position.
                                        _gal.Initialise(ABContainerWrapper.AddressBookTags);
                                        lock (this._contactTables)
                                        {
                                            this._contactTables.Add(_gal);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches _stores in order for a store matching the given id and returns null when none
        /// matches.
        /// </summary>
        private OutlookMessageStoreWrapper _getStoreByID(ENTRYID storeentryid)
        {
            lock (this._stores)
            {
                foreach (OutlookMessageStoreWrapper store in this._stores)
                {
                    bool equal = false;
                    // Entry ids are compared through the session rather than byte for byte,
                    // because different ids can refer to the same store.
                    MAPI33.Error err = this._session.CompareEntryIDs(store.EntryID, storeentryid, ref equal);
                    // A failed comparison counts as not equal, and the first matching store is
                    // returned.
                    if (Error.Success == err && equal)
                    {
                        return store;
                    }
                }
            }
            return null;
        }
        #endregion //GAL Handling

        #region Current User
        /// <summary>
        /// fetches the properties of the current user.
        /// </summary>
        /// <param name="workitem">the work item that requested the update</param>
        private void _GetCurrentUser(IWorkItem workitem)
        {
            // Reads the session identity, opens it as a mail user, converts its AddressBookTags
            // properties into _currentUser, and notifies the main thread. An error from
            // QueryIdentity or OpenEntry throws, which during logon ends the logon.
            ENTRYID entryid;

            // QueryIdentity returns the entry id of the logged-on user.
            MAPI33.Error err = _session.QueryIdentity(out entryid);
            if (err != Error.Success)
            {
                throw new OutlookPhoneStarModelException("Error while querying identity", err);
            }

            MAPI33.MAPI.TYPE type = default(MAPI33.MAPI.TYPE);
            MAPI33.IUnknown pUnk = null;

            // Opened with no flags, unlike the BestAccess opens elsewhere in this class.
            err = this._session.OpenEntry(entryid, Guid.Empty, MAPISession.FLAGS.None, ref type, ref pUnk);
            if (err != Error.Success)
            {
                throw new OutlookPhoneStarModelException("Error while querying identity", err);
            }

            using (IUnknown unknown = pUnk)
            {
                IMailUser prop = IMailUser.FromIUnknown(pUnk);

                using (prop)
                {
                    //Log the Update
                    try
                    {
                        // This contact is built only for the trace log. Any exception while
                        // building or logging it is swallowed, so it cannot stop logon.
                        OutlookIntermediateContact newuser = _ContactFromMAPIProp(entryid, ABContainerWrapper.AddressBookTags, prop, false);
                        InTouchApplicationLog.WriteEntry("Current user: \n" + newuser.ToString(), LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        InTouchApplicationLog.WriteEntry("Exception while logging current user: " + e, LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Warning);
                    }

                    lock (this._currentUserLock)
                    {
                        MAPI33.MapiTypes.Value[] pRows;
                        // The property tags requested here are ABContainerWrapper.AddressBookTags.
                        // The first value is read as the entry id, and the rest by position in
                        // _OutlookIntermediateContactFromPropValues.
                        err = prop.GetProps(ABContainerWrapper.AddressBookTags, unchecked((MAPIProp.FLAGS)0x80000000), out pRows);
                        // The same partial-success code as in _ContactFromMAPIProp is accepted
                        // here. Individual values may be error entries, and the type checks in
                        // _OutlookIntermediateContactFromPropValues handle them.
                        if (err == Error.Success || Error.S_ERRORSRETURNED == err)
                        {
                            OutlookCurrentUserChangedEventArgs args;
                            // Monitor locks are re-entrant, so taking _currentUserLock again on
                            // the same thread does not block.
                            lock (this._currentUserLock)
                            {
                                // The entry id is taken from the first returned property rather
                                // than from the QueryIdentity result, and the user is marked not
                                // editable.
                                this._currentUser = _OutlookIntermediateContactFromPropValues(
                                    ENTRYID.Create(pRows[0]),
                                    pRows,
                                    false);
                                args = new OutlookCurrentUserChangedEventArgs(this._currentUser);
                            }
                            // The event is marshalled to the main thread. The args were captured
                            // under the lock, so handlers see the user as it was at this point.
                            this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
                            {
                                if (null != this.OutlookCurrentUserChangedEvent)
                                {
                                    this.OutlookCurrentUserChangedEvent(this, args);
                                }
                            });
                        }
                    }
                }
            }
        }
        #endregion //Current User

        #region Contact Handling
        /// <summary>
        /// Opens the ids of an OpenAddressbookContactsWorkItem, which Include queues for
        /// address-book tables. Mail users and distribution lists are converted. The resulting
        /// contacts are added to _contacts on the main thread, and only those not already present
        /// appear in the Added event.
        /// </summary>
        private void _OpenAddressBookContacts(IWorkItem workitem)
        {
            OpenAddressbookContactsWorkItem workItem = workitem as OpenAddressbookContactsWorkItem;
            if (null != workItem)
            {
                List<OutlookIntermediateContact> newcontacts = new List<OutlookIntermediateContact>();
                
                // Each id is handled on its own, so a failed open skips only that entry.
                foreach (ENTRYID cur_entryid in workItem.ENTRYIDs)
                {
                    MAPI33.MAPI.TYPE type;
                    MAPI33.IUnknown pUnk;

                    // The first attempt goes through the address-book container held by the work
                    // item.
                    MAPI33.Error err = workItem.AddressBook.OpenEntry(
                        cur_entryid,
                        Guid.Empty,
                        MAPIContainer.FLAGS.None,
                        out type,
                        out pUnk);

                    // When the container cannot open the entry, the session is tried instead. Any
                    // partial object from the first attempt is released before pUnk is
                    // overwritten.
                    if (err != Error.Success)
                    {
                        if (null != pUnk)
                        {
                            pUnk.Dispose();
                        }

                        err = this._session.OpenEntry(
                            cur_entryid,
                            Guid.Empty,
                            MAPISession.FLAGS.None,
                            ref type,
                            ref pUnk);
                    }

                    if (err == Error.Success)
                    {
                        // The trace text collects the outcome for this entry and is written once,
                        // after the object has been released.
                        string debugString = String.Format("OpenAddressBookContacts() OpenEntry success for entryId {0} (type {1})", cur_entryid.ToString(), type.ToString());

                        using (MAPI33.IUnknown unknown = pUnk)
                        {
                            MAPI33.IMAPIProp prop;

                            // Only mail users and distribution lists become contacts. Entries of
                            // any other type are opened and released without being reported.
                            if ((type == MAPI33.MAPI.TYPE.MAILUSER) || (type == MAPI33.MAPI.TYPE.DISTLIST))
                            {
                                prop = MAPI33.IMAPIProp.FromIUnknown(pUnk);
                                
                                using (prop)
                                {
                                    if (null != prop)
                                    {
                                        try
                                        {
                                            // Address-book entries are always parsed as not
                                            // editable.
                                            OutlookIntermediateContact cur_contact = _ContactFromMAPIProp(cur_entryid, ABContainerWrapper.AddressBookTags, prop, false);

                                            if (null != cur_contact)
                                            {
                                                debugString += ", adding new contact \"" + cur_contact.DISPLAY_NAME + "\", Entry Hash = " + cur_entryid.GetHashCode().ToString();
                                                newcontacts.Add(cur_contact);
                                            }
                                            else
                                            {
                                                debugString += ", ContactFromMAPIProp returned null";
                                            }
                                        }
                                        catch (OutlookPhoneStarModelException exception)
                                        {
                                            debugString += ", ContactFromMAPIProp raised exception " + exception;
                                            InTouchApplicationLog.WriteEntry(
                                                string.Format("Exception calling _ContactFromMAPIProp() GetProps failed on entryid {0} with error {1}.", cur_entryid.ToString(), exception.ToString()),
                                                LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Warning );
                                        }
                                    }
                                }
                            }
                        }
                        InTouchApplicationLog.WriteTraceEntry(debugString, LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Information);
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry(
                            string.Format("OpenAddressBookContacts() OpenEntry failed with error {0} on entryid {1}.", err.ToString(), cur_entryid.ToString()),
                            LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Warning );
                    }
                }

                // Nothing is dispatched when no entry could be converted.
                if (newcontacts.Count > 0)
                {
                    this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
                    {
                        OutlookContactChangeEventArgs ContactChanges = new OutlookContactChangeEventArgs(OutlookContactChangeType.Added);
                        foreach (OutlookIntermediateContact newcontact in newcontacts)
                        {
                            // Duplicates are checked against ids already known. They are logged
                            // and left out of the event.
                            if (this._contacts.Contains(newcontact.EntryID))
                            {
                                ApplicationLog<OutlookLogCategories>.WriteEntry(string.Format("Cannot add contact \"{0}\" as it already exists in the Contact List.", newcontact.DISPLAY_NAME),
                                    LogDetailLevel.VeryVerbose, OutlookLogCategories.CAT_ERROR_TOLERABLE, 0, EventLogEntryType.Warning);
                            }
                            else
                            {
                                this._contacts.Add(newcontact.EntryID);
                                ContactChanges.Add(newcontact);
                            }
                        }
                        this.RaiseOutlookContactChangeEvent(ContactChanges);
                    });
                }
            }
        }

        /// <summary>
        /// Opens the ids of an EnumerateContactsWorkItem inside its message store and converts them
        /// using the store's tag set. Contacts are marked editable when the folder allows creating
        /// contacts. Converted contacts go to the work item's callback, which is AddContacts or
        /// UpdateContacts depending on who queued the item.
        /// </summary>
        private void _OpenContactsWorkItem(IWorkItem workitem)
        {
            EnumerateContactsWorkItem workItem = workitem as EnumerateContactsWorkItem;
            if (null != workItem)
            {
                List<OutlookIntermediateContact> newcontacts = new List<OutlookIntermediateContact>();

                foreach (IFailableEntryID cur_entryid in workItem.IDs)
                {
                    bool processed = false;

                    MAPI33.MAPI.TYPE type;
                    MAPI33.IUnknown pUnk;

                    // BestAccess asks for the highest access the store grants on the item.
                    MAPI33.Error err = workItem.MessageStore.OpenEntry(
                        cur_entryid.EntryID,
                        Guid.Empty,
                        MsgStore.FLAGS.BestAccess,
                        out type,
                        out pUnk);

                    // The fallback is the same as in _OpenAddressBookContacts: on failure the
                    // session opens the entry.
                    if (err != Error.Success)
                    {
                        if (null != pUnk)
                        {
                            pUnk.Dispose();
                        }

                        err = this._session.OpenEntry(
                            cur_entryid.EntryID,
                            Guid.Empty,
                            MAPISession.FLAGS.None,
                            ref type,
                            ref pUnk);
                    }

                    if (err == Error.Success)
                    {
                        string debugString = String.Format("OpenContactsWorkItem() OpenEntry success for entryId {0} (type {1})", cur_entryid.EntryID.ToString(), type.ToString());
                        
                        using (MAPI33.IUnknown unknown = pUnk)
                        {
                            // No object-type check is made here, so whatever the store opens is
                            // parsed as a contact.
                            MAPI33.IMAPIProp prop = MAPI33.IMAPIProp.FromIUnknown(pUnk);

                            using (prop)
                            {
                                try
                                {
                                    // Named-property tags are resolved lazily, so StoreTags are
                                    // valid before contact parsing relies on them.
                                    if (!workItem.MessageStore.NamesRetrieved)
                                    {
                                        workItem.MessageStore.RetrieveNames();
                                    }
                                    // Every exception per entry is caught below, so one unreadable
                                    // item does not stop the batch.
                                    OutlookIntermediateContact cur_contact = this._ContactFromMAPIProp(cur_entryid.EntryID, workItem.MessageStore.StoreTags, prop, workItem.Folder.CanCreateContacts);

                                    if (null != cur_contact)
                                    {
                                        debugString += ", adding new contact \"" + cur_contact.DISPLAY_NAME + "\"";
                                        newcontacts.Add(cur_contact);

                                        processed = true;

                                        // Contacts are handed over in batches of at most
                                        // cMax_contacts_to_report_at_once (1000). The remainder is
                                        // sent after the loop.
                                        if (newcontacts.Count >= cMax_contacts_to_report_at_once)
                                        {
                                            // Called here on the worker thread. For example, 2300
                                            // converted contacts are handed over as 1000 and 1000
                                            // inside the loop, then 300 after it.
                                            workItem.OnAddEvent(newcontacts);
                                            // A new list is created instead of clearing the old
                                            // one, so the batch just handed over is not emptied.
                                            newcontacts = new List<OutlookIntermediateContact>();
                                        }
                                    }
                                    else
                                    {
                                        debugString += ", ContactFromMAPIProp returned null";
                                    }
                                }
                                catch (Exception exception)
                                {
                                    debugString += ", ContactFromMAPIProp raised exception " + exception;
                                    InTouchApplicationLog.WriteEntry(String.Format("Exception calling _ContactFromMAPIProp() GetProps failed on entryid {0} with error {1}.", cur_entryid.EntryID.ToString(), exception.ToString()),
                                        LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Warning );
                                }
                            }
                        }

                        InTouchApplicationLog.WriteTraceEntry(debugString, LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Information);
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry(
                            String.Format("OpenContactsWorkItem() OpenEntry failed with error {0} on entryid {1}.", err.ToString(), cur_entryid.EntryID.ToString()),
                            LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Warning );
                    }

                    // Each entry not turned into a contact, whether through an open failure, a
                    // null result or an exception, is marked failed on its IFailableEntryID.
                    if (!processed)
                    {
                        cur_entryid.Fail();
                    }
                }
                if (newcontacts.Count > 0)
                {
                    // This hands over the last partial batch. Nothing is handed over when it is
                    // empty.
                    workItem.OnAddEvent(newcontacts);
                }
            }
        }
        #endregion //Contact Handling
        #endregion //Cache Management

        #region Calender Reminder and Presence Handling
        /// <summary>
        /// Creates a callback reminder through the Outlook object model, then reopens it as a MAPI
        /// message to attach three named Unicode properties: the contact's unique identifier, the
        /// raw phone number and the contact's display name. It runs on the worker at Immediate
        /// priority, and any MAPI failure throws to WorkDoneWithError.
        /// </summary>
        private void _AddCallReminderToCalendar(IWorkItem workitem)
        {
            ScheduleCallbackReminderWorkItem workItem = workitem as ScheduleCallbackReminderWorkItem;
            if (null != workItem)
            {
                // The appointment is created through the Outlook application object, not through
                // MAPI.
                _AppointmentItem newitem = (_AppointmentItem)this._Outlook.CreateItem(OlItemType.olAppointmentItem);
                newitem.Start = workItem.ReminderTime;
                newitem.End = workItem.ReminderTime;
                // Start and End are equal and the reminder lead is zero, so the reminder fires
                // exactly at ReminderTime. Free busy status keeps the entry from blocking the
                // calendar.
                newitem.ReminderMinutesBeforeStart = 0;
                newitem.ReminderSet = true;
                newitem.BusyStatus = OlBusyStatus.olFree;
                newitem.Subject = workItem.Subject;
                // The item is saved through the object model before its MAPI object is taken
                // below.
                newitem.Save();

                // Property set GUID for the three named properties below.
                Guid PSETID_Common = new Guid("00020329-0000-0000-C000-000000000046");
                string PidNameContact = "InTouchContact";
                string PidNameContactName = "InTouchContactName";
                string PidNameContactEntry = "InTouchContactEntry";

                Error hr;
                IntPtr iunknown = IntPtr.Zero;
                try
                {
                    //Get the MAPI message from the outlook message
                    iunknown = Marshal.GetIUnknownForObject(newitem.MAPIOBJECT);
                    IMessage message = (IMessage)iunknown;
                    // From here on only the MAPI message is used, so the object-model item's
                    // reference is released.
                    if (newitem != null && Marshal.IsComObject(newitem)) Marshal.ReleaseComObject(newitem);
                    newitem = null;

                    using (message)
                    {
                        //Get the ids for the named properties
                        MAPI33.MAPINAMEID[] propnames = new MAPINAMEID[]
                    {
                        new MAPINAMEIDString(PSETID_Common, PidNameContact),
                        new MAPINAMEIDString(PSETID_Common, PidNameContactEntry),
                        new MAPINAMEIDString(PSETID_Common, PidNameContactName),
                    };

                        MAPI33.Tags[] propids;
                        // The Create flag makes MAPI allocate ids for names that do not exist yet.
                        // The returned ids are then given the Unicode string type before use.
                        hr = message.GetIDsFromNames(propnames, MAPIProp.FLAGS.Create, out propids);
                        if (hr == Error.Success)
                        {
                            //Link the ids to their new types
                            Tags Szpropcontact = CalendarMiner.IDAndTypeToTag(propids[0], MAPI33.TagTypes.UNICODE);
                            Tags Szpropentry = CalendarMiner.IDAndTypeToTag(propids[1], MAPI33.TagTypes.UNICODE);
                            Tags Szpropname = CalendarMiner.IDAndTypeToTag(propids[2], MAPI33.TagTypes.UNICODE);

                            //Fill the PropValue structure
                            MAPI33.MapiTypes.Value[] PropVals =
                        {
                            new MapiTypes.MapiUnicode(Szpropcontact,workItem.Contact.UniqueIdentifier),
                            new MapiTypes.MapiUnicode(Szpropentry,workItem.ContactEntry.RawPhoneNumber),
                            new MapiTypes.MapiUnicode(Szpropname,workItem.Contact.Name.DisplayName),
                        };

                            // Set the contents of the PropValue
                            MAPI33.SPropProblem[] problems;
                            // A success code that still reports problems is treated as a failure
                            // below.
                            hr = message.SetProps(PropVals, out problems);
                            if (hr == Error.Success)
                            {
                                if ((problems == null) || (problems.Length == 0))
                                {
                                    //Save the message to Outlook
                                    hr = message.SaveChanges(0);
                                    if (hr != Error.Success)
                                    {
                                        throw new OutlookPhoneStarModelException("Unable to save changes on callback reminder", hr);
                                    }
                                }
                                else
                                {
                                    throw new PhoneStarModelException("There were problems setting properties on callback reminder: " + problems.ToString());
                                }
                            }
                            else
                            {
                                throw new OutlookPhoneStarModelException("Unable to set properties for callback reminder", hr);
                            }
                        }
                        else
                        {
                            MAPIERROR mError;
                            message.GetLastError(hr, out mError);
                            throw new OutlookPhoneStarModelException("Error getting custom properties for call back reminder item: " + mError.ToString(), hr);
                        }
                    }
                }
                finally
                {
                    // This balances the reference added by GetIUnknownForObject, whether or not
                    // saving succeeded.
                    if (iunknown != IntPtr.Zero)
                    {
                        Marshal.Release(iunknown);
                    }
                }
            }
        }
        #endregion //Calender Reminder and Presence Handling
        #region Contact Parsing

        /// <summary>
        /// Operation _ContactFromMAPIProp converts an mapi property object representing a contact into
        ///     a OutlookIntermediateContact object
        /// </summary>
        /// <param name="tags">The list of properties to be extracted from the mapiprop object</param>
        /// <param name="mapiprop">The MAPI object to retrieve contact info for.</param>
        /// <returns>Outlook contact object.</returns>
        private OutlookIntermediateContact _ContactFromMAPIProp(ENTRYID entry_id, MAPI33.Tags[] tags, MAPI33.IMAPIProp mapiprop, bool editable)
        {
            // Reads the requested tags from the object. _OutlookIntermediateContactFromPropValues
            // then reads the result by position, so the tag array must follow the layout it
            // expects.
            MAPI33.MapiTypes.Value[] pRows;
            MAPI33.Error hr = mapiprop.GetProps(
                tags,
                unchecked((MAPI33.MAPIProp.FLAGS)0x80000000),
                out pRows);

            // Any result other than Success or the partial-success code aborts this contact. The
            // caller catches the exception per entry, so one bad entry does not stop a batch.
            if (hr != MAPI33.Error.Success && Error.S_ERRORSRETURNED != hr)
            {
                throw new OutlookPhoneStarModelException("Error calling getprops on mapi contact", hr);
            }

            return this._OutlookIntermediateContactFromPropValues(entry_id, pRows, editable);
        }

        /// <summary>
        /// Resets the single-mining flag, so the next Timeout can queue another mining item.
        /// </summary>
        private void _ClearMinerScheduled(IWorkItem workitem)
        {
            lock (_calendar_mine_lock)
            {
                this._is_calendar_mine_scheduled = false;
            }
        }

        /// <summary>
        /// Computes presence from calendars for every registered contact that is still eligible,
        /// and for the current user. It raises PresenceUpdate for contacts whose presence changed,
        /// and a current-user event when the user's presence changed. It runs on the worker as the
        /// single Immediate item queued by Timeout.
        /// </summary>
        private void _MineCalendars(IWorkItem workitem)
        {
            // Captured once, so every contact in this pass is mined for the same instant.
            DateTime date = System.DateTime.Now;
            TimeSpan miningPeriod = _MiningInterval + System.TimeSpan.FromMinutes(1);
            Dictionary<ENTRYID, IMAPIFolder> Calendars = new Dictionary<ENTRYID, IMAPIFolder>();
            Dictionary<ENTRYID, PresenceCalendarPair> calendarFoldersCopy;
            // The dictionary is copied under the lock so mining can run without holding it.
            // Changes made meanwhile by main-thread calls are reconciled afterwards.
            lock (this._calendarFolders)
            {
                // The copy shares its PresenceCalendarPair objects with _calendarFolders. The pair
                // is a class, since a property is assigned through the dictionary indexer further
                // down, so a presence stored on it below updates the live entry.
                calendarFoldersCopy = new Dictionary<ENTRYID, PresenceCalendarPair>(this._calendarFolders);
            }
            List<OutlookIntermediateContact> contacts_to_update = new List<OutlookIntermediateContact>();
            foreach (ENTRYID entryid in calendarFoldersCopy.Keys)
            {
                PresenceCalendarPair presenceCalendar = calendarFoldersCopy[entryid];

                // A registered contact whose id is no longer in _contacts is skipped and logged,
                // but it stays registered.
                if (this.IsPresenceEligible(entryid))
                {
                    //Try to open folder
                    IMAPIFolder folder = presenceCalendar.CalendarFolder;
                    if (null == folder)
                    {
                        // Calendar folders opened here are collected in Calendars. They are
                        // attached to _calendarFolders only at the end, and only if the contact is
                        // still registered; otherwise they are disposed.
                        folder = this._GetCalendarFolderFromContactID(entryid);
                        Calendars.Add(entryid, folder);
                    }

                    OOMCalendar UpdatedCalendar = null;
                    // A fresh contact carrying the pair's last presence is the one compared, so
                    // the pair is updated only when the result differs.
                    OutlookIntermediateContact contact = new OutlookIntermediateContact(entryid);
                    contact.Presence = presenceCalendar.Presence;
                    // If MineCalendar never calls the callback, UpdatedCalendar stays null, and
                    // presence is computed just as for a newly registered contact.
                    CalendarMiner.MineCalendar(contact, folder, date, delegate(OOMCalendar calendar) { UpdatedCalendar = calendar; }, _NameSpace);

                    if (this._UpdateContactsPresence(contact, UpdatedCalendar))
                    {
                        contacts_to_update.Add(contact);
                        presenceCalendar.Presence = contact.Presence;
                    }
                }
                else
                {
                    ApplicationLog<OutlookLogCategories>.WriteEntry(
                        "Unable to get contact from id " + entryid,
                        LogDetailLevel.VeryVerbose, OutlookLogCategories.CAT_ERROR_TOLERABLE, OutlookLogEventIDs.Calendar_Mining_Cant_find_contact, EventLogEntryType.Warning);
                }
            }
            // The main thread gets a PresenceUpdate only when at least one contact's presence
            // changed in this pass.
            if (contacts_to_update.Count > 0)
            {
                lock (this._calendarFolders)
                {
                    // Contacts removed from mining while the miner ran are dropped from the
                    // update, so no presence event is sent for them. Their folders are not
                    // disposed here: the removal queued a folder it found for disposal, and one
                    // opened in this run is disposed when the new folders are stored below.
                    int index = 0;
                    // index advances only for kept entries, because RemoveAt shifts the next entry
                    // into the current slot.
                    while (index < contacts_to_update.Count)
                    {
                        OutlookIntermediateContact contact = contacts_to_update[index];
                        if (this._calendarFolders.ContainsKey(contact.EntryID))
                        {
                            index++;
                        }
                        else
                        {
                            contacts_to_update.RemoveAt(index);
                        }
                    }
                }
                this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
                    {
                        try
                        {
                            this.RaiseOutlookContactChangeEvent(contacts_to_update, OutlookContactChangeType.PresenceUpdate);
                        }
                        catch (Exception exception)
                        {
                            ApplicationLog<OutlookLogCategories>.WriteEntry("Error during calendar mining contct update event: " + exception.ToString(), LogDetailLevel.Minimal,
                                OutlookLogCategories.CAT_ERROR, OutlookLogEventIDs.Calendar_Mining_Exception_During_Update_Event, EventLogEntryType.Error);
                        }
                    });
            }

            OOMCalendar CurrentUserCalendar = null;
            OutlookIntermediateContact _currentUserCopy;

            lock (this._currentUserLock)
            {
                // Only the reference is copied, so this is the same object that _currentUser
                // points to.
                _currentUserCopy = this._currentUser;
            }

            // The current user's calendar is read without holding _currentUserLock.
            CalendarMiner.MineCalendar(
                _currentUserCopy,
                this._currentUserCalendarFolder,
                date,
                delegate(OOMCalendar calendar) { CurrentUserCalendar = calendar; },
                this._NameSpace);
            // The user event fires only when the computed presence differs from the previous one.
            if (this._UpdateContactsPresence(_currentUserCopy, CurrentUserCalendar))
            {
                OutlookCurrentUserChangedEventArgs args;
                lock (this._currentUserLock)
                {
                    // _UpdateContactsPresence changed Presence on the shared user object itself.
                    // _currentUser therefore already carries the new presence unless it was
                    // replaced in the meantime.
                    args = new OutlookCurrentUserChangedEventArgs(this._currentUser);
                }
                this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
                {
                    if (null != this.OutlookCurrentUserChangedEvent)
                    {
                        this.OutlookCurrentUserChangedEvent(this, args);
                    }
                });
            }

            //Store the newly opened calendar folders
            lock (this._calendarFolders)
            {
                // Registrations may have changed during mining, so each newly opened folder is
                // checked against the live dictionary under its lock.
                foreach (KeyValuePair<ENTRYID, IMAPIFolder> kvp in Calendars)
                {
                    if (this._calendarFolders.ContainsKey(kvp.Key))
                    {
                        this._calendarFolders[kvp.Key].CalendarFolder = kvp.Value;
                    }
                    else
                    {
                        //Release Memory - the contact was yanked before we could use this folder
                        kvp.Value.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Example: arrays of lengths 1 and 2 differ at once. Two arrays of length 2 differ if
        /// either pair of elements at the same index is unequal by Equals.
        /// </summary>
        private bool _PresenceDiffers(IOutlookPresence[] oldpresence, IOutlookPresence[] newpresence)
        {
            // Arrays of different lengths always count as changed. Otherwise elements are compared
            // pairwise by position, so the same presences in a different order also count as
            // changed.
            if (oldpresence.Length != newpresence.Length)
            {
                return true;
            }
            for (int n = 0; n < oldpresence.Length; n++)
            {
                if (!oldpresence[n].Equals(newpresence[n]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool _UpdateContactsPresence(OutlookIntermediateContact contact, OOMCalendar calendar)
        {
            // Called with a null calendar when a contact is first added. The factory's result
            // becomes the baseline that later mining compares against.
            IOutlookPresence[] newpresence = OutlookPresenceFactory.OutlookPresenceFromOOMCalendar(calendar);
            bool returnThis = _PresenceDiffers(contact.Presence, newpresence);
            if (returnThis)
            {
                // When nothing changed, the contact keeps its old presence array.
                contact.Presence = newpresence;
            }
            return returnThis;
        }

        /// <summary>
        /// The miner calls this only when a registered contact has no folder yet. The lookup needs
        /// both the address book and the session.
        /// </summary>
        private IMAPIFolder _GetCalendarFolderFromContactID(ENTRYID contactid)
        {
            return CalendarMiner.GetCalendarFolderFromContactEntryID(this._addressBook, this._session, contactid);
        }

        private void _AddContact(IEnumerable<OutlookIntermediateContact> contacts)
        {
            // Change notifications are suppressed while adding, so observers see one change for
            // the whole batch instead of one per contact.
            this._contacts.BeginSuppressingChanges();
            foreach (OutlookIntermediateContact contact in contacts)
            {
                this._contacts.Add(contact.EntryID);
            }
            this._contacts.EndSuppressingChanges();
        }

        /// <summary>
        /// Also called directly from _Logoff with no work item.
        /// </summary>
        private void _DisposeOfFolders(IWorkItem workitem)
        {
            // The list is swapped out under the lock and disposed outside it. Callers on other
            // threads only enqueue folders, and the release happens on the worker thread.
            List<IMAPIFolder> folders = new List<IMAPIFolder>();
            lock (this._calendarFoldersToDispose)
            {
                folders.AddRange(this._calendarFoldersToDispose);
                this._calendarFoldersToDispose.Clear();
            }

            foreach (IMAPIFolder folder in folders)
            {
                if (null != folder)
                {
                    folder.Dispose();
                }
            }
        }

        ///<summary>
        ///Operation _StringFromProp converts an mapi Value representing a string into
        ///     a string
        /// </summary>
        /// <param name="Prop">string value to be returned as string</param>
        /// <returns>the contents of the Prop object as string.</returns>
        private string _StringFromProp(MAPI33.MapiTypes.Value Prop)
        {
            if (Prop is MAPI33.MapiTypes.MapiUnicode)
            {
                return (Prop as MAPI33.MapiTypes.MapiUnicode).Value;
            }
            if (Prop is MAPI33.MapiTypes.MapiString)
            {
                return (Prop as MAPI33.MapiTypes.MapiString).Value;
            }
            return "";
        }

        ///<summary>
        /// Operation _AddPhoneNumberToContact adds the phone number in Prop to the contact
        ///     under the appropriate type.
        /// </summary>
        /// <param name="contact">the contact to be modified</param>
        /// <param name="Prop">the property holding the phone number to be added.</param>
        /// <param name="outlookPhoneType">the type of phone number to be added.</param>
        private bool _AddPhoneNumberToContact(
           OutlookIntermediateContact contact,
           MAPI33.MapiTypes.Value Prop,
           ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType outlookPhoneType)
        {
            // Returns true only when a number was added. The parser ignores the result.
            bool populated = false;

            string phonenumber = _StringFromProp(Prop);

            // Remove all white space
            phonenumber = phonenumber.Trim();

            // Trim removes only leading and trailing white space, so "  555 0100 " becomes "555
            // 0100". A value that is empty after trimming is not added.
            if (!String.IsNullOrEmpty(phonenumber))
            {
                contact.PhoneNumbers.Add(
                    new KeyValuePair<ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType, string>
                        (outlookPhoneType, phonenumber));
                populated = true;
            }

            return populated;
        }

        ///<summary>
        ///Operation _AddEmailAddressToContact adds the email address in Prop to the contact
        ///     under the appropriate type.
        /// </summary>
        /// <param name="contact">the contact to be modified</param>
        /// <param name="Prop">the property holding the email address to be added.</param>
        /// <param name="outlookEmailType">the type of email address to be added.</param>
        private bool _AddEmailAddressToContact(
           OutlookIntermediateContact contact,
           MAPI33.MapiTypes.Value Prop,
           ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType outlookEmailType)
        {
            // Mirrors the phone-number helper but adds to EmailAddresses. An empty or missing
            // address leaves the contact unchanged.
            bool populated = false;

            string emailaddress = _StringFromProp(Prop);

            // Remove all white space
            emailaddress = emailaddress.Trim();

            if (!String.IsNullOrEmpty(emailaddress))
            {
                contact.EmailAddresses.Add(
                    new KeyValuePair<ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType, string>
                        (outlookEmailType, emailaddress));
                populated = true;
            }

            return populated;
        }

        ///<summary>
        /// Operation _AddSMSNumberToContact adds the SMS number in Prop to the contact
        ///     under the appropriate type.
        /// </summary>
        /// <param name="contact">the contact to be modified</param>
        /// <param name="Prop">the property holding the SMS phone number to be added.</param>
        /// <param name="outlookSMSType">the type of phone number to be added.</param>
        private bool _AddSMSNumberToContact(
           OutlookIntermediateContact contact,
           MAPI33.MapiTypes.Value Prop,
           ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookSMSType outlookSMSType)
        {
            // Follows the same trimming rule as the other helpers, but the number goes to
            // SMSPhoneNumbers, which the parser uses only for the mobile slot.
            bool populated = false;

            string phonenumber = _StringFromProp(Prop);

            // Remove all white space
            phonenumber = phonenumber.Trim();

            if (!String.IsNullOrEmpty(phonenumber))
            {
                contact.SMSPhoneNumbers.Add(
                    new KeyValuePair<ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookSMSType, string>
                        (outlookSMSType, phonenumber));
                populated = true;
            }

            return populated;
        }

        ///<summery> 
        /// Take an array of MapiTypes.Values and use them to populate an outlook contact object.
        ///</summery>
        /// PropVals is a pointer to Typed values returned from OOM for a contact or GAL entry.
        ///<returns>
        /// Returns an outlook contact object populated from the property values.
        ///</returns>
        private OutlookIntermediateContact
                _OutlookIntermediateContactFromPropValues(ENTRYID entry_id, MAPI33.MapiTypes.Value[] Props, bool editable)
        {
            // Builds a contact purely by position: 0 item id, 1 store id, 2 to 4 names, 5 to 7
            // email, 8 company, 9 title, 10 to 19 telephone numbers, with 17 as the mobile number.
            // Props must hold at least twenty values in this order, and a shorter array throws
            // IndexOutOfRangeException. Error or missing values become empty strings or are
            // skipped.
            OutlookIntermediateContact newcontact = new OutlookIntermediateContact(entry_id);
            newcontact.Editable = editable;

            // USE THE ORDERING OF TAGS ARRAY DEFINED IN INTOUCH CONTACTS PROPERTY STORE - Utils.ContactStore.cs
            // --------------------------------------------------------------------------------------
            // do not change the assignments - they are dependant on the mapping table
            // Item ID ----------------------------------------------------------------
            if (Props[0] is MAPI33.MapiTypes.MapiBinary)
            {
                // ItemEntryID stays unset when slot 0 is not binary.
                newcontact.ItemEntryID = ENTRYID.Create(Props[0]);
            }
            // Store ID ---------------------------------------------------------------
            newcontact.STORE_ENTRYID = Props[1] is MAPI33.MapiTypes.MapiBinary ? MAPI33.ENTRYID.Create(Props[1]).ToString() : "";

            // Display Name -----------------------------------------------------------
            newcontact.DISPLAY_NAME = Props[2] is MAPI33.MapiTypes.MapiUnicode ? (Props[2] as MAPI33.MapiTypes.MapiUnicode).Value : "";

            // Given Name (First Name) ------------------------------------------------
            newcontact.GIVEN_NAME = Props[3] is MAPI33.MapiTypes.MapiUnicode ? (Props[3] as MAPI33.MapiTypes.MapiUnicode).Value : "";

            // Surname ----------------------------------------------------------------
            newcontact.SURNAME = Props[4] is MAPI33.MapiTypes.MapiUnicode ? (Props[4] as MAPI33.MapiTypes.MapiUnicode).Value : "";
            // Remove all white space
            newcontact.DISPLAY_NAME = newcontact.DISPLAY_NAME.Trim();
            // Trimming happens after all three names are read, and names that were missing are
            // already empty strings.
            newcontact.GIVEN_NAME = newcontact.GIVEN_NAME.Trim();
            newcontact.SURNAME = newcontact.SURNAME.Trim();

            // Email Addresses
            // This block deals with messages with SMPT built in and those with exchange only addresses

            // Email Address 1 SMTP ---------------------------------------------------
            if (Props[5].PropTag == MAPI33.Tags.PR_ADDRTYPE_A)
            {
                // When slot 5 holds an ANSI address type, only one address is stored: slot 6 if
                // the type is "smtp" in any letter case, otherwise slot 7. For example, a type of
                // "SMTP" stores slot 6 as Email1.
                if ((Props[5] as MAPI33.MapiTypes.MapiString).Value.ToLower() == "smtp")
                {
                    _AddEmailAddressToContact(newcontact, Props[6], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType.Email1);
                }
                else
                {
                    _AddEmailAddressToContact(newcontact, Props[7], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType.Email1);
                }
            }
            else
            {
                // Without an address type, slots 5 to 7 are taken as up to three plain addresses,
                // Email1 to Email3.
                _AddEmailAddressToContact(newcontact, Props[5], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType.Email1);
                // Email Address 2 SMTP ---------------------------------------------------
                _AddEmailAddressToContact(newcontact, Props[6], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType.Email2);
                // Email Address 3 SMTP ---------------------------------------------------
                _AddEmailAddressToContact(newcontact, Props[7], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookEmailType.Email3);
            }

            // Company ----------------------------------------------------------
            newcontact.COMPANY_NAME = Props[8] is MAPI33.MapiTypes.MapiUnicode ? (Props[8] as MAPI33.MapiTypes.MapiUnicode).Value : "";

            // Job Title --------------------------------------------------------
            newcontact.TITLE = Props[9] is MAPI33.MapiTypes.MapiUnicode ? (Props[9] as MAPI33.MapiTypes.MapiUnicode).Value : "";

            // Telephone Numbers
            // Assistant Telephone Number ---------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[10], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.ASSISTANT_TELEPHONE_NUMBER);
            // Business Telephone Number 1---------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[11], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.BUSINESS_TELEPHONE_NUMBER);
            // Business Telephone Number 2---------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[12], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.BUSINESS2_TELEPHONE_NUMBER);
            // Car Telephone Number ---------------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[13], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.CAR_TELEPHONE_NUMBER);
            // Company Main Telephone Number ------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[14], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.COMPANY_MAIN_PHONE_NUMBER);
            // Home Telephone Number 1-------------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[15], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.HOME_TELEPHONE_NUMBER);
            // Home Telephone Number 2-------------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[16], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.HOME2_TELEPHONE_NUMBER);
            // Mobile Phone Number ----------------------------------------------------
            _AddSMSNumberToContact(newcontact, Props[17], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookSMSType.MOBILE_TELEPHONE_NUMBER);
            // Other Telephone Number -------------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[18], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.OTHER_TELEPHONE_NUMBER);
            // Primary Telephone Number -----------------------------------------------
            _AddPhoneNumberToContact(newcontact, Props[19], ZentaTor.BriraTia.Outlook.Contacts.Types.OutlookPhoneType.PRIMARY_TELEPHONE_NUMBER);

            // if names are empty, display record as the first (any) telephone number or email address
            IEnumerator<string> communication_enumerator = null;
            // The fallback source is chosen in a fixed order: email addresses first, then phone
            // numbers, then SMS numbers.
            if (newcontact.EmailAddresses.Count > 0)
            {
                communication_enumerator = newcontact.EmailAddresses.Values.GetEnumerator();
            }
            else if (newcontact.PhoneNumbers.Count > 0)
            {
                communication_enumerator = newcontact.PhoneNumbers.Values.GetEnumerator();
            }
            else if (newcontact.SMSPhoneNumbers.Count > 0)
            {
                communication_enumerator = newcontact.SMSPhoneNumbers.Values.GetEnumerator();
            }
            // Only a contact with no display, given or surname gets the fallback. For example, a
            // contact with no names and no email but one business number "555 0100" is displayed
            // as "555 0100". When there are several values, the first one the collection
            // enumerates is used.
            if (string.IsNullOrEmpty(newcontact.DISPLAY_NAME)
                && string.IsNullOrEmpty(newcontact.GIVEN_NAME)
                && string.IsNullOrEmpty(newcontact.SURNAME)
                && communication_enumerator != null)
            {
                communication_enumerator.Reset();
                if (communication_enumerator.MoveNext())
                {
                    newcontact.DISPLAY_NAME = communication_enumerator.Current;
                }
            }



            return newcontact;
        }
        #endregion //Contact Parsing

        #region IMAPI Tables
        /// <summary>
        /// Runs the table search on the worker thread and passes the search's changed flag to the
        /// callback on the main thread. Work items of other types are ignored.
        /// </summary>
        protected void _setTableSearchTerm(IWorkItem work_item)
        {
            SetTableSearchTermWorkItem ss_work_item = work_item as SetTableSearchTermWorkItem;
            if (ss_work_item != null)
            {
                bool changed = ss_work_item.Table.Search(ss_work_item.SearchTerm);
                MainThreadDispatcher.BeginInvoke((ThreadStart)delegate() { ss_work_item.Callback(changed); });
            }
        }

        /// <summary>
        /// Reads up to Count rows starting at FirstIndex from a table wrapper and returns them
        /// keyed by table index. For example, FirstIndex 40 and Count 3 give keys 40, 41 and 42, or
        /// fewer if the table ends. If MoveTo fails or any exception is thrown, the callback is
        /// never invoked.
        /// </summary>
        protected void _getContactsFromTable(IWorkItem work_item)
        {
            try
            {
                GetContactsFromTableWorkItem gc_work_item = work_item as GetContactsFromTableWorkItem;
                if (gc_work_item != null)
                {
                    MAPITableWrapper wrapper = gc_work_item.Table;
                    Dictionary<int, OutlookIntermediateContact> contacts = new Dictionary<int, OutlookIntermediateContact>();
                    
                    //If after shifting the rows in the table are we still have everything we wanted
                    if (wrapper.MoveTo(gc_work_item.FirstIndex))
                    {
                        // Keys start at the requested index and rise by one for each row read.
                        int index = gc_work_item.FirstIndex;

                        // The do-while always reads at least the first row, even when Count is
                        // zero.
                        do
                        {
                            MAPI33.MapiTypes.Value[] props = wrapper.Current;
                        
                            ENTRYID entry_id = null;

                            // Rows with at least 21 values and a container id in slot 20 are keyed
                            // by that id. All other rows are keyed by slot 0.
                            if (props.Length >= 21 && props[20].PropTag == MAPITableWrapper.PR_CONTAINER_ENTRYID)
                            {
                                entry_id = ENTRYID.Create(props[20]);
                            }
                            else
                            {
                                entry_id = ENTRYID.Create(props[0]);
                            }

                            // The converter always returns an object, so every row read is added,
                            // and the count and index advance together.
                            OutlookIntermediateContact cur_contact = _OutlookIntermediateContactFromPropValues(entry_id, props, wrapper.CanCreateContacts);

                            if (null != cur_contact)
                            {
                                contacts.Add(index, cur_contact);
                            }

                            index++;
                        } while (contacts.Count < gc_work_item.Count && wrapper.MoveNext());

                        MainThreadDispatcher.BeginInvoke((ThreadStart)delegate() { gc_work_item.Callback(contacts); });
                    }
                }
            }
            catch (Exception e)
            {
                InTouchApplicationLog.WriteCriticalEntry("Unhandled exception when creating OutlookIntermedateContact from props: " + e, LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.Connect, EventLogEntryType.Error);
            }
        }
        #endregion //IMAPI Tables

        #endregion //Worker Thread Main body

        #region THirdPartyServiceBase implementation
        public static readonly TimeSpan InitializationTimeout = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan UninitializationTimeout = TimeSpan.FromSeconds(5);

        public override string FriendlyNameID
        {
            get 
            {
                return "Outlook_ServiceFriendlyName";
            }
        }

        public override string ApplicationVersion
        {
            get
            {
                // Falls back to the base version until SetOutlookApp has supplied the application.
                return null != this._Outlook ? this._Outlook.Version : base.ApplicationVersion;
            }
        }

        public override string InternalServiceName
        {
            get { return "Outlook"; }
        }

        /// <summary>
        /// When the state turns to Faulting, the worker is asked to stop without waiting for it.
        /// The field is cleared so Initialize can start a new thread.
        /// </summary>
        protected override void OnAPIStateChanged(ServiceAPIState old_state,
                                                                ServiceAPIState new_state)
        {
            if (new_state == ServiceAPIState.Faulting)
            {
                if (null != this._workerThread)
                {
                    // The flag is set outside the lock, and the pulse then wakes the worker if it
                    // is waiting.
                    this._terminateWorkerThread = true;
                    lock (this._work_item_queue_critical_Section)
                    {
                        System.Threading.Monitor.PulseAll(this._work_item_queue_critical_Section);
                    }
                    // With the field cleared, a later UnInitialize finds no worker and throws,
                    // while Initialize may start a new one.
                    this._workerThread = null;
                }
            }
        }

        /// <summary>
        /// Checks that the dispatcher and the Outlook application are set and that no worker
        /// exists. A second Initialize while a worker is running throws.
        /// </summary>
        public override void Initialize()
        {
            if (null == this.MainThreadDispatcher)
            {
                throw new PhoneStarModelException("Could not initialize the Outlook service because the main thread dispatcher is not assigned!");
            }
            
            if (null == this._Outlook)
            {
                throw new ArgumentNullException("outlook app is null! Ensure you call SetOutlookApp() to set outlook app before making a call to Initialize()!");
            }

            if (null == this._workerThread)
            {
                // The state is set to Faulted before the process check, so a failed check leaves
                // the service Faulting and Unavailable with no worker started.
                this.APIState = ServiceAPIState.Faulted;
                //Check if Outlook process is started!
                Process[] processes = Process.GetProcessesByName("OUTLOOK");
                // Looks for processes named OUTLOOK. Without one, the service reports Unavailable
                // and Faulting and returns without starting a worker or throwing.
                if (0 == processes.Length)
                {
                    this.Status = ServiceAvailabilityStatus.Unavailable;
                    //Outlook service is unavailable
                    this.APIState = ServiceAPIState.Faulting;
                    InTouchApplicationLog.WriteCriticalEntry("Outlook service is transitioned to the faulting state because Outlook process is not running!",
                        LogDetailLevel.Minimal,
                        InTouchLogCategory.Administration,
                        InTouchEventIdOperation.Connect,
                        EventLogEntryType.Error);
                    return;
                }
                
                // The namespace is fetched on the calling thread before the worker starts.
                this._NameSpace = _Outlook.GetNamespace("MAPI");

                // Both flags are reset before the thread starts, so a restart after an earlier
                // shutdown accepts work again.
                this._terminateWorkerThread = false;
                this._allowWorkItemScheduling = true;
                this._workerThread = new Thread(_workerThreadProc);
                this._workerThread.Priority = ThreadPriority.Lowest;
                // The thread is STA because Outlook COM objects are apartment-bound, and the
                // worker makes the MAPI and Outlook calls.
                this._workerThread.SetApartmentState(ApartmentState.STA);    //Since we are using STA to access outlook COM interface, we need a Single Thread Apartment
                this._workerThread.Name = "Outlook worker";
                this._workerThread.Start();
            }
            else
            {
                throw new PhoneStarModelException("Wrong state!");
            }
        }

        public override void UnInitialize()
        {
            // Calling this without a running worker throws. A second UnInitialize, or one before
            // Initialize, is rejected.
            if (null != this._workerThread)
            {
                // Blocks until the worker has left its loop, cancelled the remaining items and
                // logged off.
                this._requestWorkThreadTermination(true);
                this._NameSpace = null;
                // Buffered change events are dropped, so TriggerUpdates after a restart does not
                // replay them.
                this._missedUpdates.Clear();
            }
            else
            {
                throw new PhoneStarModelException("Wrong state!");
            }
        }
        #endregion //THirdPartyServiceBase implementation

        #region IOutlookService implementation

        /// <summary>
        /// Must be called before Initialize. A null application throws ArgumentNullException.
        /// </summary>
        public void SetOutlookApp(_Application outlook_app)
        {
            if (outlook_app == null)
            {
                throw new ArgumentNullException();
            }
            this._Outlook = outlook_app;
        }

        /// <summary>
        /// sets the screen position and the active window.
        /// </summary>
        public void ShowContact(ENTRYID entryid)
        {
            // Runs on the calling thread through the namespace, so it needs a successful
            // Initialize. Every failure, including a null namespace, is logged instead of thrown.
            try
            {
                // The entry id's string form is used as the item id, with no store id.
                object contact_object = this._NameSpace.GetItemFromID(entryid.ToString(), null);
                if( contact_object != null)                         //Have to check for null explicitly
                {
                    ContactItem contact_item = contact_object as ContactItem;
                    if (contact_item != null)
                    {
                        // Display(false) opens the contact window without blocking.
                        contact_item.Display(false);
                        contact_item = null;
                    }
                    else
                    {
                        InTouchApplicationLog.WriteEntry("Couldn't cast contact_object to contact_item - can't display contact.",
                            LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.PresentContactCard, EventLogEntryType.Warning);
                    }

                    // The COM reference is released even when the item was not a contact.
                    Marshal.ReleaseComObject(contact_object);
                    contact_object = null;
                }
                else
                {
                    InTouchApplicationLog.WriteEntry("GetItemFromID() returned null - can't display contact.",
                        LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.PresentContactCard, EventLogEntryType.Warning);
                }
            }
            catch (Exception e)
            {
                InTouchApplicationLog.WriteEntry(string.Format("Error when trying to display contact \"{0}\" : {1}", entryid.ToString(), e), LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.PresentContactCard, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns whatever user the worker last read. The result is null before the first
        /// successful logon and after logoff.
        /// </summary>
        public void GetCurrentUser(out OutlookIntermediateContact current_user)
        {
            lock (this._currentUserLock)
            {
                current_user = this._currentUser;
            }
        }

        /// <summary>
        /// Builds and shows an unsent mail on the calling thread, adding each entry's EmailAddress
        /// as a recipient. Any exception, including one from a null contacts array, is logged and
        /// not rethrown.
        /// </summary>
        public void CreateEmail(IEmailContactEntry[] contacts, string subject)
        {
            try
            {
                MailItem mail_item = (MailItem)this._Outlook.CreateItem(OlItemType.olMailItem);

                if (mail_item != null)
                {
                    // An empty subject is passed to Outlook as null rather than as an empty
                    // string.
                    if (subject == "")
                    {
                        mail_item.Subject = null;
                    }
                    else
                    {
                        mail_item.Subject = subject;
                    }

                    foreach (IEmailContactEntry entry in contacts)
                    {
                        mail_item.Recipients.Add(entry.EmailAddress);
                    }

                    // The mail is shown non-modally and left for the user to send.
                    mail_item.Display(false);
                    mail_item = null;
                }
                else
                {
                    ApplicationLog<OutlookLogCategories>.WriteEntry("Unable to create email message - CreateItem() returned null", LogDetailLevel.Minimal,
                        OutlookLogCategories.CAT_INTERNAL, OutlookLogEventIDs.GeneralFailure, EventLogEntryType.Warning);
                }
            }
            catch (Exception e)
            {
                ApplicationLog<OutlookLogCategories>.WriteEntry("Unable to create email message - CreateItem() raised excaption: " + e.ToString(), LogDetailLevel.Minimal,
                        OutlookLogCategories.CAT_INTERNAL, OutlookLogEventIDs.GeneralFailure, EventLogEntryType.Error);
            }
        }

        public void CreateReminder(DateTime ReminderTime, IContact Contact, IPhoneNumberContactEntry ContactEntry, string Subject)
        {
            // Reminders are created on the worker thread at the highest priority, because the
            // request comes from a user action.
            this._scheduleWorkItem(new ScheduleCallbackReminderWorkItem(this._AddCallReminderToCalendar, ReminderTime, Contact, ContactEntry, Subject), QueuePriority.Immediate);
        }
        #endregion //IOutlookService implementation

        #region IOutlookContactProvider implementation
        public IEnumerable<MAPITableWrapper> ContactTables
        {
            get 
            {
                IEnumerable<MAPITableWrapper> tables;
                lock (this._contactTables)
                {
                    // A snapshot is returned, so callers can enumerate while the worker adds
                    // tables.
                    tables = new List<MAPITableWrapper>(_contactTables);
                }
                return tables;
            }
        }

        public void SetTableSearchTerm(MAPITableWrapper table, string search_term, MAPITableWrapperSearchTermDelegate callback)
        {
            // Queued at Immediate priority. _setTableSearchTerm later invokes the callback on the
            // main thread.
            this._scheduleWorkItem(new SetTableSearchTermWorkItem(this._setTableSearchTerm, table, search_term, callback), QueuePriority.Immediate);
        }

        public void GetContactsFromTable(MAPITableWrapper table, int first_index, int count, MAPITableWrapperGetContactsDelegate callback)
        {
            // Queued at Immediate priority. The callback receives the contacts on the main thread,
            // or is never called if the table cannot move to the first index.
            this._scheduleWorkItem(new GetContactsFromTableWorkItem(this._getContactsFromTable, table, first_index, count, callback), QueuePriority.Immediate);
        }
        #endregion

        #region IOOMModifablePresenceService implementation
        /// <summary>
        /// Adds one contact from a table to the known contacts. A failure while writing the trace
        /// entry is swallowed, so tracing cannot block the request.
        /// </summary>
        public void Include(MAPITableWrapper table, ENTRYID entry_id)
        {
            try
            {
                InTouchApplicationLog.WriteTraceEntry(string.Format("OutlookService Include(({0})\"{1}\", {2})", table.GetType().Name, table.FolderName, entry_id),
                    ZentaTor.BriraTia.LogUtils.LogDetailLevel.VeryVerbose,
                            ZentaTor.BriraTia.LogUtils.InTouchLogCategory.Administration,
                            ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.GetProperties,
                            EventLogEntryType.Information);
            }
            catch
            {
            }

            // Folder contacts go through the per-folder add path. Anything else is treated as a
            // global address list entry and opened from _gal.
            if (table is MAPIFolderWrapper)
            {
                //This should happen immedately - we do not want to fall behind and query object model missed events.
                this._scheduleWorkItem(new NewOrUpdatedContactWorkItem(_OOMFolderWrapperContactAdded, table as MAPIFolderWrapper, entry_id), QueuePriority.Immediate);
            }
            else
            {
                // The address-book path takes a list of ids, which here holds just one.
                List<ENTRYID> entryids = new List<ENTRYID>();
                entryids.Add(entry_id);
                this._scheduleWorkItem(new OpenAddressbookContactsWorkItem(
                    this._OpenAddressBookContacts,
                    this._gal,
                    entryids), QueuePriority.Immediate);
            }
            
        }

        /// <summary>
        /// Removes one contact and announces its deletion on the main thread.
        /// </summary>
        public void Exclude(MAPITableWrapper table, ENTRYID entry_id)
        {
            try
            {
                InTouchApplicationLog.WriteTraceEntry(string.Format("OutlookService Exclude(({0})\"{1}\", {2})", table.GetType().Name, table.FolderName, entry_id),
                    ZentaTor.BriraTia.LogUtils.LogDetailLevel.VeryVerbose,
                            ZentaTor.BriraTia.LogUtils.InTouchLogCategory.Administration,
                            ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.GetProperties,
                            EventLogEntryType.Information);
            }
            catch
            {
            }

            if (table is ABContainerWrapper)
            {
                lock (this._contacts)
                {
                    // Taken under the _contacts lock, as _Logoff does when it clears the list.
                    this._contacts.Remove(entry_id);
                }
            }

            // Deleted is raised for every table type. Only address-book entries are also removed
            // from _contacts.
            this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
            {
                OutlookContactChangeEventArgs ContactChanges = new OutlookContactChangeEventArgs(OutlookContactChangeType.Deleted);
                // The contact in the deletion event carries only the entry id.
                OutlookIntermediateContact item = new OutlookIntermediateContact(entry_id);
                ContactChanges.Add(item);
                this.RaiseOutlookContactChangeEvent(ContactChanges);
            });
        }

        /// <summary>
        /// Opens a new contact form in the Outlook folder behind the table, on the calling thread.
        /// Only folder wrappers whose table reports CanCreateContacts qualify. Every other case,
        /// and any exception, is logged rather than thrown.
        /// </summary>
        public void NewContact(MAPITableWrapper table, NewContactAddedDelegate contact_added)
        {
            if (table.CanCreateContacts)
            {
                InTouchApplicationLog.WriteEntry(string.Format("Attempting to create a contact in folder \"{0}\"", table.FolderName),
                    LogDetailLevel.VeryVerbose, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Information);

                
                MAPIFolderWrapper folderwrapper = table as MAPIFolderWrapper;
                if (folderwrapper != null)
                {
                    try
                    {
                        // The folder is looked up through the namespace by the wrapper's entry id
                        // string.
                        object folder_object = this._NameSpace.GetFolderFromID(folderwrapper.EntryID.ToString(), null);
                        if (folder_object != null)
                        {
                            MAPIFolder folder_item = folder_object as MAPIFolder;
                            if (folder_item != null)
                            {
                                Items folder_items = folder_item.Items;
                                if (folder_items != null)
                                {
                                    // Items.Add creates the contact in this folder through the
                                    // object model.
                                    object contact_object = folder_items.Add(OlItemType.olContactItem);
                                    if (contact_object != null)
                                    {
                                        ContactItem contact_item = contact_object as ContactItem;
                                        if (contact_item != null)
                                        {
                                            // The handler is created with the folder wrapper and
                                            // the new contact item before the form is shown.
                                            NewContactHandler contacthandler = new NewContactHandler(contact_added, folderwrapper, contact_item);

                                            contact_item.Display(false);
                                        }
                                        else
                                        {
                                            InTouchApplicationLog.WriteEntry(
                                                "Couldn't cast contact_object as contact_item",
                                                LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
                                        }
                                        contact_item = null;
                                    }
                                    else
                                    {
                                        InTouchApplicationLog.WriteEntry(
                                            "Couldn't create contact object",
                                            LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
                                    }

                                    // The Items collection reference is released after the form
                                    // has been shown.
                                    Marshal.ReleaseComObject(folder_items);
                                    folder_items = null;
                                }
                                else
                                {
                                    InTouchApplicationLog.WriteEntry(
                                        "Couldn't get folder Items collection",
                                        LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
                                }
                            }
                            else
                            {
                                InTouchApplicationLog.WriteEntry(
                                    "Couldn't cast folder_object as folder_item",
                                    LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
                            }

                            Marshal.ReleaseComObject(folder_object);
                            folder_object = null;
                        }
                        else
                        {
                            InTouchApplicationLog.WriteEntry(
                                "GetFolderFromID failed",
                                LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
                        }
                    }
                    catch (Exception e)
                    {
                        //Catch exceptions associated with the timing problem in GetFolderFromID() above
                        InTouchApplicationLog.WriteEntry(
                            string.Format("Exception attempting to create a contact in folder \"{0}\": {1}", table.FolderName, e.ToString()),
                            LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.PresentContactCard, EventLogEntryType.Error);
                    }
                }
                else
                {
                    InTouchApplicationLog.WriteEntry(
                        "Couldn't cast table as folder",
                        LogDetailLevel.Minimal, InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);

                    return;
                }
            }
            else
            {
                InTouchApplicationLog.WriteEntry("Can't add new contact - Directory is not writable", LogDetailLevel.Minimal,
                    InTouchLogCategory.Administration, InTouchEventIdOperation.GetProperties, EventLogEntryType.Error);
            }
        }

        public void TriggerUpdates()
        {
            // Buffered updates are replayed only once a listener exists. Until then they stay in
            // _missedUpdates.
            if (null != this.OutlookContactChangedEvent)
            {
                // Events are raised in the order they were buffered.
                foreach (OutlookContactChangeEventArgs changes in this._missedUpdates)
                {
                    this.OutlookContactChangedEvent(this, changes);
                }
                this._missedUpdates.Clear();
            }
        }
        #endregion //IOOMModifablePresenceService 

        #region IPresenceMiningService implementation
        /// <summary>
        /// Tests membership in _contacts without taking its lock.
        /// </summary>
        public bool IsPresenceEligible(ENTRYID entryid)
        {
            return this._contacts.Contains(entryid);
        }

        public TimeSpan MiningInterval
        {
            get
            {
                return this._MiningInterval;
            }
            set
            {
                // The new value takes effect the next time a worker registers the mining timer.
                if (this._MiningInterval != value)
                {
                    this._MiningInterval = value;
                }
            }
        }

        public IEnumerable<ENTRYID> GetPresenceEligableIDs()
        {
            // Returns the live list itself, not a copy.
            return this._contacts;
        }

        public void AddContactForCalendarMining(ENTRYID contactid)
        {
            // Only contacts already known in _contacts can be mined. Repeated adds of the same id
            // are ignored. The dictionary is changed under the lock that the miner takes.
            lock (this._calendarFolders)
            {
                if (!this._calendarFolders.ContainsKey(contactid) && this.IsPresenceEligible(contactid))
                {
                    OutlookIntermediateContact contact = new OutlookIntermediateContact(contactid);
                    this._calendarFolders.Add(contactid, new PresenceCalendarPair());
                    // A null calendar gives the baseline presence that the PresenceUpdate event
                    // below carries.
                    this._UpdateContactsPresence(contact, null);
                    List<OutlookIntermediateContact> contacts = new List<OutlookIntermediateContact>();
                    contacts.Add(contact);
                    // The event is queued through the dispatcher rather than raised inside this
                    // lock.
                    this.RaiseOutlookContactChangeEvent(contacts, OutlookContactChangeType.PresenceUpdate);
                }
            }
        }

        /// <summary>
        /// Each contact goes through the single-contact method, so each takes the lock separately,
        /// and each accepted contact gets its own event.
        /// </summary>
        public void AddContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts)
        {
            foreach (OutlookIntermediateContact contact in contacts)
            {
                this.AddContactForCalendarMining(contact.EntryID);
            }
        }

        public bool IsBeingMinedForPresence(ENTRYID contactid)
        {
            // Reads the dictionary without taking its lock.
            return this._calendarFolders.ContainsKey(contactid);
        }

        public void RemoveContactForCalendarMining(ENTRYID contactid)
        {
            // Wrapped in a one-element array so that the private overload handles single and batch
            // removal alike.
            this.RemoveContactsForCalendarMining(new ENTRYID[] { contactid });
        }

        public void RemoveContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts)
        {
            List<ENTRYID> entryids = new List<ENTRYID>();
            foreach (OutlookIntermediateContact contact in contacts)
            {
                entryids.Add(contact.EntryID);
            }
            this.RemoveContactsForCalendarMining(entryids);
        }

        /// <summary>
        /// Removes the given ids from mining. When any were removed, they are announced with one
        /// PresenceUpdate event, and their open folders are handed to the worker for release.
        /// Unknown ids are ignored, and the disposal item is queued even when nothing was removed.
        /// </summary>
        private void RemoveContactsForCalendarMining(IEnumerable<ENTRYID> contacts)
        {
            List<IMAPIFolder> folders = new List<IMAPIFolder>();
            List<OutlookIntermediateContact> removed_contacts = new List<OutlookIntermediateContact>();
            PresenceCalendarPair calendarPair;

            lock (this._calendarFolders)
            {
                foreach (ENTRYID entryid in contacts)
                {
                    if (this._calendarFolders.TryGetValue(entryid, out calendarPair))
                    {
                        this._calendarFolders.Remove(entryid);

                        if (null != calendarPair.CalendarFolder)
                        {
                            folders.Add(calendarPair.CalendarFolder);
                        }

                        OutlookIntermediateContact contact = new OutlookIntermediateContact(entryid);
                        removed_contacts.Add(contact);
                    }
                }
            }

            if (0 < removed_contacts.Count)
            {
                this.RaiseOutlookContactChangeEvent(removed_contacts, OutlookContactChangeType.PresenceUpdate);
            }
            //Own the release call in the Worker Thread after locking guards!
            lock (this._calendarFoldersToDispose)
            {
                this._calendarFoldersToDispose.AddRange(folders);
            }
            // Last priority puts the release behind every other queued item.
            this._scheduleWorkItem(new DelegateWorkItem(_DisposeOfFolders), QueuePriority.Last);
        }

        public void ReplaceContactsForCalendarMining(IEnumerable<OutlookIntermediateContact> contacts)
        {
            // Replace first clears everything, so contacts in both the old and new sets lose their
            // mined presence and start again from the baseline.
            this.ClearContactsForCalendarMining();
            this.AddContactsForCalendarMining(contacts);
        }

        /// <summary>
        /// Builds detached contacts carrying only the id and the last mined presence. The
        /// dictionary is enumerated without its lock.
        /// </summary>
        public IEnumerable<OutlookIntermediateContact> GetCalendarMiningContacts()
        {
            List<OutlookIntermediateContact> contacts = new List<OutlookIntermediateContact>();

            foreach (ENTRYID entry_id in this._calendarFolders.Keys)
            {
                PresenceCalendarPair pair = this._calendarFolders[entry_id];
                OutlookIntermediateContact contact = new OutlookIntermediateContact(entry_id);
                contact.Presence = pair.Presence;
                contacts.Add(contact);
            }

            return contacts;
        }

        /// <summary>
        /// Unlike removal, clearing raises no presence event. Folders are queued for the worker's
        /// disposal item at Last priority.
        /// </summary>
        public void ClearContactsForCalendarMining()
        {
            List<OutlookIntermediateContact> contact_list = new List<OutlookIntermediateContact>();

            lock (this._calendarFoldersToDispose)
            {
                // Entries whose folder was never opened add null here. _DisposeOfFolders skips
                // nulls.
                foreach (PresenceCalendarPair calendarFolder in this._calendarFolders.Values)
                {
                    // This runs under the disposal-list lock only. _calendarFolders itself is
                    // locked separately afterwards.
                    this._calendarFoldersToDispose.Add(calendarFolder.CalendarFolder);
                }
            }

            lock (this._calendarFolders)
            {
                this._calendarFolders.Clear();
            }
            this._scheduleWorkItem(new DelegateWorkItem(_DisposeOfFolders), QueuePriority.Last);
        }

        /// <summary>
        /// Raised on the main thread after any work item fails.
        /// </summary>
        public event EventHandler ErrorOccurred;

        /// <summary>
        /// Maps Outlook's offline flag to availability: offline gives Unavailable, and online gives
        /// Available.
        /// </summary>
        private void OutlookWorkingOfflineChange(bool workingoffline)
        {
            if (workingoffline)
            {
                this.Status = ServiceAvailabilityStatus.Unavailable;
            }
            else
            {
                this.Status = ServiceAvailabilityStatus.Available;
            }
        }

        /// <summary>
        /// Carries added, modified, deleted and presence-update batches. While it has no handler,
        /// batches are buffered until TriggerUpdates.
        /// </summary>
        public event EventHandler<OutlookContactChangeEventArgs> OutlookContactChangedEvent;
        /// <summary>
        /// Raised on the main thread after logon reads the user and whenever mining changes the
        /// user's presence.
        /// </summary>
        public event EventHandler<OutlookCurrentUserChangedEventArgs> OutlookCurrentUserChangedEvent;

        private void RaiseOutlookContactChangeEvent(OutlookContactChangeEventArgs ContactChanges)
        {
            // Events are raised only while Operating and when not Supressed. Everything else is
            // buffered for TriggerUpdates, including suppressed batches.
            if (null != this.OutlookContactChangedEvent
                && ServiceAPIState.Operating == base.APIState
                && OutlookContactChangeType.Supressed != ContactChanges.ChangeType)
            {
                this.OutlookContactChangedEvent(this, ContactChanges);
            }
            else
            {
                this._missedUpdates.Add(ContactChanges);
            }
        }
        /// <summary>
        /// The args are built inside the delegate, so the enumerable is read when the main thread
        /// runs it, not when this method is called.
        /// </summary>
        private void RaiseOutlookContactChangeEvent(IEnumerable<OutlookIntermediateContact> Contacts, OutlookContactChangeType ChangeType)
        {
            this.MainThreadDispatcher.BeginInvoke((ThreadStart)delegate()
                {
                    this.RaiseOutlookContactChangeEvent(new OutlookContactChangeEventArgs(Contacts, ChangeType));
                }
            );
        }
        #endregion //IPresenceMiningService implementation

        #region ITimeoutable implementation
        /// <summary>
        /// A repeating timer: Timeout keeps firing each interval until the worker calls
        /// UnScheduleObject.
        /// </summary>
        bool ITimeoutable.IsOneShot
        {
            get { return false; }
        }

        void ITimeoutable.Timeout(object state)
        {
            bool already_scheduled = false;
            lock(_calendar_mine_lock)
            {
                // At most one mining item is queued at a time. The flag is cleared by
                // _ClearMinerScheduled on completion, error or cancellation.
                if (this._is_calendar_mine_scheduled)
                {
                    already_scheduled = true;
                }
                else
                {
                    //Only put one work item of this type in the queue
                    this._is_calendar_mine_scheduled = true;
                }
            }
            if (!already_scheduled)
            {
                // Mining is queued as Immediate, so it runs ahead of queued contact loading
                // whenever the timer fires.
                _scheduleWorkItem(new DelegateWorkItem(this._MineCalendars, this._ClearMinerScheduled, this._ClearMinerScheduled), QueuePriority.Immediate);
            }
        }

        /// <summary>
        /// No state object is passed to Timeout.
        /// </summary>
        object ITimeoutable.State
        {
            get { return null; }
        }
        #endregion //ITimeoutable implementation
        
        #region Constructors
        public OutlookService(System.Windows.Threading.Dispatcher main_thread_dispatcher): base(main_thread_dispatcher)
        {
            // All four priorities must exist before use, because scheduling and dequeuing index
            // the dictionary directly.
            this._workItemQueues.Add(QueuePriority.Immediate, new Queue<IWorkItem>());
            this._workItemQueues.Add(QueuePriority.Sooner, new Queue<IWorkItem>());
            this._workItemQueues.Add(QueuePriority.Later, new Queue<IWorkItem>());
            this._workItemQueues.Add(QueuePriority.Last, new Queue<IWorkItem>());
        }
        #endregion //Constructors
    }

}
