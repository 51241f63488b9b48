/*
 * Picks one presence icon and tooltip for a contact from its LANC device states and its Outlook
 * calendar presence, and animates the icon when the device state calls for flashing or blinking.
 * OnUpdatePresence passes every entry through two EntryPrioritizer instances, one per source, and
 * keeps the lowest-weight entry of each. It then asks InTouchImageMaps for a combined or
 * single-source image plus a BLF mode. The chosen image is stored in both _presenceIcon and
 * _currentPresenceIcon and is reported through FirePresenceImageUpdated only when the reference
 * changes. After HookTimerEvents, BLFManager ticks swap the reported image between the presence
 * icon and the off icon while the mode is flash or blink, until UnhookTimerEvents is called.
 * GetHintText repeats the prioritization to build a tooltip of up to two lines.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Outlook;
using ZentaTor.BriraTia.Outlook.Contacts;
using Outlook = Microsoft.Office.Interop.Outlook;

using System.Drawing;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;




using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia;
using ZentaTor.BriraTia.LANCTE.Contacts;
using ZentaTor.BriraTia.LANCTE.Contacts.Patterns;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.UI.Controls.Types;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.Utils.BLFManager;
using ZentaTor.BriraTia.Outlook.Contacts.Patterns;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class InTouchPresencePresenter : PresencePresenter
    {
        /// <summary>
        /// Set on every OnUpdatePresence from the top LANC entry's mapped mode, or blfSolid when
        /// there is no LANC entry; the tick handlers read it to decide whether to act.
        /// </summary>
        private BLFMode _blfMode;

        // Icons
        private Image _offPresenceIcon = null;

        /// <summary>
        /// Last image picked by OnUpdatePresence; it is the "on" phase of a flash or blink and the
        /// old value compared against on the next update.
        /// </summary>
        private Image _presenceIcon = null;

        /// <summary>
        /// Image returned by PresenceImage; set together with _presenceIcon on each update and not
        /// written by the tick handlers.
        /// </summary>
        private Image _currentPresenceIcon = null;

        /// <summary>
        /// Passed to every InTouchImageMaps lookup in this class to pick the image variant; fixed
        /// at construction.
        /// </summary>
        private bool _is8bit;

        /// <summary>
        /// Acts only while the mode is blfFlash, so an update that switches to another mode
        /// silences flash ticks without unhooking. When e.On is set it reports the presence icon,
        /// otherwise the off icon, and it always passes _currentPresenceIcon as the old value.
        /// </summary>
        private void _handleFlashTick(object sender, BLFManagerEventArgs e)
        {
            if (_blfMode == BLFMode.blfFlash) // only update image if still flashing
            {
                Image oldValue = _currentPresenceIcon;
                Image newValue = null;
                if (e.On)
                {
                    newValue = this._presenceIcon;
                }
                else
                {
                    newValue = _offPresenceIcon;
                }
                FirePresenceImageUpdated(oldValue, newValue);
            }
        }
        /// <summary>
        /// Same as the flash handler but gated on blfBlink, so only the BLFManager timer that
        /// matches the current mode drives the animation.
        /// </summary>
        private void _handleBlinkTick(object sender, BLFManagerEventArgs e)
        {
            if (_blfMode == BLFMode.blfBlink) // only update image if still blinking
            {
                Image oldValue = _currentPresenceIcon;
                Image newValue = null;
                if (e.On)
                {
                    newValue = this._presenceIcon;
                }
                else
                {
                    newValue = _offPresenceIcon;
                }
                FirePresenceImageUpdated(oldValue, newValue);
            }
        }
        

        /// <summary>
        /// Declares the two entry interfaces this presenter handles: LANC device presence and
        /// Outlook presence.
        /// </summary>
        protected override Type[] OnGetConsumableInterfaces()
        {
            return new Type[] { typeof(ILANCTEPresenceContactEntry), typeof(IOutlookPresenceContactEntry) };
        }

        /// <summary>
        /// Each entry is cast with 'as' to both interfaces; a failed cast gives null, which Visit
        /// ignores, so each prioritizer only ever sees one kind and weights are compared only
        /// within a source. Example: LANC Idle (7) and Ringing (1) with Outlook Free (10) and Busy
        /// (2) picks Ringing and Busy, and the image comes from the two-argument lookup that
        /// combines them.
        /// </summary>
        protected override void OnUpdatePresence(IContactEntry[] old_presence, IContactEntry[] new_presence)
        {

            // The old value is the last image picked here, not whatever a tick last reported, so
            // the event compares presence results only.
            Image oldValue = this._presenceIcon;
            Image newValue = null;

            // Top priority presence
            EntryPrioritizer prioritizerLANC = new EntryPrioritizer();
            EntryPrioritizer prioritizerOutlook = new EntryPrioritizer();


            // Passing new presence entries to prioritizer
            foreach (IContactEntry pr in new_presence)
            {
                ILANCTEPresenceContactEntry lancEntry = pr as ILANCTEPresenceContactEntry;
                IOutlookPresenceContactEntry outlookEntry = pr as IOutlookPresenceContactEntry;

                prioritizerLANC.Visit(lancEntry);
                prioritizerOutlook.Visit(outlookEntry);
                
            }

            ILANCTEPresenceContactEntry priorityEntryLanc = prioritizerLANC.PriorityEntry as ILANCTEPresenceContactEntry;
            IOutlookPresenceContactEntry priorityEntryOutlook = prioritizerOutlook.PriorityEntry as IOutlookPresenceContactEntry;

            // The LANC lookup returns a pair whose Key is the image and whose Value is the BLF
            // mode. Without a LANC entry the mode falls back to solid, which keeps both tick
            // handlers idle. The mode is set even when neither source has an entry.
            this._blfMode = priorityEntryLanc != null ? InTouchImageMaps.Instance.GetImage(priorityEntryLanc.State, this._is8bit).Value : BLFMode.blfSolid;

            // With both sources there is one combined image, with one source that source's image,
            // and with neither newValue stays null, so no icon is shown.
            if (priorityEntryLanc != null && priorityEntryOutlook != null)
                newValue = InTouchImageMaps.Instance.GetImage(priorityEntryOutlook.Presence, priorityEntryLanc.State, this._is8bit);
            else if (priorityEntryLanc != null)
                newValue = InTouchImageMaps.Instance.GetImage(priorityEntryLanc.State, this._is8bit).Key;
            else if (priorityEntryOutlook != null)
                newValue = InTouchImageMaps.Instance.GetImage(priorityEntryOutlook.Presence, this._is8bit);


            this._presenceIcon = newValue;
            // Resetting the current icon here drops any off phase left by the ticks, so the new
            // presence icon is what PresenceImage returns next.
            this._currentPresenceIcon = newValue;


            // Reference comparison: an update that maps to the same Image instance raises no
            // event, even if _blfMode changed.
            if (oldValue != newValue)
                FirePresenceImageUpdated(oldValue, newValue);

        }

        /// <summary>
        /// Subscribes to both timers; every call adds another subscription, so each call should be
        /// paired with UnhookTimerEvents.
        /// </summary>
        public override void HookTimerEvents()
        {
            BLFManager.Instance.BlinkTick += new EventHandler<BLFManagerEventArgs>(_handleBlinkTick);
            BLFManager.Instance.FlashTick += new EventHandler<BLFManagerEventArgs>(_handleFlashTick);
        }

        /// <summary>
        /// Delegates compare equal by target and method, so these new delegate instances remove the
        /// handlers added by HookTimerEvents.
        /// </summary>
        public override void UnhookTimerEvents()
        {
            BLFManager.Instance.BlinkTick -= new EventHandler<BLFManagerEventArgs>(_handleBlinkTick);
            BLFManager.Instance.FlashTick -= new EventHandler<BLFManagerEventArgs>(_handleFlashTick);
        }

        public override string GetHintText()
        {
            return GetHintText(CurrentPresenceEntries);
        }

        /// <summary>
        /// Rebuilds the same per-source priority as OnUpdatePresence. It returns the LANC hint, the
        /// Outlook hint, or both joined by CRLF with the LANC hint first, and returns null when
        /// neither source yields text.
        /// </summary>
        protected override string GetHintText(IEnumerable<IContactEntry> new_presence)
        {
            ILanguage _lang = LanguageManager.Instance.CurrentLanguage;

            String hintText = null;
            String lancteHint = null;
            String OutlookHint = null;

            EntryPrioritizer prioritizerLANC = new EntryPrioritizer();
            EntryPrioritizer prioritizerOutlook = new EntryPrioritizer();


            // Passing new presence entries to prioritizer
            foreach (IContactEntry pr in new_presence)
            {
                // The cast targets the concrete LANCTEPresenceContactEntry class, so only
                // instances of that class reach the LANC prioritizer here.
                ILANCTEPresenceContactEntry lancEntry = pr as LANCTEPresenceContactEntry;
                IOutlookPresenceContactEntry outlookEntry = pr as IOutlookPresenceContactEntry;

                prioritizerLANC.Visit(lancEntry);
                prioritizerOutlook.Visit(outlookEntry);

           
                
            }

            ILANCTEPresenceContactEntry priorityEntryLanc = prioritizerLANC.PriorityEntry as ILANCTEPresenceContactEntry;
            IOutlookPresenceContactEntry priorityEntryOutlook = prioritizerOutlook.PriorityEntry as IOutlookPresenceContactEntry;

            


            if (priorityEntryLanc != null)              
                lancteHint = _lang[InTouchImageMaps.Instance.GetHintID(priorityEntryLanc.State)];
            
            if (priorityEntryOutlook != null)
            {
                // For Busy and Away with meetings, the localized template receives the latest
                // meeting end as {0}; other presences, or Busy and Away without meetings, use the
                // template text as it is.
                if (priorityEntryOutlook.Presence == OutlookPresenceEnumeration.Busy || priorityEntryOutlook.Presence == OutlookPresenceEnumeration.Away)
                {

                    if (priorityEntryOutlook.Meetings.Length > 0)
                    {
                        // Starts at DateTime's default value, so any meeting end is later; the
                        // loop keeps the largest Start + Duration. Example: meetings ending 10:00
                        // and 15:30 give 15:30.
                        DateTime lastOutlookEntryDate = new DateTime();
                        string hintTime = String.Empty;

                        foreach (IOutlookPresence m in priorityEntryOutlook.Meetings)
                        {
                            if (m.Start + m.Duration > lastOutlookEntryDate)
                            {
                                lastOutlookEntryDate = m.Start + m.Duration;
                            }
                        }
                        // Matched against today by DayOfYear: a match shows only the time of day,
                        // e.g. "15:30:00", and otherwise the full date and time from
                        // DateTime.ToString.
                        if (lastOutlookEntryDate.DayOfYear == DateTime.Today.DayOfYear)
                        { 
                             hintTime = lastOutlookEntryDate.TimeOfDay.ToString();
                        }
                        else 
                        { 
                            hintTime = lastOutlookEntryDate.ToString(); 
                        }
                        OutlookHint = String.Format(_lang[InTouchImageMaps.Instance.GetHintID(priorityEntryOutlook.Presence)], hintTime);
                    }
                    else
                    {
                        OutlookHint = _lang[InTouchImageMaps.Instance.GetHintID(priorityEntryOutlook.Presence)]; 
                    }
                }
                else
                {
                        OutlookHint = _lang[InTouchImageMaps.Instance.GetHintID(priorityEntryOutlook.Presence)]; 
 
                }
            
            }

            if (!String.IsNullOrEmpty(lancteHint))
                hintText = lancteHint;

            if (!String.IsNullOrEmpty(lancteHint) && !String.IsNullOrEmpty(OutlookHint))
                hintText = hintText + "\r\n" + OutlookHint;
            else if(!String.IsNullOrEmpty(OutlookHint))
                hintText = OutlookHint;


            return hintText;
        }

        /// <summary>
        /// Fixed 16 by 16 pixel size reported for the presence icon.
        /// </summary>
        public override Size PresenceImageSize
        {
            get { return new Size(16,16); }
        }

        public override Image PresenceImage
        {
            get { return this._currentPresenceIcon; }
        }

        /// <summary>
        /// The off icon is the Outlook NotStarted image in the requested variant and is shown
        /// during the off phase of flash and blink.
        /// </summary>
        public InTouchPresencePresenter(Boolean is8bit)
        {
            this._is8bit = is8bit;
            this._offPresenceIcon = InTouchImageMaps.Instance.GetImage(OutlookPresenceEnumeration.NotStarted, this._is8bit);
        }

        /// <summary>
        /// Same as the other constructor with _is8bit set to false.
        /// </summary>
        public InTouchPresencePresenter()
        {
            this._is8bit = false;
            this._offPresenceIcon = InTouchImageMaps.Instance.GetImage(OutlookPresenceEnumeration.NotStarted, this._is8bit);
        }


        /// <summary>
        /// Keeps the visited entry with the smallest weight; ties keep the first entry visited
        /// because the test is strict. -1 marks that nothing has been taken yet, and PriorityEntry
        /// stays null if only nulls were visited. A new instance is created for each pass over a
        /// set of entries.
        /// </summary>
        private class EntryPrioritizer : IVisitor, ILANCTEPresenceContactEntryVisitor, IOutlookPresenceContactEntryVisitor
        {
            /// <summary>
            /// Shared by all instances and filled once by the static constructor. Keys are boxed
            /// enum values, and boxed values of different enum types are never equal, so LANC and
            /// Outlook states don't collide. A state missing from the map makes the indexer throw
            /// KeyNotFoundException.
            /// </summary>
            private static Dictionary<Object, int> _presEntryWeightMap;

            private int _currentWeight = -1;

            private IContactEntry _currentEntry = null;

            static EntryPrioritizer()
            {
                _presEntryWeightMap = new Dictionary<Object, int>();

                //LANC entries
                _presEntryWeightMap.Add(BcmDevicePresenceState.OnCall, 0);
                _presEntryWeightMap.Add(BcmDevicePresenceState.Ringing, 1);

                //Outlok entries
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Busy, 2);
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Away, 3);

                // Second group of LANC entries
                _presEntryWeightMap.Add(BcmDevicePresenceState.DoNotDisturb, 4);
                _presEntryWeightMap.Add(BcmDevicePresenceState.CallWait, 5);
                _presEntryWeightMap.Add(BcmDevicePresenceState.Forwarded, 6);
                _presEntryWeightMap.Add(BcmDevicePresenceState.Idle, 7);
                _presEntryWeightMap.Add(BcmDevicePresenceState.Unavailable, 8);

                //Second group of Outlook
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Finished, 9);
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.Free, 10);
                _presEntryWeightMap.Add(OutlookPresenceEnumeration.NotStarted, 11);
            }

            public void Visit(IOutlookPresenceContactEntry entry)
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

            public void Visit(ILANCTEPresenceContactEntry contact_entry)
            {
                if (contact_entry != null)
                {
                    Int32 weight = _presEntryWeightMap[contact_entry.State];

                    if (weight < this._currentWeight || this._currentWeight == -1)
                    {
                        this._currentWeight = weight;
                        this._currentEntry = contact_entry;
                    }
                }
            }

            public IContactEntry PriorityEntry
            {
                get { return this._currentEntry; }
            }
        }

        /// <summary>
        /// Maps one entry to an image and a BLF mode: Outlook entries always get blfSolid, and LANC
        /// entries take both halves of the looked-up pair. It uses the lookups without the 8-bit
        /// flag and keeps only the last visited entry's result.
        /// </summary>
        private class ImageMapper : IVisitor, ILANCTEPresenceContactEntryVisitor, IOutlookPresenceContactEntryVisitor
        {
            private Image _image;

            private BLFMode _blfMode;

            public void Visit(IOutlookPresenceContactEntry entry)
            {
                this._image = InTouchImageMaps.Instance.GetImage(entry.Presence);
                this._blfMode = BLFMode.blfSolid;
            }

            public void Visit(ILANCTEPresenceContactEntry contact_entry)
            {
                KeyValuePair<Image, BLFMode> value = InTouchImageMaps.Instance.GetImage(contact_entry.State);

                this._image = value.Key;
                this._blfMode = value.Value;
            }

            public Image Image
            {
                get { return this._image; }
            }

            public BLFMode BlfMode
            {
                get { return this._blfMode; }
            }
        }
    }
}
