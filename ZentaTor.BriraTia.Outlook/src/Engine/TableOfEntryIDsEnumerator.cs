/*
 * Reads entry ids from an IMAPITable in batches of cRowsToSeek rows and buffers them in a queue.
 * MoveNext refills the queue only when it is empty and wraps each id in a FailableEntryID. Reset,
 * which the constructor also calls, narrows the table to the ENTRYID column, rewinds it and clears
 * the buffer. When a read fails or returns no rows, the queue stays empty and enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MAPI33;
using MapiTypes = MAPI33.MapiTypes;
using ZentaTor.BriraTia.Outlook.Errors;

using InTouchLog = ZentaTor.BriraTia.LogUtils.InTouchApplicationLog;
using LogDetails = ZentaTor.BriraTia.LogUtils.LogDetailLevel;
using LogCategories = ZentaTor.BriraTia.LogUtils.InTouchLogCategory;
using LogOperations = ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation;
using System.Diagnostics;


namespace ZentaTor.BriraTia.Outlook.Engine
{
	class TableOfEntryIDsEnumerator : IEnumerator<IFailableEntryID>
	{
		#region Constant

		/// <summary>
		/// Public static and not readonly, so changing it affects the next batch of every
		/// enumerator.
		/// </summary>
		public static int cRowsToSeek = 100;
		#endregion


		#region Overrides and Overloads
		#region IEnumerator<ENTRYID> Members

		private IMAPITable _table;

		/// <summary>
		/// Ids from the latest batch; MoveNext drains this queue before it reads the table again.
		/// </summary>
		private Queue<ENTRYID> _entryids = new Queue<ENTRYID>();


		/// <summary>
		/// QueryRows advances the table's position, so successive calls walk through the table. On
		/// an error only a warning is logged and nothing is queued.
		/// </summary>
		private void _readEntryIDs()
		{
			MapiTypes.Value[,] Rows;
			Error error = _table.QueryRows(cRowsToSeek, 0, out Rows);
			if (error == Error.eSuccess)
			{
                InTouchLog.WriteTraceEntry("readEntryIDs():\n" + MAPITableWrapper.TableDataToString(new Tags[] { Tags.ENTRYID }, Rows), LogDetails.All, LogCategories.OutlookContactsModel, LogOperations.StandardOperation, System.Diagnostics.EventLogEntryType.Information);
				// Reset limited the columns to ENTRYID, so each cell of Rows is read as a binary
				// entry id, row by row.
				foreach (MapiTypes.MapiBinary value in Rows)
				{
					this._entryids.Enqueue(ENTRYID.Create(value));
				}
			}
			else
			{
                InTouchLog.WriteEntry("readEntryIDs() called. QueryRows returned " + error + ":\n" + new StackTrace(), LogDetails.Some, LogCategories.OutlookContactsModel, LogOperations.StandardOperation, EventLogEntryType.Warning);
			}

			// Yields the rest of the thread's time slice after each batch.
			Thread.Sleep(0);
		}


		public IFailableEntryID Current
		{
			get
			{
				return (this._current);
			}
		}
		
		
		private IFailableEntryID _current;

		#endregion


		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return (this._current);
			}
		}


		/// <summary>
		/// Example: on a 250-row table, calls 1, 101 and 201 find the queue empty and read 100, 100
		/// and 50 ids; call 251 reads no rows and returns false.
		/// </summary>
		public bool MoveNext()
		{
			if (this._entryids.Count == 0)
			{
				this._readEntryIDs();
			}

			if (this._entryids.Count > 0)
			{
				this._current = new FailableEntryID(this._entryids.Dequeue());
				return (true);
			}

			return (false);
		}


		/// <summary>
		/// Throws OutlookPhoneStarModelException if setting the columns or seeking fails. The queue
		/// is cleared last so that ids buffered from the old position are dropped.
		/// </summary>
		public void Reset()
		{
			Error error;

			error = this._table.SetColumns(new Tags[] { Tags.ENTRYID }, 0);
			if (error != Error.eSuccess)
			{
				throw new OutlookPhoneStarModelException("Error while setting columns on table", error);
			}

			int rows_sought = 0;
			error = this._table.SeekRow(MAPITable.SEEK.BEGINNING, 0, ref rows_sought); // Go to the beginning of the table
            if (error != Error.eSuccess)
            {
                throw new OutlookPhoneStarModelException("Error while seeking to first row of table", error);
            }
			while (this._entryids.Count > 0)
			{
				this._entryids.Dequeue();
			}
		}

		#endregion


		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
		#endregion


		#region Constructor(s)

		/// <summary>
		/// A null table is rejected; the Reset call then prepares the table, so a new enumerator
		/// starts at the first row.
		/// </summary>
		public TableOfEntryIDsEnumerator(IMAPITable table)
		{
			if (table == null)
			{
				throw new NullReferenceException();
			}

			this._table = table;
			this.Reset();
		}
		#endregion
	}
}
