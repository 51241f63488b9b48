/*
 * Picks one Skype presence icon and tooltip for a contact from all of its Skype presence entries.
 * OnUpdatePresence and GetHintText each pass the entries through a new EntryPrioritizer, which
 * keeps the entry with the lowest weight. They then look up the image or the localized hint ID in
 * InTouchImageMaps. A top presence of NotAvailable gives no image and an empty hint. The image is
 * kept in _presenceImage and announced through FirePresenceImageUpdated only when it changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ZentaTor.Localization;

using ZentaTor.BriraTia.Skype.Contacts;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Skype.Contacts.Patterns;
using ZentaTor.BriraTia.Skype.Types;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class SkypePresencePresenter : PresencePresenter
    {
        /// <summary>
        /// Captured once per presenter at creation, so hints use the language that was current at
        /// that moment.
        /// </summary>
        ILanguage _lang = LanguageManager.Instance.CurrentLanguage;

        private Image _presenceImage;

        protected override Type[] OnGetConsumableInterfaces()
        {
            return new Type[] { typeof(ISkypePresenceContactEntry) };
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException for any entry that is not a Skype presence
        /// entry. Example: Offline (5) and Busy (1) picks Busy. If all entries are NotAvailable
        /// (7), that wins and newValue stays null, while Unknown (6) still gets an image.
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
                ISkypePresenceContactEntry entry = (ISkypePresenceContactEntry)e;
                prioritizer.Visit(entry);
            }

            ISkypePresenceContactEntry priorityEntry = prioritizer.PriorityEntry as ISkypePresenceContactEntry;
            if (priorityEntry != null && priorityEntry.Presence != SkypePresence.NotAvailable)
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
        /// The foreach casts every element to ISkypePresenceContactEntry and fails the same way on
        /// other entry types. It returns an empty string, not null, when there are no entries or
        /// the top presence is NotAvailable.
        /// </summary>
        protected override string GetHintText(IEnumerable<IContactEntry> new_presence)
        {
            String hintText = "";

            EntryPrioritizer prioritizer = new EntryPrioritizer();

            // Passing new presence entries to prioritizer
            foreach (ISkypePresenceContactEntry entry in new_presence)
            {
                prioritizer.Visit(entry);
            }
            ISkypePresenceContactEntry priorityEntry = prioritizer.PriorityEntry as ISkypePresenceContactEntry;
            if (priorityEntry != null && priorityEntry.Presence != SkypePresence.NotAvailable)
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
        private class EntryPrioritizer : IVisitor, ISkypePresenceContactEntryVisitor
        {
            /// <summary>
            /// Filled once by the static constructor and shared by all instances. A presence value
            /// not listed here makes the indexer throw KeyNotFoundException. NotAvailable has the
            /// largest weight, so it is chosen only when no other listed presence is among the
            /// entries.
            /// </summary>
            private static Dictionary<Object, int> _presEntryWeightMap;

            private int _currentWeight = -1;

            private IContactEntry _currentEntry = null;

            static EntryPrioritizer()
            {
                _presEntryWeightMap = new Dictionary<Object, int>();

                _presEntryWeightMap.Add(SkypePresence.Online, 0);
                _presEntryWeightMap.Add(SkypePresence.Busy, 1);
                _presEntryWeightMap.Add(SkypePresence.Away, 2);
                _presEntryWeightMap.Add(SkypePresence.DoNotDisturb, 3);
                _presEntryWeightMap.Add(SkypePresence.Invisible, 4);
                _presEntryWeightMap.Add(SkypePresence.Offline, 5);
                _presEntryWeightMap.Add(SkypePresence.Unknown, 6);
                _presEntryWeightMap.Add(SkypePresence.NotAvailable, 7);
            }

            public void Visit(ISkypePresenceContactEntry entry)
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
