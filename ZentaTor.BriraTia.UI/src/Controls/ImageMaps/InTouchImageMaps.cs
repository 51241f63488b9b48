/*
 * Maps presence states from several messaging and telephony sources to the images and hint
 * resource IDs the UI shows for them, and also supplies a per-service icon and a tooltip text
 * builder. One instance, reached through the static Instance property, fills every dictionary in
 * its constructor and afterwards only reads them. Each GetImage and GetHintID overload picks a
 * dictionary by the type of its argument and indexes it directly, so a state without an entry
 * throws KeyNotFoundException rather than falling back to a default. Combined telephony lookups go
 * through lookupTable, which first picks one of three device-state maps by the Outlook state and
 * then indexes that map by the device state. SkypePresence values are first converted to
 * SkypeUserPresence by a switch, and then use the same map as the SkypeUserPresence overloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZentaTor.BriraTia.Outlook.Contacts.Presence;
using ZentaTor.BriraTia.Skype.Types;
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.UI.Controls.Types;

namespace ZentaTor.BriraTia.UI.Controls.ImageMaps
{
    /// <summary>
    /// Sealed, with a private constructor, so the only instance is the one held in _instance.
    /// </summary>
    public sealed class InTouchImageMaps
    {
        /// <summary>
        /// Returns the shared instance, whose dictionaries are already fully populated because the
        /// constructor fills them before the static initializer assigns _instance.
        /// </summary>
        public static InTouchImageMaps Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Fills every lookup dictionary. Dictionary.Add throws ArgumentException on a duplicate
        /// key, so this must run exactly once per instance; the constructor is its only caller. The
        /// per-state telephony maps must be filled before lookupTable stores references to them,
        /// although the order of the Add calls within a map does not matter.
        /// </summary>
        private void _initialiseImageMaps()
        {
            // Each MSN entry pairs a single image with a hint resource ID; GetImage returns the
            // Key and GetHintID returns the Value.
            msnImageMap.Add(MSNPresence.msnpAway, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnAway, "UI_MSNPresenceAwayHint"));
            msnImageMap.Add(MSNPresence.msnpBeRightBack, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnBeRightBack, "UI_MSNPresenceBRBHint"));
            msnImageMap.Add(MSNPresence.msnpBusy, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnBusy, "UI_MSNPresenceBusyHint"));
            msnImageMap.Add(MSNPresence.msnpIdle, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnIdle, "UI_MSNPresenceIdleHint"));
            msnImageMap.Add(MSNPresence.msnpInvisible, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnAppearOffline, "UI_MSNPresenceInvisibleHint"));
            msnImageMap.Add(MSNPresence.msnpOffline, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceOfflineHint"));
            // The four local connection states reuse the offline image and hint, so while the
            // local client is finding, connecting to, synchronising with or disconnecting from the
            // server, it looks the same as msnpOffline.
            msnImageMap.Add(MSNPresence.msnpLocalFindingServer,
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceOfflineHint"));
            msnImageMap.Add(MSNPresence.msnpLocalConnectingToServer,
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceOfflineHint"));
            msnImageMap.Add(MSNPresence.msnpLocalSynchronisingWithServer,
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceOfflineHint"));
            msnImageMap.Add(MSNPresence.msnpLocalDisconnectingFromServer,
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceOfflineHint"));
            msnImageMap.Add(MSNPresence.msnpOnline, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOnline, "UI_MSNPresenceOnlineHint"));
            msnImageMap.Add(MSNPresence.msnpOnThePhone, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnInACall, "UI_MSNPresenceOnThePhoneHint"));
            msnImageMap.Add(MSNPresence.msnpOutToLunch, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOutToLunch, "UI_MSNPresenceOutToLunchHint"));
            // Shares the offline image but keeps its own hint ID, so only the tooltip
            // distinguishes Unknown from Offline.
            msnImageMap.Add(MSNPresence.msnpUnknown, 
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.msnOffline, "UI_MSNPresenceUnknownHint"));
            // Skype entries follow the same image-and-hint pairing as the MSN map.
            skypeImageMap.Add(SkypeUserPresence.Away, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeAway, "UI_SkypePresenceAwayHint"));
            skypeImageMap.Add(SkypeUserPresence.DoNotDisturb, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeDoNotDisturb, "UI_SkypePresenceDNDHint"));
            // Down, Offline, Hidden and Unknown all resolve to the skypeOffline image and the
            // offline hint.
            skypeImageMap.Add(SkypeUserPresence.Down,
                new KeyValuePair<Image, string>(
                    (Image)InTouchImageMapResources.skypeOffline, "UI_SkypePresenceOfflineHint"));
            // NotAvailable reuses the skypeAway image but has its own hint ID.
            skypeImageMap.Add(SkypeUserPresence.NotAvailable, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeAway, "UI_SkypePresenceNotAvailableHint"));
            skypeImageMap.Add(SkypeUserPresence.Offline, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeOffline, "UI_SkypePresenceOfflineHint"));
            skypeImageMap.Add(SkypeUserPresence.Hidden,
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeOffline, "UI_SkypePresenceOfflineHint"));
            skypeImageMap.Add(SkypeUserPresence.Online, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeOnline, "UI_SkypePresenceOnlineHint"));
            // SkypeMe is reachable only through the SkypeUserPresence overloads, because
            // SkypeUserPresenceFromSkypePresence never returns it.
            skypeImageMap.Add(SkypeUserPresence.SkypeMe, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeAvailable, "UI_SkypePresenceSkypeMeHint"));
            skypeImageMap.Add(SkypeUserPresence.Unknown, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeOffline, "UI_SkypePresenceOfflineHint"));
            // This is the entry that SkypeUserPresenceFromSkypePresence returns for
            // SkypePresence.Unknown and for any unlisted value, so it has to stay in the map or
            // those lookups throw.
            skypeImageMap.Add(SkypeUserPresence.UnknownImpossibleInTheory, 
                new KeyValuePair<Image,string>(
                    (Image)InTouchImageMapResources.skypeQuestion, "UI_SkypePresenceUnknownHint"));

            // Outlook entries hold an ImageGroup built from an 8 and a 32 resource; the Need8bit
            // flag in GetImage chooses Img8 or Img32 from it. Only the five Outlook states added
            // here have entries, in this map and in lookupTable alike.
            outlookImageMap.Add(OutlookPresenceEnumeration.Away, 
                new KeyValuePair<ImageGroup,string>(
                    new ImageGroup(
                        InTouchImageMapResources.black8, 
                        InTouchImageMapResources.black32), "UI_OutlookPresenceAwayHint"));
            outlookImageMap.Add(OutlookPresenceEnumeration.Busy, 
                new KeyValuePair<ImageGroup,string>(
                    new ImageGroup(
                        InTouchImageMapResources.yellow8, 
                        InTouchImageMapResources.yellow32), "UI_OutlookPresenceBusyHint"));
            outlookImageMap.Add(OutlookPresenceEnumeration.Free, 
                new KeyValuePair<ImageGroup,string>(
                    new ImageGroup(
                        InTouchImageMapResources.blue8, 
                        InTouchImageMapResources.blue32), "UI_OutlookPresenceFreeHint"));
            // Finished and NotStarted reuse the Free images and the Free hint, so they look
            // identical to Free.
            outlookImageMap.Add(OutlookPresenceEnumeration.Finished,
                new KeyValuePair<ImageGroup, string>(
                    new ImageGroup(
                        InTouchImageMapResources.blue8,
                        InTouchImageMapResources.blue32), "UI_OutlookPresenceFreeHint"));
            outlookImageMap.Add(OutlookPresenceEnumeration.NotStarted, 
                new KeyValuePair<ImageGroup,string>(
                    new ImageGroup(
                        InTouchImageMapResources.blue8, 
                        InTouchImageMapResources.blue32), "UI_OutlookPresenceFreeHint"));

            // Default telephony map, used directly by the device-only GetImage and GetHintID
            // overloads and, through lookupTable, for the Free, Finished and NotStarted Outlook
            // states. Every telephony entry in all three maps pairs its ImageGroup with
            // BLFMode.blfSolid.
            telephonyImageMap.Add(BcmDevicePresenceState.CallWait,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup,BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueBusy8, 
                            InTouchImageMapResources.blueBusy32), BLFMode.blfSolid), "UI_TelephonyPresenceCallWaitHint"));
            telephonyImageMap.Add(BcmDevicePresenceState.DoNotDisturb,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueDND8,
                            InTouchImageMapResources.blueDND32), BLFMode.blfSolid), "UI_TelephonyPresenceDNDHint"));
            telephonyImageMap.Add(BcmDevicePresenceState.Idle,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueIdle8,
                            InTouchImageMapResources.blueIdle32), BLFMode.blfSolid), "UI_TelephonyPresenceIdleHint"));
            // OnCall, Ringing and CallWait share the blueBusy images, so these three differ only
            // by hint ID.
            telephonyImageMap.Add(BcmDevicePresenceState.OnCall,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueBusy8,
                            InTouchImageMapResources.blueBusy32), BLFMode.blfSolid),"UI_TelephonyPresenceCallHint"));
            telephonyImageMap.Add(BcmDevicePresenceState.Ringing,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueBusy8,
                            InTouchImageMapResources.blueBusy32), BLFMode.blfSolid), "UI_TelephonyPresenceRingingHint"));
            telephonyImageMap.Add(BcmDevicePresenceState.Unavailable,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.blueUnavailable8,
                            InTouchImageMapResources.blueUnavailable32), BLFMode.blfSolid), "UI_TelephonyPresenceUnavailableHint"));

            // Variant chosen when the Outlook state is Busy; it has the same keys and hint IDs as
            // the default map and swaps only the images.
            telephonyImageMapBusy.Add(BcmDevicePresenceState.CallWait,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowBusy8,
                            InTouchImageMapResources.yellowBusy32), BLFMode.blfSolid), "UI_TelephonyPresenceCallWaitHint"));
            telephonyImageMapBusy.Add(BcmDevicePresenceState.DoNotDisturb,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowDND8,
                            InTouchImageMapResources.yellowDND32), BLFMode.blfSolid), "UI_TelephonyPresenceDNDHint"));
            telephonyImageMapBusy.Add(BcmDevicePresenceState.Idle,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowIdle8,
                            InTouchImageMapResources.yellowIdle32), BLFMode.blfSolid), "UI_TelephonyPresenceIdleHint"));
            telephonyImageMapBusy.Add(BcmDevicePresenceState.OnCall,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowBusy8,
                            InTouchImageMapResources.yellowBusy32), BLFMode.blfSolid), "UI_TelephonyPresenceCallHint"));
            telephonyImageMapBusy.Add(BcmDevicePresenceState.Ringing,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowBusy8,
                            InTouchImageMapResources.yellowBusy32), BLFMode.blfSolid), "UI_TelephonyPresenceRingingHint"));
            telephonyImageMapBusy.Add(BcmDevicePresenceState.Unavailable,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.yellowUnavailable8,
                            InTouchImageMapResources.yellowUnavailable32), BLFMode.blfSolid), "UI_TelephonyPresenceUnavailableHint"));

            // Variant chosen when the Outlook state is Away; every device state shows the same
            // black images, so only the hint ID reflects the device state.
            telephonyImageMapAway.Add(BcmDevicePresenceState.CallWait,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceCallWaitHint"));
            telephonyImageMapAway.Add(BcmDevicePresenceState.DoNotDisturb,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceDNDHint"));
            telephonyImageMapAway.Add(BcmDevicePresenceState.Idle,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceIdleHint"));
            telephonyImageMapAway.Add(BcmDevicePresenceState.OnCall,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceCallHint"));
            telephonyImageMapAway.Add(BcmDevicePresenceState.Ringing,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceRingingHint"));
            telephonyImageMapAway.Add(BcmDevicePresenceState.Unavailable,
                    new KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>(
                    new KeyValuePair<ImageGroup, BLFMode>(
                        new ImageGroup(InTouchImageMapResources.black8,
                            InTouchImageMapResources.black32), BLFMode.blfSolid), "UI_TelephonyPresenceUnavailableHint"));

            // Stores references to the three telephony maps, not copies. Each Outlook key
            // therefore selects a whole device-state map, and an Outlook state not listed here
            // throws in the combined GetImage.
            lookupTable.Add(OutlookPresenceEnumeration.Away, telephonyImageMapAway);
            lookupTable.Add(OutlookPresenceEnumeration.Busy, telephonyImageMapBusy);
            lookupTable.Add(OutlookPresenceEnumeration.Free, telephonyImageMap);
            lookupTable.Add(OutlookPresenceEnumeration.Finished, telephonyImageMap);
            lookupTable.Add(OutlookPresenceEnumeration.NotStarted, telephonyImageMap);
            
            // Keys must match the serviceName strings that GetHint compares against and that
            // callers pass to GetImage(string); lookups are case-sensitive under the default
            // string comparer.
            servicesImageMap.Add("Outlook", Resources.Outlook);
            servicesImageMap.Add("Windows Live Messenger", Resources.MSN);
            servicesImageMap.Add("Skype", Resources.Skype);
            servicesImageMap.Add("LAN-CTE", Resources.Telephony);
        }

        /// <summary>
        /// Uses only the default telephony map, whatever the Outlook state. For example, OnCall
        /// with Need8bit true returns blueBusy8 with blfSolid.
        /// </summary>
        public KeyValuePair<Image, BLFMode> GetImage(BcmDevicePresenceState BcmDevicePresenceState, bool Need8bit)
        {
            // The outer Key drops the hint string and leaves the ImageGroup and BLFMode pair; a
            // device state missing from the map throws here.
            var imageAndMode = telephonyImageMap[BcmDevicePresenceState].Key;
            if (Need8bit)
                return  new KeyValuePair<Image,BLFMode>(imageAndMode.Key.Img8, imageAndMode.Value);
            return new KeyValuePair<Image, BLFMode>(imageAndMode.Key.Img32, imageAndMode.Value);
        }

        /// <summary>
        /// Defaults to the 32 image.
        /// </summary>
        public KeyValuePair<Image, BLFMode> GetImage(BcmDevicePresenceState BcmDevicePresenceState)
        {
            return GetImage(BcmDevicePresenceState, false);
        }

        /// <summary>
        /// Indexes outlookImageMap and returns one image from the ImageGroup; the hint is ignored.
        /// </summary>
        public Image GetImage(OutlookPresenceEnumeration OutlookPresenceEnumeration, bool Need8bit)
        {
            if (Need8bit)
            {
                return outlookImageMap[OutlookPresenceEnumeration].Key.Img8;
            }
            else
                return outlookImageMap[OutlookPresenceEnumeration].Key.Img32;
        }

        /// <summary>
        /// Defaults to the 32 image.
        /// </summary>
        public System.Drawing.Image GetImage(OutlookPresenceEnumeration OutlookPresenceEnumeration)
        {
            return GetImage(OutlookPresenceEnumeration, false);
        }

        /// <summary>
        /// Returns only the image half of the pair.
        /// </summary>
        public System.Drawing.Image GetImage(MSNPresence MSNPresence)
        {
            return msnImageMap[MSNPresence].Key;
        }

        public System.Drawing.Image GetImage(SkypeUserPresence SkypeUserPresence)
        {
            return skypeImageMap[SkypeUserPresence].Key;
        }

        /// <summary>
        /// Converts first, so Invisible shows the offline image and Unknown shows the question
        /// image.
        /// </summary>
        public System.Drawing.Image GetImage(SkypePresence SkypePresence)
        {
            return skypeImageMap
                [SkypeUserPresenceFromSkypePresence(SkypePresence)]
                .Key;
        }

        /// <summary>
        /// Defaults to the 32 image for the combined Outlook and device lookup.
        /// </summary>
        public Image GetImage(
            OutlookPresenceEnumeration outlookPresence, 
            BcmDevicePresenceState bcmPresence)
        {
            return GetImage(outlookPresence, bcmPresence, false);
        }

        /// <summary>
        /// Two-level lookup: the Outlook state picks a device map and the device state picks the
        /// entry within it. Either key can throw KeyNotFoundException.
        /// </summary>
        public Image GetImage(OutlookPresenceEnumeration outlookPresence, 
            BcmDevicePresenceState bcmPresence, bool Need8bit)
        {
            if (Need8bit)
            {
                // Worked example: Busy with OnCall gives lookupTable[Busy], which is
                // telephonyImageMapBusy, then its OnCall entry; .Key.Key is the ImageGroup built
                // from yellowBusy8 and yellowBusy32, so Img8 is yellowBusy8. The BLFMode is
                // discarded.
                return lookupTable[outlookPresence][bcmPresence].Key.Key.Img8;
            }
            return lookupTable[outlookPresence][bcmPresence].Key.Key.Img32;
        }

        /// <summary>
        /// Throws for any name that is not one of the four keys added in _initialiseImageMaps.
        /// </summary>
        public System.Drawing.Image GetImage(string serviceInternalName)
        {
            return servicesImageMap[serviceInternalName];
        }

        /// <summary>
        /// Reads from the default telephony map, but the Busy and Away variants carry the same hint
        /// IDs per state, so the result is the same whatever the Outlook state.
        /// </summary>
        public string GetHintID(BcmDevicePresenceState BcmDevicePresenceState)
        {
            return telephonyImageMap[BcmDevicePresenceState].Value;
        }

        public string GetHintID(OutlookPresenceEnumeration OutlookPresenceEnumeration)
        {
            return outlookImageMap[OutlookPresenceEnumeration].Value;
        }

        public string GetHintID(MSNPresence MSNPresence)
        {
            return msnImageMap[MSNPresence].Value;
        }

        public string GetHintID(SkypeUserPresence SkypeUserPresence)
        {
            return skypeImageMap[SkypeUserPresence].Value;
        }

        /// <summary>
        /// Goes through the same conversion as the matching GetImage overload, so the image and
        /// hint always come from the same entry.
        /// </summary>
        public string GetHintID(SkypePresence SkypePresence)
        {
            return skypeImageMap[
                SkypeUserPresenceFromSkypePresence(SkypePresence)].Value;
        }

        /// <summary>
        /// Converts an incoming SkypePresence to the key type of skypeImageMap. Every result is a
        /// key added in _initialiseImageMaps, so lookups after this conversion cannot miss.
        /// </summary>
        private SkypeUserPresence SkypeUserPresenceFromSkypePresence(SkypePresence SkypePresence)
        {
            switch (SkypePresence)
            {
                case SkypePresence.Unknown:
                    return SkypeUserPresence.UnknownImpossibleInTheory;
                case SkypePresence.Offline:
                    return SkypeUserPresence.Offline;
                case SkypePresence.Online:
                    return SkypeUserPresence.Online;
                case SkypePresence.Away:
                    return SkypeUserPresence.Away;
                case SkypePresence.NotAvailable:
                    return SkypeUserPresence.NotAvailable;
                case SkypePresence.DoNotDisturb:
                    return SkypeUserPresence.DoNotDisturb;
                // Invisible is folded into Offline, so it shows the offline image and hint rather
                // than the Hidden entry, which gives the same result anyway.
                case SkypePresence.Invisible:
                    return SkypeUserPresence.Offline;
                // Values not listed above fall back to the question-mark entry rather than
                // throwing.
                default:
                    return SkypeUserPresence.UnknownImpossibleInTheory;
            }
        }

        /// <summary>
        /// The dictionaries are created by field initializers, which run before the constructor
        /// body, so they exist when _initialiseImageMaps adds to them.
        /// </summary>
        private Dictionary<MSNPresence, KeyValuePair<Image, string>> msnImageMap = new Dictionary<MSNPresence, KeyValuePair<Image, string>>();
        private Dictionary<SkypeUserPresence, KeyValuePair<Image, string>> skypeImageMap = new Dictionary<SkypeUserPresence, KeyValuePair<Image, string>>();
        private Dictionary<OutlookPresenceEnumeration, KeyValuePair<ImageGroup, string>> outlookImageMap = new Dictionary<OutlookPresenceEnumeration, KeyValuePair<ImageGroup, string>>();
        /// <summary>
        /// The value nests an ImageGroup and BLFMode pair as the Key and a hint resource ID as the
        /// Value; the same shape is used in the Busy and Away variants.
        /// </summary>
        private Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>> telephonyImageMap = new Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>>();
        private Dictionary<string, Image> servicesImageMap = new Dictionary<string, Image>();
        private Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>> telephonyImageMapBusy = new Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>>();
        private Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>> telephonyImageMapAway = new Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>>();
        /// <summary>
        /// Holds references to the three telephony maps above, keyed by Outlook state.
        /// </summary>
        private Dictionary<OutlookPresenceEnumeration, Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>>> lookupTable = new Dictionary<OutlookPresenceEnumeration, Dictionary<BcmDevicePresenceState, KeyValuePair<KeyValuePair<ImageGroup, BLFMode>, string>>>();

        /// <summary>
        /// Private, so instances come only from the static _instance initializer.
        /// </summary>
        private InTouchImageMaps()
        {
            _initialiseImageMaps();
        }

        /// <summary>
        /// Builds tooltip text for an action on a contact, returning literal formatted English
        /// rather than a hint resource ID. When no case matches, it returns text unchanged.
        /// </summary>
        public string GetHint(Model.Facilities.FacilityType facility_type, string serviceName, string text)
        {
            switch (facility_type)
            {
                case Model.Facilities.FacilityType.Telephony:
                    // serviceName is compared by exact, case-sensitive equality against the same
                    // strings used as servicesImageMap keys.
                    if (serviceName == "LAN-CTE") return String.Format("Make BCM call to {0}", text);
                    if (serviceName == "Skype") return String.Format("Make Skype call to {0}", text);
                    if (serviceName == "Windows Live Messenger") return String.Format("Make MSN call to {0}", text);
                    // A Telephony request for any other service leaves the switch and returns text
                    // unchanged.
                    break;
                case Model.Facilities.FacilityType.InstantMessaging:
                    if (serviceName == "Skype") return String.Format("Send Skype message to {0}", text);
                    if (serviceName == "Windows Live Messenger") return String.Format("Send MSN message to {0}", text);
                    break;
                // Email and Scheduler ignore serviceName entirely.
                case Model.Facilities.FacilityType.Email:
                    return String.Format("Compose new e-mail for {0}", text);
                case Model.Facilities.FacilityType.Scheduler:
                    return String.Format("Schedule a call to {0}", text);
            }

            // Reached for unmatched services under Telephony and InstantMessaging, and for any
            // other facility type.
            return text;
        }

        /// <summary>
        /// A static initializer, so the instance and all of its maps are built once, the first time
        /// the type is used.
        /// </summary>
        private static readonly InTouchImageMaps _instance = new InTouchImageMaps();
    }
}
