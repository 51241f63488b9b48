/*
 * Holds extension numbers, forward targets (number to name), a voicemail number, a BcmAddress IP
 * and a copied Dialing element, and moves them to and from XML. Load resets the values, reads the
 * child elements and attributes, then passes the element to base.Load. Save deletes the old
 * children and writes the in-memory state back in the same shapes. Equals compares extensions as
 * an unordered multiset and forward targets by key and value, and CopyTo moves the same values
 * into another instance. Only changes to the extension collection call FireModifiedEvent; the
 * other setters and the forward-target dictionary change without notice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#region Additional Namespaces

using System.Xml;

#endregion

namespace ZentaTor.BriraTia.Conf
{
    public class LANCTESection : ConfigSectionBase
    {
        /// <summary>
        /// The constructor subscribes a handler, so every change to this collection reaches
        /// FireModifiedEvent, including the Clear and Add calls made by _setDefaults and Load.
        /// </summary>
        ObservableCollection<String> _extensions;
        /// <summary>
        /// Keyed by the Number attribute and valued by the Name attribute; ForwardTargets exposes
        /// it directly, so edits made there raise no change notification.
        /// </summary>
        Dictionary<String, String> _forwardTargets;
        String _voicemailNumber = "";
        String _bcmIpAddress;
        /// <summary>
        /// Holds a copy of the first Dialing element read by Load; _setDefaults leaves it alone, so
        /// a later Load without a Dialing element keeps the earlier one.
        /// </summary>
        XmlNode _dialingNode;

        #region Internal methods
        internal LANCTESection(PhoneStarConfiguration config)
            : base(config)
        {
            _extensions = new ObservableCollection<String>();
            // The handler is attached before _setDefaults runs, so even the initial Clear already
            // raises a change notification.
            _extensions.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_Handle_ExtensionsChanged);
            _forwardTargets = new Dictionary<string, string>();
            _setDefaults();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Called by the constructor and at the start of each Load, so values from an earlier load
        /// do not survive.
        /// </summary>
        private void _setDefaults()
        {
            _extensions.Clear();
            _forwardTargets.Clear();
            _voicemailNumber = "";
            _bcmIpAddress = String.Empty;
        }

        void _Handle_ExtensionsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FireModifiedEvent(this);
        }
        #endregion

        #region Protected methods

        protected override void Load(XmlElement xml_element)
        {
            _setDefaults();
            XmlElement element = GetElement(xml_element);
            // GetElementsByTagName searches all descendants, not only direct children; an
            // Extension with a missing or empty Number is skipped.
            XmlNodeList elements = element.GetElementsByTagName("Extension");
            foreach (XmlNode node in elements)
            {
                XmlElement childElement = node as XmlElement;
                if (childElement != null)
                {
                    XmlAttribute attrNumber = childElement.Attributes["Number"];
                    if ((attrNumber != null) && (!String.IsNullOrEmpty(attrNumber.Value)))
                    {
                        _extensions.Add(attrNumber.Value);
                    }
                }
            }

            XmlNodeList bcmElements = element.GetElementsByTagName("BcmAddress");
            // Only the first BcmAddress element counts; a missing or empty IP leaves String.Empty,
            // which Save treats as no address.
            if (bcmElements.Count > 0)
            {
                XmlAttribute attrIp = bcmElements[0].Attributes["IP"];
                if ((attrIp != null) && (!String.IsNullOrEmpty(attrIp.Value)))
                {
                    this.BcmIpAddress = attrIp.Value;
                }
            }

            // An absent attribute keeps the empty string from _setDefaults; a present one is taken
            // as is, even when empty.
            XmlAttribute vmailAttr = element.GetAttributeNode("VoiceMail");
            if (vmailAttr != null)
                _voicemailNumber = vmailAttr.Value;


            // Each ForwardTarget element adds one pair, with its Number attribute as the key and
            // its Name attribute as the value.
            XmlNodeList nodeList = element.GetElementsByTagName("ForwardTarget");
            if (nodeList.Count > 0)
            {
                _forwardTargets.Clear();
                foreach (XmlElement childElement in nodeList)
                {
                    XmlAttribute numberAttr = childElement.Attributes["Number"];
                    XmlAttribute nameAttr = childElement.Attributes["Name"];
                    _forwardTargets.Add(numberAttr.Value, nameAttr.Value);
                }
            }
            XmlNodeList dialingNodeList = element.GetElementsByTagName("Dialing");
            if (dialingNodeList.Count > 0)
                _dialingNode = dialingNodeList[0].Clone();

            base.Load(element);
        }

        /// <summary>
        /// Removes the old Extension, ForwardTarget and BcmAddress elements and the VoiceMail
        /// attribute, then writes forward targets, extensions, VoiceMail and BcmAddress in that
        /// order; an existing Dialing element is left in place.
        /// </summary>
        protected override void Save(XmlElement xml_element)
        {
            XmlElement element = GetElement(xml_element);
            // The node list is live, so old Extension entries are removed from the end backwards.
            XmlNodeList extensions = element.GetElementsByTagName("Extension");
            for (int i = extensions.Count - 1; i >= 0; i--)
            {
                element.RemoveChild(extensions[i]);
            }
            XmlAttribute vmailAttrDel = element.GetAttributeNode("VoiceMail");
            if (vmailAttrDel != null)
                element.RemoveAttributeNode(vmailAttrDel);

            // delete old forward targets and bcm address
            extensions = element.GetElementsByTagName("ForwardTarget");
            for (int i = extensions.Count - 1; i >= 0; i--)
            {
                element.RemoveChild(extensions[i]);
            }

            extensions = element.GetElementsByTagName("BcmAddress");
            for (int i = extensions.Count - 1; i >= 0; i--)
            {
                element.RemoveChild(extensions[i]);
            }

            // ---- file forward targets -----
            foreach (KeyValuePair<string, string> destination in _forwardTargets)
            {
                XmlElement childElement = element.OwnerDocument.CreateElement("ForwardTarget");
                XmlAttribute numberAttr = element.OwnerDocument.CreateAttribute("Number");
                XmlAttribute nameAttr = element.OwnerDocument.CreateAttribute("Name");
                childElement.SetAttributeNode(numberAttr);
                childElement.SetAttributeNode(nameAttr);
                numberAttr.Value = destination.Key;
                nameAttr.Value = destination.Value;
                element.AppendChild(childElement);
            }

            // ---- file extensions ----
            foreach (String extension in _extensions)
            {
                // Empty entries added through Extensions are dropped here, which matches Load
                // ignoring an empty Number.
                if (!string.IsNullOrEmpty(extension))
                {
                    XmlElement childElement = element.OwnerDocument.CreateElement("Extension");
                    XmlAttribute numberAttr = element.OwnerDocument.CreateAttribute("Number");
                    numberAttr.Value = extension;
                    childElement.Attributes.Append(numberAttr);
                    element.AppendChild(childElement);
                }
            }

            // ---- file voice mail ----
            XmlAttribute vmailAttrAdd = element.OwnerDocument.CreateAttribute("VoiceMail");
            vmailAttrAdd.Value = _voicemailNumber;
            element.SetAttributeNode(vmailAttrAdd);

            // ---- file bcm 
            if (!string.IsNullOrEmpty(BcmIpAddress))
            {
                // Only a non-empty address produces a BcmAddress element, so an empty address
                // round-trips as no element at all.
                XmlElement bcmElement = element.OwnerDocument.CreateElement("BcmAddress");
                XmlAttribute bcmIpAttr = element.OwnerDocument.CreateAttribute("IP");
                bcmIpAttr.Value = BcmIpAddress;
                bcmElement.Attributes.Append(bcmIpAttr);
                element.AppendChild(bcmElement);
            }

            if (_dialingNode != null)
            {
                XmlNodeList nodeList = element.GetElementsByTagName("Dialing");
                // If the target already has a Dialing element, that element is kept. Otherwise the
                // held node is imported, stored back in _dialingNode and appended as a clone, so
                // _dialingNode itself stays detached. For example, saving into a fresh element
                // appends a Dialing element, and saving again into the same element appends
                // nothing.
                if (nodeList.Count == 0)
                {
                    _dialingNode = element.OwnerDocument.ImportNode(_dialingNode, true);
                    element.AppendChild(_dialingNode.Clone());
                }
            }

            base.Save(element);
        }

        /// <summary>
        /// Starts from base.Equals and throws ConfigException if that passes for an object that is
        /// not a LANCTESection. For extensions, each of this instance's entries removes one equal
        /// entry from a copy of the other list, and any miss or leftover fails the check. For
        /// example, {10, 11, 10} against {10, 10, 11} empties the copy and matches, while against
        /// {10, 11, 11} the second 10 finds nothing. Voicemail and BcmAddress are compared with
        /// string equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            Boolean _equals = base.Equals(obj);
            if (_equals)
            {
                LANCTESection obj_sec = obj as LANCTESection;
                if (obj_sec == null) throw new ConfigException("LANCTESection.Equals() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
                _equals = _equals && (obj_sec._extensions.Count == _extensions.Count);
                if (_equals)
                {
                    Boolean _equalExtensions = true;
                    List<String> l = new List<string>(obj_sec._extensions);
                    foreach (String extension in _extensions)
                    {
                        int i = l.FindIndex(delegate(String cmpString) { return (cmpString == extension); });
                        if (i >= 0)
                            l.RemoveAt(i);
                        else
                        {
                            _equalExtensions = false;
                            break;
                        }
                    }
                    if (l.Count > 0)
                        _equalExtensions = false;
                    _equals = (!_equals) ? false : _equalExtensions;
                }

                _equals = (_equals) && (this.VoicemailNumber == obj_sec.VoicemailNumber);
                _equals = (_equals) && (this.BcmIpAddress == obj_sec.BcmIpAddress);
                // Equal counts, plus every key of the other instance being present here with the
                // same name, means both dictionaries hold the same pairs.
                _equals = _equals && (obj_sec._forwardTargets.Count == _forwardTargets.Count);
                if (_equals)
                {
                    Boolean _equalForwardTarget = true;
                    foreach (String keyString in obj_sec._forwardTargets.Keys)
                    {
                        if (!this._forwardTargets.ContainsKey(keyString))
                            _equalForwardTarget = false;
                        if (_equalForwardTarget && (this._forwardTargets[keyString] != obj_sec._forwardTargets[keyString]))
                            _equalForwardTarget = false;
                        if (!_equalForwardTarget)
                            break;
                    }
                    _equals = (!_equals) ? false : _equalForwardTarget;
                }
            }
            return _equals;
        }

        public override void CopyTo(ConfigSectionBase section)
        {
            base.CopyTo(section);
            LANCTESection dest_obj = section as LANCTESection;
            if (section == null) throw new ConfigException("LANCTESection.CopyTo() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
            // Refills the destination's existing collection rather than replacing it, so its
            // change handler stays attached and fires on each Clear and Add.
            dest_obj._extensions.Clear();
            foreach (String extension in _extensions)
                dest_obj._extensions.Add(extension);
            // The destination gets its own copy, so later edits on either side stay separate; a
            // reference obtained earlier from the destination's ForwardTargets no longer reflects
            // its state.
            dest_obj._forwardTargets = new Dictionary<string, string>(_forwardTargets);
            dest_obj._voicemailNumber = _voicemailNumber;
            dest_obj._bcmIpAddress = _bcmIpAddress;
        }
        #endregion

        #region Public methods


        #endregion

        #region Public properties
        /// <summary>
        /// Returns the observable collection itself, so Add, Remove and Clear through this
        /// interface reach FireModifiedEvent.
        /// </summary>
        public ICollection<String> Extensions
        {
            get { return _extensions; }
        }

        public String VoicemailNumber
        {
            get { return _voicemailNumber; }
            set { _voicemailNumber = value; }
        }

        /// <summary>
        /// Like VoicemailNumber, this is set without a change notification; Equals still compares
        /// it.
        /// </summary>
        public String BcmIpAddress
        {
            get { return _bcmIpAddress; }
            set { _bcmIpAddress = value; }
        }

        public Dictionary<String, String> ForwardTargets
        {
            get { return _forwardTargets; }
        }

        public override String ReadableName
        {
            get { return "Conf_LANCTESection"; }
        }

        public override String HelpMessage
        {
            get { return "Conf_LANCTESectionHelp"; }
        }
        #endregion

    }
}
