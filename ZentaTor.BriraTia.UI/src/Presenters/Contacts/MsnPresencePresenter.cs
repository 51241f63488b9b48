/*
 * Picks one MSN presence icon and tooltip for a contact from all of its MSN presence entries.
 * OnUpdatePresence and GetHintText each pass the entries through a new EntryPrioritizer, which
 * keeps the entry with the lowest weight. They then look up the image or the localized hint ID in
 * InTouchImageMaps. An unknown top presence gives no image and an empty hint. The image is kept in
 * _presenceImage and announced through FirePresenceImageUpdated only when it changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ZentaTor.Localization;

using ZentaTor.BriraTia.MSN.Contacts;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.Contacts.Patterns;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class MsnPresencePresenter : PresencePresenter
    {
        /// <summary>
        /// Captured once per presenter at creation, so hints use the language that was current at
        /// that moment.
        /// </summary>
        ILanguage _lang = LanguageManager.Instance.CurrentLanguage;

        private Image _presenceImage;

        protected override Type[] OnGetConsumableInterfaces()
        {
            return new Type[] { typeof(IMSNPresenceContactEntry) };
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException for any entry that is not an MSN presence
        /// entry. Example: Away (2) and Online (0) picks Online. If every entry is unknown (13),
        /// Unknown wins and newValue stays null.
        /// </summary>
        protected override void OnUpdatePresence(IContactEntry[] old_presence, IContactEntry[] new_presence)
        {
            Image oldValue = this._presenceImage;
            Image newValue = null;

            // Top priority presence
            EntryPrioritizer prioritizer = new EntryPrioritizer();

            // Passing new presence entries to prioritizer
            foreach (IContactEntry e in new_presence)
            {
                IMSNPresenceContactEntry entry = (IMSNPresenceContactEntry)e;
                prioritizer.Visit(entry);
            }

            IMSNPresenceContactEntry priorityEntry = prioritizer.PriorityEntry as IMSNPresenceContactEntry;
            if (priorityEntry != null && priorityEntry.Presence != MSNPresence.msnpUnknown)
            {
                newValue = InTouchImageMaps.Instance.GetImage(priorityEntry.Presence);
            }
            
            this._presenceImage = newValue;

            // Compared by reference, so the event fires only when the image instance differs,
            // including a change to or from null.
            if (oldValue != newValue)
                FirePresenceImageUpdated(oldValue, newValue);
        }

        public override string GetHintText()
        {
            return GetHintText(CurrentPresenceEntries);
        }

        /// <summary>
        /// The foreach casts every element to IMSNPresenceContactEntry and fails the same way on
        /// other entry types. It returns an empty string, not null, when there are no entries or
        /// the top presence is unknown.
        /// </summary>
        protected override string GetHintText(IEnumerable<IContactEntry> new_presence)
        {
            String hintText = "";

            EntryPrioritizer prioritizer = new EntryPrioritizer();

            // Passing new presence entries to prioritizer
            foreach (IMSNPresenceContactEntry entry in new_presence)
            {
                prioritizer.Visit(entry);
            }
            IMSNPresenceContactEntry priorityEntry = prioritizer.PriorityEntry as IMSNPresenceContactEntry;
            if (priorityEntry != null && priorityEntry.Presence != MSNPresence.msnpUnknown)
            {
                hintText = _lang[InTouchImageMaps.Instance.GetHintID(priorityEntry.Presence)];
            }

            return hintText;
        }

        public override Size PresenceImageSize
        {
            get { return new Size(16, 16); }
        }

        public override Image PresenceImage
        {
            get { return this._presenceImage; }
        }

        /// <summary>
        /// Lowest weight wins and ties keep the first entry visited; -1 marks that nothing has been
        /// taken yet. Null entries are skipped.
        /// </summary>
        private class EntryPrioritizer : IVisitor, IMSNPresenceContactEntryVisitor
        {
            /// <summary>
            /// Filled once by the static constructor and shared by all instances. A presence value
            /// not listed here makes the indexer throw KeyNotFoundException. Unknown carries the
            /// largest weight, so it is chosen only when no other listed presence is among the
            /// entries.
            /// </summary>
            private static Dictionary<Object, int> _presEntryWeightMap;

            private int _currentWeight = -1;

            private IContactEntry _currentEntry = null;

            static EntryPrioritizer()
            {
                _presEntryWeightMap = new Dictionary<Object, int>();

                _presEntryWeightMap.Add(MSNPresence.msnpOnline, 0);
                _presEntryWeightMap.Add(MSNPresence.msnpBusy, 1);
                _presEntryWeightMap.Add(MSNPresence.msnpAway, 2);
                _presEntryWeightMap.Add(MSNPresence.msnpInvisible, 3);
                _presEntryWeightMap.Add(MSNPresence.msnpBeRightBack, 4);
                _presEntryWeightMap.Add(MSNPresence.msnpOnThePhone, 5);
                _presEntryWeightMap.Add(MSNPresence.msnpIdle, 6);
                _presEntryWeightMap.Add(MSNPresence.msnpOutToLunch, 7);
                _presEntryWeightMap.Add(MSNPresence.msnpOffline, 9);
                _presEntryWeightMap.Add(MSNPresence.msnpUnknown, 13);
            }

            public void Visit(IMSNPresenceContactEntry entry)
            {
                if (entry != null)
                {
                    Int32 weight = _presEntryWeightMap[entry.Presence];

                    if (weight < this._currentWeight || this._currentWeight == -1)
                    {
                        this._currentWeight = weight;
                        this._currentEntry = entry;
                    }
                }
            }

            public IContactEntry PriorityEntry
            {
                get { return this._currentEntry; }
            }
        }
    }
}
