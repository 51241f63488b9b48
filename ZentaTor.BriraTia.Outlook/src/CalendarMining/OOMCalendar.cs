/*
 * Holds one calendar's mined entries in the order they were added, along with the email address,
 * calendar entry ID and store entry ID passed to the constructor. AddEntry points each entry back
 * at this calendar before storing it. Entries can be read by index, as a count, or through
 * foreach, which uses the list's own enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZentaTor.BriraTia.Outlook.CalendarMining
{
    public class OOMCalendar : IEnumerable<OOMCalendarEntry>
    {
        private string _email;
        private string _CalendarEntryID;
        private string _StoreEntryID;
        private List<OOMCalendarEntry> _Entries = new List<OOMCalendarEntry>();


        /// <summary>
        /// Any index outside the list returns null instead of throwing, negatives included; for
        /// example, with 3 entries GetEntry(3) returns null.
        /// </summary>
        public OOMCalendarEntry GetEntry(int i)
        {
            if (i < 0 || i >= this._Entries.Count)
            {
                return null;
            }

            return this._Entries[i];
        }

        public int GetEntryCount()
        {
            return this._Entries.Count;
        }

        public string GetEmailAddress()
        {
            return this._email;
        }

        public string GetCalendarEntryID()
        {
            return this._CalendarEntryID;
        }

        public string GetStoreEntryID()
        {
            return this._StoreEntryID;
        }

        public void AddEntry(OOMCalendarEntry entry)
        {
            // The back-reference is set before the entry is stored, so every stored entry points
            // at the calendar that holds it; adding the same entry twice stores it twice.
            entry.Calendar = this;
            _Entries.Add(entry);
        }


        public OOMCalendar(string email, string calendar_entryid, string store_entryid)
        {
            this._email = email;
            this._CalendarEntryID = calendar_entryid;
            this._StoreEntryID = store_entryid;
        }

        public IEnumerator<OOMCalendarEntry> GetEnumerator()
        {
            return _Entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Entries.GetEnumerator();
        }
    }
}
