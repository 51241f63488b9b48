/*
 * Holds the settings for sending SMS messages through an HTTP request: base URI, credentials,
 * method, reply addresses, supported reply types, a default reply target, a string-to-string URI
 * dictionary and an integer-to-string reply target map. Load resets the defaults and overlays the
 * attributes and child elements of its OptionsSection. Save removes and rewrites them, while
 * Equals and CopyTo cover a subset of the fields. A ClearText flag is raised whenever a password
 * matching a brace pattern is loaded or assigned.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

namespace ZentaTor.BriraTia.Conf
{ 
    public class HttpSMSSection : ConfigSectionBase
    {
        /// <summary>
        /// Fills the defaults; username, password and the reply addresses start null.
        /// </summary>
        internal HttpSMSSection(PhoneStarConfiguration config)
            : base(config)
        {
            _setDefaults();
        }

        /// <summary>
        /// Load replaces each map wholesale whenever the XML has at least one entry of its kind;
        /// otherwise the defaults set below stay.
        /// </summary>
        private Dictionary<string, string> _uriDictionary = new Dictionary<string, string>();
        private Dictionary<int, string> _replyTargetMap = new Dictionary<int, string>();
        private string _baseURI;
        private string _username;
        private string _password;
        private string _method;
        private string _replyEmail;
        private string _replyPhone;
        private string _supportedReplies;
        /// <summary>
        /// Set by Load or by the Password setter when the pattern matches; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _clearText;
        private int _defaultReplyTarget;

        /// <summary>
        /// Resets only the method, base URI, supported replies, default target and the two maps.
        /// Username, password, reply email, reply phone and the ClearText flag keep their values,
        /// so a later Load without those attributes keeps the earlier values.
        /// </summary>
        private void _setDefaults()
        {
            _method = "GET";

            _baseURI = "https://www.messagenet.com.au/dotNet/Lodge.asmx/LodgeSMSMessageWithReply";

            _supportedReplies = "";

            // Populate the url dictionary
            _uriDictionary.Clear();
            _uriDictionary.Add("Username", "%u");
            _uriDictionary.Add("Pwd", "%p");
            _uriDictionary.Add("PhoneNumber", "%n");
            _uriDictionary.Add("PhoneMessage", "%m");
            _uriDictionary.Add("ReplyType", "%t");
            _uriDictionary.Add("ReplyPath", "%r");

            _replyTargetMap.Clear();
            _replyTargetMap.Add(0, "EMAIL");
            _replyTargetMap.Add(1, "HEADER");

            _supportedReplies = "rtEmail,rtMobile";
            _defaultReplyTarget = 0;
        }

        protected override void Load(XmlElement xml_element)
        {
            // Defaults come first, so missing attributes and absent map elements fall back to the
            // values from _setDefaults.
            _setDefaults();

            XmlElement child_XML = GetElement(xml_element);

            XmlAttribute baseURI = child_XML.GetAttributeNode("BaseURI");
            if (baseURI != null)
            {
                _baseURI = baseURI.Value;
            }

            XmlAttribute username = child_XML.GetAttributeNode("Username");
            if (username != null)
            {
                _username = username.Value;
            }

            XmlAttribute password = child_XML.GetAttributeNode("Password");
            if (password != null)
            {
                _password = password.Value;
            }

            XmlAttribute replyTypes = child_XML.GetAttributeNode("ReplyTypes");
            if (replyTypes != null)
            {
                _supportedReplies = replyTypes.Value;
            }

            // The pattern matches wherever any character is followed by a closing brace,
            // optionally after opening braces, e.g. "{x}" or "ab}"; a match raises the ClearText
            // flag.
            Regex isEncrypted = new Regex(@"\{*.\}");
            if (!String.IsNullOrEmpty(_password) && isEncrypted.Match(_password).Success)
                _clearText = true;

            XmlAttribute method = child_XML.GetAttributeNode("Method");
            if (method != null)
            {
                _method = method.Value;
            }

            XmlAttribute defaultReplyTarget = child_XML.GetAttributeNode("DefaultTarget");
            if (defaultReplyTarget != null)
            {
                short result = 0;
                // TryParse writes 0 on failure, so a non-numeric or out-of-range value such as
                // "abc" or "40000" gives target 0; the parsed short then widens into the int
                // field.
                Int16.TryParse(defaultReplyTarget.Value, out result);
                _defaultReplyTarget = result;
            }

            XmlAttribute replyEmail = child_XML.GetAttributeNode("ReplyEmail");
            if (replyEmail != null)
            {
                _replyEmail = replyEmail.Value;
            }

            XmlAttribute replyPhone = child_XML.GetAttributeNode("ReplySMS");
            if (replyPhone != null)
            {
                _replyPhone = replyPhone.Value;
            }

            // GetElementsByTagName searches all descendants, so URIDictionary elements nested
            // under child sections are read here too. Each entry needs both Key and Value
            // attributes, and a repeated key makes Dictionary.Add throw ArgumentException.
            XmlNodeList urlDictionaryEntries = child_XML.GetElementsByTagName("URIDictionary");
            if (urlDictionaryEntries.Count > 0)
            {
                _uriDictionary.Clear();
                foreach (XmlElement urlDictionaryEntry in urlDictionaryEntries)
                {
                    XmlAttribute key = urlDictionaryEntry.Attributes["Key"];
                    XmlAttribute valueAttr = urlDictionaryEntry.Attributes["Value"];

                    _uriDictionary.Add(key.Value, valueAttr.Value);
                }
            }

            XmlNodeList replyTargetEntries = child_XML.GetElementsByTagName("TargetMap");
            if (replyTargetEntries.Count > 0)
            {
                _replyTargetMap.Clear();
                foreach (XmlElement replyTargetEntry in replyTargetEntries)
                {
                    XmlAttribute targetID = replyTargetEntry.Attributes["TargetID"];
                    XmlAttribute target = replyTargetEntry.Attributes["TargetString"];
                    // Entries that lack either attribute, or whose TargetID is not a valid short,
                    // are skipped; a repeated ID still makes Add throw.
                    if (targetID != null && target != null)
                    {
                        short replyID = 0;
                        if (!Int16.TryParse(targetID.Value, out replyID))
                            continue;
                        _replyTargetMap.Add(replyID, target.Value);
                    }
                }
            }

            // Child sections load from this section's OptionsSection, after both maps have been
            // read.
            base.Load(child_XML);
        }

        protected override void Save(XmlElement xml_element)
        {
            XmlElement child_XML = GetElement(xml_element);

            // The node list is live, so entries are removed from the end to keep the remaining
            // indexes valid while the list shrinks. RemoveChild accepts only direct children of
            // this element.
            XmlNodeList replyTargetEntries = child_XML.GetElementsByTagName("TargetMap");
            for (int i = replyTargetEntries.Count - 1; i >= 0; i--)
                child_XML.RemoveChild(replyTargetEntries[i]);

            XmlNodeList urlDictionaryEntries = child_XML.GetElementsByTagName("URIDictionary");
            for (int i = urlDictionaryEntries.Count - 1; i >= 0; i--)
                child_XML.RemoveChild(urlDictionaryEntries[i]);

            // Every scalar attribute is removed before it is recreated, so each appears exactly
            // once with the current field value.
            XmlAttribute attribute = child_XML.GetAttributeNode("BaseURI");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("Username");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("Password");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("Method");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("DefaultTarget");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("ReplyEmail");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("ReplySMS");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.GetAttributeNode("ReplyTypes");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("BaseURI");
            attribute.Value = _baseURI;
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("Username");
            attribute.Value = _username;
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("Password");
            attribute.Value = _password;
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("Method");
            attribute.Value = _method;
            child_XML.SetAttributeNode(attribute);

            // Written as the decimal text of the int. Load reads it back as a short, so values
            // above 32767 or below -32768 load as 0.
            attribute = child_XML.OwnerDocument.CreateAttribute("DefaultTarget");
            attribute.Value = _defaultReplyTarget.ToString();
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("ReplyEmail");
            attribute.Value = _replyEmail;
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("ReplySMS");
            attribute.Value = _replyPhone;
            child_XML.SetAttributeNode(attribute);

            attribute = child_XML.OwnerDocument.CreateAttribute("ReplyTypes");
            attribute.Value = _supportedReplies;
            child_XML.SetAttributeNode(attribute);

            // Map entries are appended after the attributes as new child elements, one per pair,
            // in each dictionary's enumeration order; Load reads them back by the same element and
            // attribute names.
            foreach (KeyValuePair<string, string> entry in _uriDictionary)
            {
                XmlElement urlElement = child_XML.OwnerDocument.CreateElement("URIDictionary");
                XmlAttribute keyAttribute = child_XML.OwnerDocument.CreateAttribute("Key");
                XmlAttribute valueAttribute = child_XML.OwnerDocument.CreateAttribute("Value");
                urlElement.SetAttributeNode(keyAttribute);
                urlElement.SetAttributeNode(valueAttribute);
 
                keyAttribute.Value = entry.Key;
                valueAttribute.Value = entry.Value;

                child_XML.AppendChild(urlElement);
            }

            // TargetID is written from the int key; Load skips any ID that does not parse as a
            // short.
            foreach (KeyValuePair<int, string> entry in _replyTargetMap)
            {
                XmlElement targetElement = child_XML.OwnerDocument.CreateElement("TargetMap");
                XmlAttribute idAttribute = child_XML.OwnerDocument.CreateAttribute("TargetID");
                XmlAttribute valueAttribute = child_XML.OwnerDocument.CreateAttribute("TargetString");
                targetElement.SetAttributeNode(idAttribute);
                targetElement.SetAttributeNode(valueAttribute);

                idAttribute.Value = entry.Key.ToString(); 
                valueAttribute.Value = entry.Value;

                child_XML.AppendChild(targetElement);
            }

            base.Save(child_XML);
        }

        public override bool Equals(object obj)
        {
            bool bReturn = false;

            // Beyond the base checks, equality covers the password, method, base URI, username and
            // both maps. The reply addresses, supported replies, default target and the ClearText
            // flag take no part.
            if (base.Equals(obj))
            {
                bReturn = true;
                HttpSMSSection oCheckSection = obj as HttpSMSSection;
                if (oCheckSection == null)
                    throw new ConfigException("HttpSMSSection.Equals() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
                if (oCheckSection._password != _password) bReturn = false;
                if (oCheckSection._method != _method) bReturn = false;
                if (oCheckSection._baseURI != _baseURI) bReturn = false;
                if (oCheckSection._username != _username) bReturn = false;
                // Equal counts, plus every key of the other map being present here with the same
                // value, mean the maps hold the same pairs, e.g. {0:EMAIL,1:HEADER} equals
                // {1:HEADER,0:EMAIL}.
                if (oCheckSection._uriDictionary.Count != _uriDictionary.Count) bReturn = false;
                if (oCheckSection._replyTargetMap.Count != _replyTargetMap.Count) bReturn = false;

                if (bReturn)
                {
                    foreach (int key in oCheckSection._replyTargetMap.Keys)
                    {
                        if (!this._replyTargetMap.ContainsKey(key)) bReturn = false;
                        if (bReturn && (this._replyTargetMap[key] != oCheckSection._replyTargetMap[key])) bReturn = false;
                        if (!bReturn) break;
                    }

                    foreach (string key in oCheckSection._uriDictionary.Keys)
                    {
                        if (!this._uriDictionary.ContainsKey(key)) bReturn = false;
                        if (bReturn && (this._uriDictionary[key] != oCheckSection._uriDictionary[key])) bReturn = false;
                        if (!bReturn) break;
                    }
                }
            }
            return bReturn;
        }

        public override void CopyTo(ConfigSectionBase section)
        {
            // The base call throws ConfigException for a null or differently typed target before
            // anything is copied.
            base.CopyTo(section);
            HttpSMSSection oCheckSection = section as HttpSMSSection;
            if (section == null)
                throw new ConfigException("HttpSMSSection.CopyTo() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");

            // Entries are copied into the target's existing dictionary objects. Only the two maps
            // and the four strings below are copied.
            oCheckSection._uriDictionary.Clear();
            foreach (KeyValuePair<string, string> entry in _uriDictionary)
            {
                oCheckSection._uriDictionary.Add(entry.Key, entry.Value);
            }

            oCheckSection._replyTargetMap.Clear();
            foreach (KeyValuePair<int, string> entry in _replyTargetMap)
            {
                oCheckSection._replyTargetMap.Add(entry.Key, entry.Value);
            }

            oCheckSection._baseURI = this._baseURI;
            oCheckSection._username = this._username;
            oCheckSection._password = this._password;
            oCheckSection._method = this._method;
        }

        /// <summary>
        /// These setters store the value directly and raise no modified notification.
        /// </summary>
        public string BaseURI
        {
            get { return _baseURI; }
            set { _baseURI = value; }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // Once ClearText is set, the value is not tested. Otherwise a value matching the
                // brace pattern, e.g. "{x}", sets the flag. A null value reaches Regex.Match and
                // throws ArgumentNullException while the flag is still false.
                if (!_clearText)
                {
                    Regex isEncrypted = new Regex(@"\{*.\}");
                    if (isEncrypted.Match(value).Success) _clearText = true;
                }
                _password = value;
            }
        }

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// Returns the live dictionary, so a caller's edits change what Save writes; the setter
        /// swaps in the caller's instance.
        /// </summary>
        public Dictionary<string, string> URIDictionary
        {
            get { return _uriDictionary; }
            set { _uriDictionary = value; }
        }

        /// <summary>
        /// Live-instance behaviour is the same as for URIDictionary.
        /// </summary>
        public Dictionary<int, string> ReplyTargetMap
        {
            get { return _replyTargetMap; }
            set { _replyTargetMap = value; }
        }

        public int DefaultReplyTarget
        {
            get { return _defaultReplyTarget; }
            set
            {
                _defaultReplyTarget = value;
            }
        }

        public string ReplyEmail
        {
            get { return _replyEmail; }
            set { _replyEmail = value; }
        }

        public string ReplySMS
        {
            get { return _replyPhone; }
            set { _replyPhone = value; }
        }

        /// <summary>
        /// Read-only; only Load and the Password setter change it.
        /// </summary>
        public bool ClearText
        {
            get { return _clearText; }
        }

        public string SupportedReplies
        {
            get { return _supportedReplies; }
            set { _supportedReplies = value; }
        }

        public override string ReadableName
        {
            get { return "Conf_HttpSMSSection"; }
        }

        public override string HelpMessage
        {
            get { return "Conf_HttpSMSSectionHelp"; }
        }

    }
}
