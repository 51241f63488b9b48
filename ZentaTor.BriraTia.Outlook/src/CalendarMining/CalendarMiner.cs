/*
 * Finds a contact's Exchange calendar through Extended MAPI and reports which appointments cover a
 * given moment, falling back to Outlook Free/Busy data when the calendar yields nothing.
 * GetCalendarFolderFromContactEntryID turns a contact entry ID into distinguished names. It builds
 * and opens the user's home store through the first session store that exposes
 * IExchangeManageStore, then follows a receive folder to its appointment folder. MineCalendar
 * checks that folder's read access and collects non-recurring appointments spanning the time, plus
 * matching exceptions or pattern occurrences of recurring ones, into an OOMCalendar handed to the
 * callback. Named property tags are resolved per folder into the shared MAPINamedPropTags fields
 * before any restriction uses them, and a static _id prefixes every log line.
 */
using System;
using ZentaTor.BriraTia.Outlook.Errors;
using System.Diagnostics;
using ZentaTor.BriraTia.LogUtils;
using MAPI33;
using MapiTypes = MAPI33.MapiTypes;
using MapiRestrictions = MAPI33.MapiRestrictions;
using Microsoft.Office.Interop.Outlook;

namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    public class CalendarMiner
    {
        const int _SearchTimeout = 50000;

        /// <summary>
        /// Hash of the entry ID most recently passed to MineCalendar or
        /// GetCalendarFolderFromContactEntryID; it is shared by every call, so log lines carry
        /// whichever value was set last.
        /// </summary>
        static int _id;

        /// <summary>
        /// Every line is tagged with _id so the entries for one contact can be grouped, e.g. an
        /// entry hash of 12345 turns "ExtractFreeBusy" into "[12345] ExtractFreeBusy".
        /// </summary>
        protected static void WriteEntry(string Entry, EventLogEntryType logtype)
        {
            InTouchApplicationLog.WriteEntry(String.Format("[{0}] {1}", _id, Entry), 
                LogDetailLevel.LogTimingPerformance, 
                InTouchLogCategory.OutlookPhoneStarPlugIn,
                InTouchEventIdOperation.Statistics,
                logtype);
        }

        /// <summary>
        /// A MAPI property tag keeps the property ID in its high 16 bits and the type in its low 16
        /// bits. Tags from GetIDsFromNames carry only the ID, so OR-ing in the type makes a usable
        /// tag, e.g. 0x80050000 | 0x0003 gives 0x80050003.
        /// </summary>
        public static Tags IDAndTypeToTag(Tags tag, TagTypes tagtype)
        {
            int idvalue = (int)tag;
	        int typevalue = (int)tagtype;

	        return (Tags)(idvalue | typevalue);
        }


	    /// <summary>
	    /// Reads the entry's email address and home store, which serve as the mailbox and store
	    /// distinguished names. On any failure both come back empty, which GetUserMessageStore
	    /// treats as a reason to stop.
	    /// </summary>
	    private static void GetDistinguishedNames(IMAPIProp user, out string aMailboxDN, out string aMessagestoreDN)
	    {
		    MapiTypes.Value[] mailboxProps;

		    Error error = user.GetProps( new[] {Tags.PR_EMAIL_ADDRESS, Tags.PR_HOME_MDB}, MAPIProp.FLAGS.NONE, out mailboxProps);

		    if (error == Error.OK)
		    {
			    // Result order follows the requested tag order: index 0 is PR_EMAIL_ADDRESS and
			    // index 1 is PR_HOME_MDB.
			    aMailboxDN = mailboxProps[0].ToString();
			    aMessagestoreDN = mailboxProps[1].ToString();
		    }
		    else
		    {
                // S_ERRORSRETURNED means the call ran but some values are error placeholders, so
                // the array exists and can be logged.
                if (Error.S_ERRORSRETURNED == error)
                {
                    WriteEntry(string.Format("user.GetProps returned errors. Email: {0}, HomeMDB: {1} ", mailboxProps[0], mailboxProps[1]), EventLogEntryType.Error);
                }
                else
                {
                    WriteEntry("user.GetProps failed: " + error, EventLogEntryType.Error);
                }
                aMailboxDN = "";
                aMessagestoreDN = "";
		    }
	    }

	    /// <summary>
	    /// Walks the session's store table one row at a time looking for a store that exposes
	    /// IExchangeManageStore, then uses it to build an entry ID for the target mailbox and opens
	    /// that store. Returns true with UserMessageStore set only on success; the caller disposes
	    /// the opened store.
	    /// </summary>
	    private static bool GetUserMessageStore(IMAPISession session, string aMailboxDN, string aMessageStoreDN, out IMsgStore UserMessageStore)
	    {
		    bool success = false;
		    UserMessageStore = null;
		    // Empty names come from a failed GetDistinguishedNames, and without them no store
		    // entry ID can be built.
		    if (string.IsNullOrEmpty(aMailboxDN) || string.IsNullOrEmpty(aMessageStoreDN))
		    {
			    return success;
		    }

		    IMAPITable msgstore_table;
		    Error error = session.GetMsgStoresTable(MAPISession.FLAGS.NONE, out msgstore_table);

		    if (error == Error.OK)
		    {
			    using (msgstore_table)
			    {
				    // Column 0 becomes the entry ID and column 1 the display name, matching the
				    // row[0, 0] and row[0, 1] reads below.
				    error = msgstore_table.SetColumns(new[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);
				    if (error != Error.OK)
				    {
					    WriteEntry("Unable to set columns on message stores table: " + error, EventLogEntryType.Error);
					    return false;
				    }

				    bool morerows = true;

				    while (morerows)
				    {
					    MapiTypes.Value[,] row;
					    // A count of 1 returns at most one row; a row array of length zero marks
					    // the end of the table.
					    error = msgstore_table.QueryRows(1, MAPITable.FLAGS.NONE, out row);
					    if (error != Error.OK)
					    {
						    morerows = false;
						    continue;
					    }
					    if (row.Length > 0)
					    {
						    // The display name is used only in log text, so a missing or
						    // non-string value becomes empty.
						    string display_name = row[0, 1] is MapiTypes.MapiString ? ((MapiTypes.MapiString)row[0, 1]).Value : "";
						    IUnknown msgstore_as_unknown = null;
						    MAPI.TYPE msgstoreTypeRead = MAPI.TYPE.NULL;
						    /*
						     * Open message store
						     */
						    error = session.OpenEntry(ENTRYID.Create(row[0, 0]), Guid.Empty, MAPISession.FLAGS.NONE, ref msgstoreTypeRead, ref msgstore_as_unknown);

						    if (error != Error.OK)
						    {
							    if (!string.IsNullOrEmpty(display_name))
							    {
                                    WriteEntry(string.Format("Unable to open message store \"{0}\": {1}", display_name, error),
									    EventLogEntryType.Error);
							    }
							    else
							    {
								    WriteEntry("Unable to open message store: " + error, EventLogEntryType.Error);
							    }
							    // A store that cannot be opened is skipped, and the loop moves on
							    // to the next row.
							    continue;
						    }

						    using (msgstore_as_unknown)
						    {
							    using (IMsgStore msgstore = (IMsgStore)msgstore_as_unknown)
							    {
								    IExchangeManageStore exchangemgtstore = null;
								    try
								    {
									    // Stores that do not offer this interface raise here; they
									    // are logged and passed over so a later row can be tried.
									    exchangemgtstore = IExchangeManageStore.FromIMsgStore(msgstore);
								    }
								    catch (Exception ex)
								    {
									    WriteEntry("Unable to get IExchangeManageStore from IMsgStore, ex: " + ex, EventLogEntryType.Warning);
								    }

								    if (exchangemgtstore != null)
								    {
									    using (exchangemgtstore)
									    {
										    // HOME_LOGON requests an entry ID for the mailbox's
										    // home logon. The first store offering
										    // IExchangeManageStore decides the outcome, since
										    // failures below return false instead of trying
										    // another row.
										    ENTRYID UserStoreEntryID = null;
										    /*
										     * Create the user Message store entryID
										     */
										    error = exchangemgtstore.CreateStoreEntryID(aMessageStoreDN, aMailboxDN, ExchangeManageStore.FLAGS.HOME_LOGON, ref UserStoreEntryID);

										    if (error != Error.OK)
										    {
											    WriteEntry(string.Format("ExchangeManageStore.CreateStoreEntryID failed on \"{0}\": {1}", display_name, error), EventLogEntryType.Error);
											    return false;
										    }

										    // BEST_ACCESS requests the highest access granted, and
										    // NO_MAIL keeps the opened store out of mail sending
										    // and receiving.
										    error = session.OpenMsgStore(IntPtr.Zero, UserStoreEntryID, IMsgStore.IID, MAPISession.FLAGS.BEST_ACCESS | MAPISession.FLAGS.EXTENDED | MAPISession.FLAGS.NO_MAIL,
												    out UserMessageStore);

										    if (error != Error.OK)
										    {
											    WriteEntry(string.Format("OpenMsgStore after CreateStoreEntryID failed on \"{0}\": {1}", display_name, error), EventLogEntryType.Error);
											    return false;
										    }
									    }
									    // Reached only when both the entry ID creation and the
									    // store open succeeded.
									    return true;
								    }
							    }
						    }

					    }
					    else
					    {
						    morerows = false;
					    }
				    }
			    }
		    }
		    else
		    {
			    WriteEntry("Unable to get message stores table: " + error, EventLogEntryType.Error);
		    }
		    // Stays false when the table ends, or QueryRows fails, before any store supplied the
		    // interface.
		    return success;
	    }

	    /// <summary>
	    /// Return the calendar folder from the specified Message Store
	    /// </summary>

	    private static bool GetCalendarFolder(IMsgStore MessageStore, out IMAPIFolder CalendarFolder)
	    {
		    // The appointment folder is found indirectly: the receive folder for a message class
		    // is opened, and its PR_IPM_APPOINTMENT_ENTRYID property names the calendar.
		    IUnknown inbox_as_unknown = null;
		    MAPI.TYPE opentype = MAPI.TYPE.NULL;
		    IUnknown calendarFolderEIDAsUnknown = null;

		    bool success = false;
		    CalendarFolder = null;

		    ENTRYID pEIDFolder;
		    string pszReceiver;
            // Tries the "IPC" class first, then null for the default class. The loop breaks once a
            // calendar opens and goes on to the next class when the appointment folder cannot be
            // opened or its entry ID cannot be read. A failed GetReceiveFolder or inbox open ends
            // the search at once with false.
            foreach (string messageclass in new string[]{"IPC", null} )
		    {

			    /*
			     * Get Receive folder entryID
			     */
                Error error = MessageStore.GetReceiveFolder(messageclass, IMsgStore.FLAGS.NONE, out pEIDFolder,
				     out pszReceiver);

			    if (error != Error.OK)
			    {
                    WriteEntry(string.Format("MessageStore.GetReceiveFolder failed. recieve_folder = {0}, error = {1}",string.IsNullOrEmpty(messageclass)?"null":messageclass,error), 
                        EventLogEntryType.Warning);
				    return false;
			    }

			    /*
			     *  Open receive folder
			     */
			    error = MessageStore.OpenEntry(pEIDFolder, IMAPIFolder.IID, IMsgStore.FLAGS.NONE, ref opentype,
				    ref inbox_as_unknown);
			    if (error != Error.OK)
			    {
				    WriteEntry("Unable to Open inbox: " + error, EventLogEntryType.Error);
				    return false;
			    }

			    using (inbox_as_unknown)
			    {
				    IMAPIFolder mapi_inbox = IMAPIFolder.FromIUnknown(inbox_as_unknown);
				    using (mapi_inbox)
				    {
					    MapiTypes.Value[] Inbox_deid;
					    // Index 0 is the appointment folder's entry ID; index 1, the receive
					    // folder's display name, is used only in messages.
					    error = mapi_inbox.GetProps(new[] { Tags.PR_IPM_APPOINTMENT_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPIProp.FLAGS.NONE, out Inbox_deid);
					    if (error == Error.OK)
					    {
						    error = MessageStore.OpenEntry(ENTRYID.Create(Inbox_deid[0]), IMAPIFolder.IID, IMsgStore.FLAGS.NONE, ref opentype,
							     ref calendarFolderEIDAsUnknown);
						    if (error != Error.OK)
						    {
							    WriteEntry(string.Format("Unable to open appointment folder \"{1}\": {0}", error, Inbox_deid[1]), EventLogEntryType.Error);
							    // continue sends the search on to the next message class rather
							    // than failing.
							    continue;
						    }
						    using (calendarFolderEIDAsUnknown)
						    {
							    // success is set only here, so the method returns true only after
							    // an appointment folder has opened.
							    CalendarFolder = IMAPIFolder.FromIUnknown(calendarFolderEIDAsUnknown);
							    success = true;
							    break;
						    }
					    }
					    // Reached only when GetProps did not return OK. S_ERRORSRETURNED still
					    // fills the array, so its placeholder values are logged, while other
					    // errors leave the array unset.
					    if (Error.S_ERRORSRETURNED == error)
					    {
						    CalendarFolder = null;
						    WriteEntry(String.Format("Unable to get appointment entry id. Error {0}\n AppointmentEntryID: {1}\n DisplayName: {2}", error, Inbox_deid[0], Inbox_deid[1]), EventLogEntryType.Error);
					    }
					    else
					    {
						    CalendarFolder = null;
						    WriteEntry("Unable to get appointment entry id " + error, EventLogEntryType.Error);
					    }
				    }
			    }
		    }
		    return success;
	    }

	    /// <summary>
	    /// Fills calendar with appointments covering calendar_time. Non-recurring items whose start
	    /// and end bracket the time come first; then each recurring item contributes the exception
	    /// instances stored as its attachments, or, when none match, its recurrence pattern via
	    /// ExtractRecurringAppointment. Setup failures throw OutlookPhoneStarModelException, which
	    /// MineCalendar catches. calendar is replaced by a new OOMCalendar once the folder's IDs
	    /// are read.
	    /// </summary>
	    private static void ExtractAppointmentsFromMAPIFolder(DateTime calendar_time, IMAPIFolder mapi_calendar_folder, string email, ref OOMCalendar calendar)
	    {
            WriteEntry("ExtractAppointmentsFromMAPIFolder", EventLogEntryType.Information);
		    // setup and stage the call to QueryRows
		    IMAPITable mapi_calendar_table = null;        // needs to be released.

		    Error error = mapi_calendar_folder.GetContentsTable(0, out mapi_calendar_table);

		    if (error == Error.OK)
		    {
			    using (mapi_calendar_table)
			    {
				    WriteEntry("retrieving named properties", EventLogEntryType.Information);
				    var appointmentPropSet = new Guid("00062002-0000-0000-C000-000000000046");
				    var publicStringsPropSet = new Guid("00020329-0000-0000-C000-000000000046");
				    // Each named property is identified by a property set GUID plus either a
				    // numeric ID or a string name.
				    var namedProps = new MAPINAMEID[]
					    {
						    new MAPINAMEIDInt(appointmentPropSet, 33285),         //  PidLidBusyStatus
						    new MAPINAMEIDInt(appointmentPropSet, 33300),         //  PidLidAppointmentColor
						    new MAPINAMEIDInt(appointmentPropSet, 33301),         //  PidLidAppointmentSubType
						    new MAPINAMEIDInt(appointmentPropSet, 33315),         //  PidLidRecurring
						    new MAPINAMEIDString(publicStringsPropSet, "Keywords" ),
						    new MAPINAMEIDInt(appointmentPropSet, 33293),         //  PidLidAppointmentStartWhole
						    new MAPINAMEIDInt(appointmentPropSet, 33294),         //  PidLidAppointmentEndWhole
						    new MAPINAMEIDInt(appointmentPropSet, 33333),         //  PidLidClipStart
						    new MAPINAMEIDInt(appointmentPropSet, 33334),         //  PidLidClipEnd
						    new MAPINAMEIDInt(appointmentPropSet, 33329),         //  PidLidRecurrenceType
						    new MAPINAMEIDInt(appointmentPropSet, 33302),         //  PidLidAppointmentRecur
						    new MAPINAMEIDInt(appointmentPropSet, 33323),
					    };
				    var mapiTags = new Tags[namedProps.Length];

				    // The returned tags follow namedProps order, so mapiTags[0] through
				    // mapiTags[11] are mapped by position below; reordering namedProps requires
				    // reordering these assignments.
				    error = mapi_calendar_folder.GetIDsFromNames(namedProps, 0, out mapiTags);
				    if (error == Error.OK)
				    {
					    // The results go into shared static fields that the column list and
					    // restrictions below read, so this must run before those are built. Each
					    // call overwrites the values left by the previous folder.
					    MAPINamedPropTags.PR_SHOW_TIME_AS = IDAndTypeToTag(mapiTags[0], TagTypes.Int32);
					    MAPINamedPropTags.PR_LABEL = IDAndTypeToTag(mapiTags[1], TagTypes.Int32);
					    MAPINamedPropTags.PR_ALL_DAY = IDAndTypeToTag(mapiTags[2], TagTypes.Bool);
					    MAPINamedPropTags.PR_IS_RECURRING = IDAndTypeToTag(mapiTags[3], TagTypes.Bool);
					    MAPINamedPropTags.PR_KEYWORDS = IDAndTypeToTag(mapiTags[4], TagTypes.MV_Unicode);
					    MAPINamedPropTags.PR_START = IDAndTypeToTag(mapiTags[5], TagTypes.SysTime);
					    MAPINamedPropTags.PR_END = IDAndTypeToTag(mapiTags[6], TagTypes.SysTime);
					    MAPINamedPropTags.PR_RECURRENCE_START = IDAndTypeToTag(mapiTags[7], TagTypes.SysTime);
					    MAPINamedPropTags.PR_RECURRENCE_END = IDAndTypeToTag(mapiTags[8], TagTypes.SysTime);
					    MAPINamedPropTags.PR_RECURRENCE_TYPE = IDAndTypeToTag(mapiTags[9], TagTypes.Int32);
					    MAPINamedPropTags.PR_RECURRENCE_PATTERN = IDAndTypeToTag(mapiTags[10], TagTypes.Binary);
					    MAPINamedPropTags.PR_RECURRENCE_UNMODIFIED = IDAndTypeToTag(mapiTags[11], TagTypes.Bool);
				    }
				    else
				    {
					    throw new OutlookPhoneStarModelException("Could not get IDs for Named Properties", error);
				    }

				    // Column order matters: index 0 is the entry ID used to open recurring items,
				    // and indexes 1 and 2 are the start and end that exception handling
				    // overwrites. Rows are later copied by position up to CalendarColumnCount.
				    Tags[] @taglist = { /* our important tags */
						    //mapi property IDs
						    Tags.PR_ENTRYID,		        //  0
						    MAPINamedPropTags.PR_START, //startwhole
						    MAPINamedPropTags.PR_END,   //endwhole
						    MAPINamedPropTags.PR_SHOW_TIME_AS,
						    MAPINamedPropTags.PR_LABEL,//this seems to be the bit the icon is set to
						    MAPINamedPropTags.PR_ALL_DAY,
						    MAPINamedPropTags.PR_IS_RECURRING,
						    MAPINamedPropTags.PR_KEYWORDS,
						    Tags.PR_SUBJECT,  //  8
						    MAPINamedPropTags.PR_RECURRENCE_START,
						    MAPINamedPropTags.PR_RECURRENCE_END,
						    Tags.PR_STORE_ENTRYID,  
						    Tags.PR_LONGTERM_ENTRYID_FROM_TABLE
				    };

				    error = mapi_calendar_table.SetColumns(@taglist, MAPITable.FLAGS.NONE);
				    if (error != Error.OK)
				    {
					    throw new OutlookPhoneStarModelException("Unable to set rows on calendar", error);
				    }

				    // Appointment start and end are compared in UTC, so the local time is
				    // converted first.
				    DateTime current_time = (calendar_time).ToUniversalTime();

				    /* 
					    * Fetch Normal appointemtns from the data store
					    * 
					    */
				    MapiRestrictions.Restriction restrictStart = new MapiRestrictions.Compare(MAPINamedPropTags.PR_START,
						    MapiRestrictions.Compare.TYPES.LE,
						    new MapiTypes.MapiSysTime(MAPINamedPropTags.PR_START, current_time));
				    // Together with the start test, the window is start <= now < end. With now at
				    // 10:30, a 10:00 to 11:00 appointment matches, while one ending exactly at
				    // 10:30 does not, because the end must be strictly greater.
				    MapiRestrictions.Restriction restrictEnd = new MapiRestrictions.Compare(MAPINamedPropTags.PR_END,
						    MapiRestrictions.Compare.TYPES.GT,
						    new MapiTypes.MapiSysTime(MAPINamedPropTags.PR_END, current_time));
				    MapiRestrictions.Restriction restrictAnd = new MapiRestrictions.And ( restrictStart,	restrictEnd);
				    MapiRestrictions.Restriction restrictIsNotRecurring = new MapiRestrictions.Compare(MAPINamedPropTags.PR_IS_RECURRING,
						    MapiRestrictions.Compare.TYPES.EQ,
						    new MapiTypes.MapiBoolean(MAPINamedPropTags.PR_IS_RECURRING, false));
				    // Recurring items are left out here because they are handled separately below,
				    // item by item.
				    MapiRestrictions.Restriction restrictIsNotRecurringCalendar = new MapiRestrictions.And (restrictAnd, restrictIsNotRecurring);

				    error = mapi_calendar_table.Restrict(restrictIsNotRecurringCalendar, 0);
				    int rowcount = -1;
				    // Rewinds the cursor so QueryRows reads from the first row that passes the
				    // restriction.
				    error = mapi_calendar_table.SeekRow(MAPITable.SEEK.BEGINNING, 0, ref rowcount);
				    if (error != Error.OK)
				    {
					    throw new OutlookPhoneStarModelException("Unable to seek to start of calendar table", error);
				    }

				    MapiTypes.Value[] calendar_info;
				    // The folder's own entry ID and its store entry ID identify the calendar in
				    // the OOMCalendar built next.
				    error = mapi_calendar_folder.GetProps(new[] { Tags.PR_ENTRYID, Tags.PR_STORE_ENTRYID }, MAPIProp.FLAGS.NONE, out calendar_info);
				    if (error != Error.OK)
				    {
					    WriteEntry("Unable to seek to getprops on calendar folder: " + error, EventLogEntryType.Error);
					    throw new OutlookPhoneStarModelException("Unable to seek to getprops on calendar folder", error);
				    }

				    // The email is whatever the caller passed; MineCalendar passes an empty
				    // string.
				    calendar = new OOMCalendar(email, calendar_info[0].ToString(), calendar_info[1].ToString());

				    if (ExtractAppointments(mapi_calendar_table, calendar))
				    {
					    WriteEntry("Regular Appointments found: " + calendar.GetEntryCount(), EventLogEntryType.Information);
				    }
				    else
				    {
					    WriteEntry("no regular Appointments found", EventLogEntryType.Information);
				    }


				    /* 
					    * Checking for appointmetns on a recurence range
					    * 
					    */
				    restrictIsNotRecurring = new MapiRestrictions.Compare(MAPINamedPropTags.PR_IS_RECURRING,
						    MapiRestrictions.Compare.TYPES.EQ,
						    new MapiTypes.MapiBoolean(MAPINamedPropTags.PR_IS_RECURRING, true));

				    // The restriction is replaced, not combined, so every recurring item is
				    // visited regardless of its dates; whether an item covers the time is decided
				    // per item.
				    error = mapi_calendar_table.Restrict(restrictIsNotRecurring, 0); // no good for appointments with recurrence pattern
				    error = mapi_calendar_table.SeekRow(MAPITable.SEEK.BEGINNING, 0, ref rowcount);
				    if (error != Error.OK)
				    {
					    throw new OutlookPhoneStarModelException("Unable to seek to start of calendar table: ", error);
				    }

				    MapiTypes.Value[,] row_result = null;
				    bool morerows = true;
				    // From here on, calendar_time itself, not its UTC form, is compared with the
				    // times read from each item's attachments.
				    current_time = calendar_time;
				    while (error == Error.OK && morerows != false)
				    {
					    // one at a time
					    error = mapi_calendar_table.QueryRows(1, MAPITable.FLAGS.NONE, out row_result);
					    if (error == Error.OK)
					    {
						    if (row_result.Length > 0)
						    {
							    IUnknown mapi_item_as_unknown = null;
							    /*
							     * Open up an recurring event
							     */

							    var calendarTypeRead = MAPI.TYPE.NULL;
							    // Column 0 of the row is PR_ENTRYID, the first tag in the column
							    // list.
							    ENTRYID recurring_event = ENTRYID.Create(((MapiTypes.MapiBinary)row_result[0, 0]).Value);
							    error = mapi_calendar_folder.OpenEntry(recurring_event, Guid.Empty, MAPIContainer.FLAGS.NONE, ref calendarTypeRead, ref mapi_item_as_unknown);
							    using (mapi_item_as_unknown)
							    {
								    var mapi_item = (IMessage)mapi_item_as_unknown;
								    using (mapi_item)
								    {
									    if (error == Error.OK)
									    {
										    
										    bool bFoundEvent = false;
										    IMAPITable mapi_attachment_table = null;
										    // Exceptions to a recurring series are stored as
										    // attachments, whose exception start and end times
										    // mark the changed instance.
										    error = mapi_item.GetAttachmentTable(Message.FLAGS.NONE, ref mapi_attachment_table);
										    if (error == Error.OK)
										    {
											    using (mapi_attachment_table)
											    {
												    Tags[] attach_table_tags = { Tags.PR_EXCEPTION_STARTTIME, /* 0 */ Tags.PR_EXCEPTION_ENDTIME /* 1 */ };
												    error = mapi_attachment_table.SetColumns(attach_table_tags, MAPITable.FLAGS.NONE);
												    if (error != Error.OK)
												    {
													    throw new OutlookPhoneStarModelException("Unable to set rows on calendar for " + email + ". ", error);
												    }
												    int iCount = 0;
												    error = mapi_attachment_table.GetRowCount(ref iCount);
												    if (error != Error.OK)
												    {
													    throw new OutlookPhoneStarModelException("Can't restrict attachment table", error);
												    }

												    // Items with no attachments have no exceptions and
												    // go straight to the recurrence pattern check.
												    if (iCount > 0)
												    {

													    MapiTypes.Value[,] attachments = null;
													    bool bMoreAttachments = true;
													    while (error == Error.OK && bMoreAttachments != false)
													    {
														    error = mapi_attachment_table.QueryRows(1, MAPITable.FLAGS.NONE, out attachments);
														    if (attachments.Length > 0)
														    {
															    // Each matching exception reuses the series row, so
															    // subject, keywords and status come from the series
															    // while the start and end columns take the
															    // exception's times.
															    MapiTypes.Value[] calendar_row = new MapiTypes.Value[OOMCalendarEntry.CalendarColumnCount];

															    for (int i = 0; i < OOMCalendarEntry.CalendarColumnCount; i++)
															    {
																    calendar_row[i] = row_result[0, i];
															    }
															    // The times written into columns 1 and 2 keep these
															    // clock fields but are marked DateTimeKind.Local,
															    // and sub-second parts are dropped.
															    DateTime calendar_start_date = ((MapiTypes.MapiSysTime)attachments[0, 0]).Value;
															    DateTime calendar_end_date = ((MapiTypes.MapiSysTime)attachments[0, 1]).Value;
															    ((MapiTypes.MapiSysTime)calendar_row[1]).Value = new DateTime(calendar_start_date.Year, calendar_start_date.Month, calendar_start_date.Day, calendar_start_date.Hour, calendar_start_date.Minute, calendar_start_date.Second, DateTimeKind.Local);
															    ((MapiTypes.MapiSysTime)calendar_row[2]).Value = new DateTime(calendar_end_date.Year, calendar_end_date.Month, calendar_end_date.Day, calendar_end_date.Hour, calendar_end_date.Minute, calendar_end_date.Second, DateTimeKind.Local);

															    // This is the same half-open window as for single
															    // appointments: an exception from 9:00 to 9:30
															    // matches at 9:00 but not at 9:30.
															    if (calendar_start_date <= calendar_time && calendar_time < calendar_end_date)
															    {
																    OOMCalendarEntry new_entry = OOMCalendarEntry.CreateFromRow(calendar_row);
																    if (null != new_entry)
																    {
																	    calendar.AddEntry(new_entry);
																	    bFoundEvent = true;
																    }
															    }
														    }
														    else
														    {
															    bMoreAttachments = false;
														    }
													    }

												    }
											    }
										    }
										    else
										    {
											    WriteEntry("mapi_item.GetAttachmentTable failed: " + error, EventLogEntryType.Error);
										    }

										    // The recurrence pattern is consulted only when no
										    // exception covered the time; && short-circuits, so
										    // ExtractRecurringAppointment is not called once an
										    // exception entry was added.
										    if (!bFoundEvent && !ExtractRecurringAppointment(calendar_time, calendar, mapi_item))
										    {
											    WriteEntry("ExtractRecurringAppointment added nothing", EventLogEntryType.Information);
										    }

									    }
									    else
									    {
										    WriteEntry("mapi_calendar_folder.OpenEntry failed: " + error, EventLogEntryType.Error);
									    }
								    }
							    }

						    }
						    else
						    {
							    morerows = false;
						    }
					    }
					    else
					    {
						    morerows = false;
					    }
				    }
			    }
		    }
		    else
		    {
			    WriteEntry("mapi_calendar_folder.GetContentsTable Failed: " + error, EventLogEntryType.Error);
		    }
	    }

	    /// <summary>
	    /// Reads the restricted table one row at a time and copies the first CalendarColumnCount
	    /// columns into an array for OOMCalendarEntry.CreateFromRow; rows that come back null are
	    /// skipped. Returns true if at least one entry was added, and stops at the first empty read
	    /// or error.
	    /// </summary>
	    private static bool ExtractAppointments(IMAPITable mapi_calendar_table, OOMCalendar calendar)
	    {
		    bool success = false;

		    MapiTypes.Value[,] row_result = null;
		    bool morerows = true;
		    Error error;
		    do
		    {
			    error = mapi_calendar_table.QueryRows(1, MAPITable.FLAGS.NONE, out row_result);
			    if (error == Error.OK)
			    {
				    if (row_result.Length > 0)
				    {
					    var calendar_row = new MapiTypes.Value[OOMCalendarEntry.CalendarColumnCount];
					    for (int i = 0; i < OOMCalendarEntry.CalendarColumnCount; i++)
					    {
						    calendar_row[i] = row_result[0, i];
					    }
					    var entry = OOMCalendarEntry.CreateFromRow(calendar_row);
					    if (null != entry)
					    {
						    calendar.AddEntry(entry);
						    success = true;
					    }
				    }
				    else
				    {
					    Trace.WriteLine("QueryRows returned Table with Length 0");
					    morerows = false;
				    }
			    }
			    else
			    {
				    Trace.WriteLine("error return from QueryRows " + error, "Error");
				    morerows = false;
			    }
		    } while ((error == Error.OK) && (morerows != false));
		    return success;
	    }

	    /// <summary>
	    /// Finds the free/busy message whose email property equals emailaddress and passes it to
	    /// ExtractAppointmentsFromFreeBusyMessage. Returns true once that message was opened and
	    /// read, and false on any failed step or when a single row did not come back.
	    /// </summary>
	    private static bool GetFreeBusyData(IMAPISession session, DateTime calendar_time, IMAPIFolder FreeBusyFolder, string emailaddress, ref OOMCalendar calendar)
	    {
		    WriteEntry("Attempting Free/Busy lookup for " + emailaddress, EventLogEntryType.Error);

		    IMAPITable fbfolder_contents;
		    Error error = FreeBusyFolder.GetContentsTable(MAPIContainer.FLAGS.NONE, out fbfolder_contents);
		    if (error != Error.OK)
		    {
			    WriteEntry("FreeBusyFolder.GetContentsTable failed: " + error, EventLogEntryType.Error);
			    return false;
		    }

		    var tags = OOMCalendarEntry.PR_FREEBUSY_EMAIL_ADDRESS;
		    var restriction = new MapiRestrictions.Compare(tags, MapiRestrictions.Compare.TYPES.EQ,
				    new MapiTypes.MapiString(tags, emailaddress));

		    using (fbfolder_contents)
		    {
			    // FindRow moves the table cursor to the first matching row, so the QueryRows below
			    // reads that row rather than the first row of the table.
			    error = fbfolder_contents.FindRow(restriction, 0, MAPITable.FLAGS.NONE);
			    if (error != Error.OK)
			    {
				    WriteEntry("ContentsTable.FindRow failed : {0}" + error, EventLogEntryType.Error);
				    return false;
			    }
			    error = fbfolder_contents.SetColumns(new[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);
			    if (error != Error.OK)
			    {
				    WriteEntry("ContentsTable.SetColumns failed" + error, EventLogEntryType.Error);
				    return false;
			    }

			    MapiTypes.Value[,] matchingRow;
			    error = fbfolder_contents.QueryRows(1, MAPITable.FLAGS.NONE, out matchingRow);
			    if (error != Error.OK)
			    {
				    WriteEntry("ContentsTable.QueryRows failed" + error, EventLogEntryType.Error);
				    return false;
			    }

			    // Length of a two-dimensional array counts every cell: one row of the two columns
			    // set above gives 2, while no row gives 0.
			    if (matchingRow.Length == 2)
			    {
				    var typeRead = MAPI.TYPE.NULL;
				    IUnknown itemsAsUnknown = null;
				    error = session.OpenEntry(ENTRYID.Create(matchingRow[0, 0]), IMessage.IID, MAPISession.FLAGS.NONE, ref typeRead, ref itemsAsUnknown);
				    if (error != Error.OK)
				    {
					    WriteEntry(string.Format("session.OpenEntry failed for Free/Busy item \"{0}\", error: {1}", matchingRow[0, 1], error), EventLogEntryType.Error);
					    return false;
				    }

				    using (itemsAsUnknown)
				    {
					    var fbmessage = IMessage.FromIUnknown(itemsAsUnknown);
					    using (fbmessage)
					    {
						    ExtractAppointmentsFromFreeBusyMessage(calendar_time, fbmessage, calendar);
					    }
					    return true;
				    }
			    }
		    }

		    return false;
	    }

	    /// <summary>
	    /// Get the Outlook folder that the Free/Busy information is in. 
	    /// </summary>
	    /// <param name="session">The Outlook session</param>
	    /// <returns>The found folder or null</returns>
	    private static IMAPIFolder GetFreeBusyFolder(IMAPISession session)
	    {
		    IUnknown calendarFolderEIDAsUnknown = null;
		    MAPI.TYPE opentype = MAPI.TYPE.NULL;

		    byte[] public_store_provider_guid = new byte[] { 0x78, 0xB2, 0xFA, 0x70, 0xAF, 0xF7, 0x11, 0xCD, 0x9B, 0xC8, 0x00, 0xAA, 0x00, 0x2F, 0xC4, 0x5A };

		    IMAPITable msgstore_table;
		    
		    Error error = session.GetMsgStoresTable(MAPISession.FLAGS.NONE, out msgstore_table);
		    if (error != Error.OK)
		    {
			    WriteEntry("session.GetMsgStoresTable failed:" + error, EventLogEntryType.Error);
			    return null;
		    }
		    using (msgstore_table)
		    {
			    // The stores table is narrowed to rows whose PR_MDB_PROVIDER equals the byte array
			    // above.
			    MapiRestrictions.Restriction restrict = new MapiRestrictions.Compare(
				    Tags.PR_MDB_PROVIDER,
				    MapiRestrictions.Compare.TYPES.EQ,
				    new MapiTypes.MapiBinary(Tags.PR_MDB_PROVIDER, public_store_provider_guid));
			    error = msgstore_table.Restrict(restrict, 0);
			    if (error != Error.OK)
			    {
				    WriteEntry("StoresTable.Restrict failed: " + error, EventLogEntryType.Error);
				    return null;
			    }


			    error = msgstore_table.SetColumns(new[] { Tags.PR_ENTRYID }, MAPITable.FLAGS.NONE);
			    if (error != Error.OK)
			    {
				    WriteEntry("StoresTable.SetColumns failed" + error, EventLogEntryType.Error);
				    return null;
			    }

			    MapiTypes.Value[,] msgstore;
			    // Only the first matching store is used.
			    error = msgstore_table.QueryRows(1, MAPITable.FLAGS.NONE, out msgstore);
			    if (error != Error.OK)
			    {
				    WriteEntry("StoresTable.QueryRows failed" + error, EventLogEntryType.Error);
				    return null;
			    }

			    IMsgStore mapi_msg_store;
			    error = session.OpenMsgStore(IntPtr.Zero, ENTRYID.Create(msgstore[0, 0]), IMsgStore.IID, MAPISession.FLAGS.NONE, out mapi_msg_store);
			    if (error != Error.OK)
			    {
				    WriteEntry("session.OpenMsgStore failed: " + error, EventLogEntryType.Error);
				    return null;
			    }

			    using (mapi_msg_store)
			    {
				    MapiTypes.Value[] free_busy_folder_eid;
				    // The store property holds the entry ID of the free/busy folder, which is then
				    // opened through the session rather than the store.
				    error = mapi_msg_store.GetProps(new[] { Tags.PR_FREE_BUSY_FOR_LOCAL_SITE_ENTRYID }, MAPIProp.FLAGS.NONE, out free_busy_folder_eid);
				    if (error != Error.OK)
				    {
					    WriteEntry("Provider.GetProps failed: " + error, EventLogEntryType.Error);
					    return null;
				    }

				    error = session.OpenEntry(ENTRYID.Create(free_busy_folder_eid[0]), IMAPIFolder.IID, MAPISession.FLAGS.NONE, ref opentype, ref calendarFolderEIDAsUnknown);
				    if (error != Error.OK)
				    {
					    WriteEntry("session.OpenEntry failed for Free/Busy folder:" + error, EventLogEntryType.Error);
					    return null;
				    }

				    using (calendarFolderEIDAsUnknown)
				    {
					    return IMAPIFolder.FromIUnknown(calendarFolderEIDAsUnknown);
				    }

			    }
		    }

	    }

	    /// <summary>
	    /// Reads three pairs of free/busy properties, each a month list plus matching event data.
	    /// Each pair goes to OOMCalendarEntry.FromFreeBusyData with the status it stands for:
	    /// tentative, then busy, then out of office. If GetProps fails, nothing is added.
	    /// </summary>
	    private static void ExtractAppointmentsFromFreeBusyMessage(DateTime calendar_time, IMessage FreeBusyMessage, OOMCalendar calendar)
	    {
		    // read the monthly free/busy blocks of the Free/Busy message
		    Tags[] taglist =
				    {
					    OOMCalendarEntry.PR_FREEBUSY_TENTITATIVE_MONTHS,
					    OOMCalendarEntry.PR_FREEBUSY_TENTITATIVE_EVENTS,
					    OOMCalendarEntry.PR_FREEBUSY_BUSY_MONTHS,
					    OOMCalendarEntry.PR_FREEBUSY_BUSY_EVENTS,
					    OOMCalendarEntry.PR_FREEBUSY_OOO_MONTHS,
					    OOMCalendarEntry.PR_FREEBUSY_OOO_EVENTS,
				    };

		    MapiTypes.Value[] FreeBusyInfo;

		    Error error = FreeBusyMessage.GetProps(taglist, MAPIProp.FLAGS.NONE, out FreeBusyInfo);
		    if (error != Error.OK)
		    {
                WriteEntry("FreeBusyMessage.GetProps failed" + error, EventLogEntryType.Error);
			    return;
		    }

            // get the tentatively busy info from the Properties object.
            MapiTypes.MapiInt16Array firstpart = (MapiTypes.MapiInt16Array)FreeBusyInfo[0];
            // Indexes 0 to 5 follow taglist, so each even index is a month list and the next odd
            // index holds its event data; the tag list and these indexes must change together.
            MapiTypes.MapiBinaryArray secondpart = (MapiTypes.MapiBinaryArray)FreeBusyInfo[1];

            // extract the times and insert those entries for this time in the calendar structure
            OOMCalendarEntry.FromFreeBusyData(calendar_time, firstpart, secondpart, calendar, OlBusyStatus.olTentative);
    
            // same for the busy entries
            firstpart = (MapiTypes.MapiInt16Array)FreeBusyInfo[2];
            secondpart = (MapiTypes.MapiBinaryArray)FreeBusyInfo[3];

                // extract the times and insert those entries for this time in the calendar structure
            OOMCalendarEntry.FromFreeBusyData(calendar_time, firstpart, secondpart, calendar, OlBusyStatus.olBusy);

            // same for the out of office entries
            firstpart = (MapiTypes.MapiInt16Array)FreeBusyInfo[4];
            secondpart = (MapiTypes.MapiBinaryArray)FreeBusyInfo[5];

            // extract the times and insert those entries for this time in the calendar structure
            OOMCalendarEntry.FromFreeBusyData(calendar_time, firstpart, secondpart, calendar, OlBusyStatus.olOutOfOffice);
        }

	    /// <summary>
	    /// Uses the Outlook object model's free/busy string for an Exchange recipient, finds the
	    /// run of identical slots around calendar_time, and reports it to CalendarUpdated as a
	    /// one-entry calendar. Any exception is swallowed, leaving the callback uncalled. A free
	    /// slot, or an unresolved or non-Exchange recipient, also reports nothing.
	    /// </summary>
	    private static void ExtractFreeBusy(NameSpace nameSpace, DateTime calendar_time, CalendarUpdateEvent CalendarUpdated, string entryId)
	    {
            WriteEntry("ExtractFreeBusy", EventLogEntryType.Information);
		    try
		    {
			    global::Microsoft.Office.Interop.Outlook.Recipient recipient = nameSpace.GetRecipientFromID(entryId);
			    recipient.Resolve();
			    if (recipient.Resolved && recipient.AddressEntry.Type == "EX")
			    {
				    // Requesting 5-minute intervals in the complete format gives one digit per
				    // slot, with '0' meaning free; the code indexes the string from midnight of
				    // calendar_time's date.
				    string fb = recipient.AddressEntry.GetFreeBusy(calendar_time, 5, true);

				    // Minutes since midnight divided by 5 pick the slot: 10:32 is 632 minutes,
				    // giving index 126.
				    TimeSpan ts = calendar_time - calendar_time.Date;
				    int busy_index = 0;

				    // the free/busy string holds one character per 5 minute slot
				    busy_index = (int)(ts.TotalMinutes / 5);

				    int len = fb.Length;
				    if ((busy_index >= 0) && (busy_index < len))
				    {
					    char val = fb[busy_index];
					    if (val != '0')
					    {
						    int index = busy_index;
						    // The backward walk stops on the first slot with a different digit, or
						    // at slot 0; the block start is taken as the slot after the one where
						    // it stopped.
						    for (; (index > 0) && (fb[index] == val); index--) // find the beginning of the block
						    {
						    }

						    // busy_index ends on the first slot past the block, or at the string
						    // length.
						    for (busy_index++; (busy_index < len) && (fb[busy_index] == val); busy_index++) // find the end of the block
						    {
						    }

						    // Example: for a run over slots 120 to 131 seen from slot 126, the
						    // backward walk stops at 119 and the forward walk at 132, giving 10:00
						    // to 11:00.
						    DateTime startDateTime = calendar_time.Date.AddMinutes(5 * (index + 1));
						    DateTime endDateTime = calendar_time.Date.AddMinutes(5 * busy_index);

						    // The calendar carries no email or IDs because it is built from
						    // free/busy slots rather than from a folder.
						    var calendar = new OOMCalendar("", "", "");
						    // Any non-free digit other than '1' and '3' is reported as busy.
						    OlBusyStatus busyStatus = OlBusyStatus.olBusy;
						    switch (val)
						    {
						        case '1': 
							        busyStatus = OlBusyStatus.olTentative;
							        break;
						        case '3':
							        busyStatus = OlBusyStatus.olOutOfOffice;
							        break;
						    }

						    calendar.AddEntry(new OOMCalendarEntry(startDateTime, endDateTime, busyStatus));

						    // This call is separate from the one in MineCalendar, which may also
						    // report the MAPI calendar afterwards.
						    CalendarUpdated(calendar);
					    }
				    }
			    }
		    }
		    catch
		    {
		    }
	    }

	    /// <summary>
	    /// Returns the instance-th given weekday of the month, where 5 means the last one.
	    /// Instances 1 to 4 start at day 1 + (instance - 1) * 7 and step forward: if the 1st is a
	    /// Wednesday, the second Tuesday search starts on the 8th and moves six days to the 14th.
	    /// Instance 5 starts on the month's last day and steps back.
	    /// </summary>
	    private static DateTime GetNthOccuranceOfDayInMonth(int instance /* 1-5 */, DayOfWeek dayOfWeek /* day of the week */, int year, int month)
	    {
		    var dateTime = new DateTime(year, month, 1);
		    if (instance == 5)
		    {
			    dateTime = dateTime.AddDays(DateTime.DaysInMonth(year, month) - 1);
			    while (dateTime.DayOfWeek != dayOfWeek)
			    {
				    dateTime = dateTime.AddDays(-1);
			    }
		    }
		    else
		    {
			    dateTime = dateTime.AddDays((instance - 1) * 7);
			    while (dateTime.DayOfWeek != dayOfWeek)
			    {
				    dateTime = dateTime.AddDays(1);
			    }
		    }
		    return dateTime;
	    }

	    /// <summary>
	    /// Delegates to MAPIRecurringCalendarEntry, which works from the item's recurrence data and
	    /// calendar_time; returns true only when it produced an entry, which is then added.
	    /// </summary>
	    private static bool ExtractRecurringAppointment(DateTime calendar_time, OOMCalendar calendar, IMessage item)
	    {
		    bool success = false;

		    MAPIRecurringCalendarEntry new_entry = MAPIRecurringCalendarEntry.CreateFromRecurrenceData(item, calendar_time);
		    if (null != new_entry)
		    {
			    calendar.AddEntry(new_entry);
			    success = true;
		    }

		    return success;
	    }
  
        /// <summary>
        /// Gathers what a contact is doing at calendar_time and delivers it through
        /// CalendarUpdated. A readable MAPI calendar folder is mined first, and any exception there
        /// is logged and treated as no result. When that yields no calendar or an empty one,
        /// Outlook Free/Busy is queried, which calls the callback itself. A non-null MAPI calendar
        /// is then passed on even when empty, so the callback may run twice.
        /// </summary>
        public static void MineCalendar(Contacts.OutlookIntermediateContact contact,
            IMAPIFolder CalendarFolder,
            DateTime calendar_time, 
            CalendarUpdateEvent CalendarUpdated,
            NameSpace nameSpace /* Needed if we need to go to Free/Busy */)
        {           
            if (null == contact)
            {
                WriteEntry("Can not mine a null contact", EventLogEntryType.Error);
                return;
            }

            // Set before the remaining checks, so their log lines already carry this contact's
            // hash.
            _id = contact.EntryID.GetHashCode();

            if (null == CalendarUpdated)
            {
                WriteEntry("Need a callback when mining", EventLogEntryType.Error);
                return;
            }

            if (null == nameSpace)
            {
                WriteEntry("Can not mine with a null nameSpace", EventLogEntryType.Error);
                return;
            }

            // A missing folder is not fatal: calendar stays null and the Free/Busy path below
            // runs.
            if (null == CalendarFolder)
            {
                WriteEntry("null calendar folder - will try Free/Busy", EventLogEntryType.Warning);
            }

            // user has a calendar
            OOMCalendar calendar = null;
            try
            {
                // Folders without read access are not queried, which sends the contact to
                // Free/Busy.
                if ((CalendarFolder != null) && CalendarReadable(CalendarFolder))
                {
                    ExtractAppointmentsFromMAPIFolder(calendar_time, CalendarFolder, string.Empty, ref calendar);
                }
            }
            catch (Exception e)
            {
                WriteEntry(
                    "Exception trying to mine calendar for " + contact.EntryID +
                    ". Falling back to Free/Busy. " + e, EventLogEntryType.Error);
            }

            if ((calendar == null) || (calendar.GetEntryCount() == 0))
            {
                // no calendar found - try free busy
                ExtractFreeBusy(nameSpace, calendar_time, CalendarUpdated, contact.EntryID.ToString());
            }


            if (null != calendar)
            {
                CalendarUpdated(calendar);
            }

        }

        /// <summary>
        /// Resolves a contact's address-book entry to its mailbox's appointment folder: the entry
        /// gives distinguished names, those open the user's store, and the store leads to the
        /// calendar. Returns null when any step fails; each failure is logged and the later steps
        /// are skipped.
        /// </summary>
        public static IMAPIFolder GetCalendarFolderFromContactEntryID(IAddrBook addressbook, IMAPISession session, ENTRYID entryid)
        {
            _id = entryid.GetHashCode();

            IUnknown addr_user_as_unknown = null;
            MAPI.TYPE entryIdTypeRead = MAPI.TYPE.NULL;
            IMAPIProp mapi_user = null;

            IMAPIFolder CalendarFolder = null;
            Error error = session.OpenEntry(entryid, Guid.Empty, MAPISession.FLAGS.NONE,
                                         ref entryIdTypeRead, ref addr_user_as_unknown);
            if (error == Error.OK)
            {
                using( addr_user_as_unknown )
                {
                    // Only the property interface is kept; mapi_user stays null if OpenEntry
                    // failed, which skips every lookup below.
                    mapi_user = IMAPIProp.FromIUnknown(addr_user_as_unknown);
                }
            }
            else
            {
                WriteEntry("session.OpenEntry for user failed: " + error, EventLogEntryType.Error);
            }

            if (null != mapi_user)
            {
                using (IMAPIProp user = mapi_user)
                {
                    string distinguishedMailboxName;
                    string distinguishedMessageStoreName;

                    GetDistinguishedNames(mapi_user, out distinguishedMailboxName, out distinguishedMessageStoreName);
                    
                    WriteEntry(string.Format("GetDistinguishedNames for EntryID {0} \n" +
                        " MailboxDN {1}\n" +
                        " MessageStoreDN = {2}",
                        entryid,
                        distinguishedMailboxName,
                        distinguishedMessageStoreName),
                        EventLogEntryType.Information);

                    IMsgStore UserMessageStore;

                    // Empty distinguished names make this return false without reading the store
                    // table.
                    if (GetUserMessageStore(session, distinguishedMailboxName, distinguishedMessageStoreName, out UserMessageStore))
                    {

                        using (UserMessageStore)
                        {
                            if (!GetCalendarFolder(UserMessageStore, out CalendarFolder))
                            {
                                WriteEntry("GetCalendarFolder failed", EventLogEntryType.Information);
                            }
                        }
                    }
                    else
                    {
                        WriteEntry("GetUserMessageStore failed", EventLogEntryType.Information);
                    }
                }
            }

            return CalendarFolder;
        }


        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/office/gg294370.aspx
        /// </summary>
        public static bool CalendarReadable(IMAPIFolder calendarFolder)
        {
            // check for the AccessRights property
            Error error = calendarFolder.GetProps(new Tags[] { Tags.PR_ACCESS }, MAPIProp.FLAGS.NONE, out MapiTypes.Value[] props);
            // PR_ACCESS is a bit mask and 2 is its read bit: a value of 3 gives 3 & 2 = 2 and
            // counts as readable, while 1 gives 0 and does not. A failed GetProps also returns
            // false.
            if ((Error.OK == error) &&
                (((MapiTypes.MapiInt32)props[0]).Value & 2) == 2)
            {
                return true; // can read
            }

            return false;
        }

    }
}
