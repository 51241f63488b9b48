/*
 * Holds three dialing-rule settings, an on/off flag, a prefix and a length, as one section of the
 * configuration tree. Load resets them to defaults and then overlays whatever attributes its
 * OptionsSection element carries. Save rewrites those attributes from the fields. The public
 * setters report real changes up the tree through FireModifiedEvent, and Equals and CopyTo extend
 * the base versions with the three fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZentaTor.BriraTia.Conf
{
    public class DialingRulesSection : ConfigSectionBase
    {
        /// <summary>
        /// Starts from the defaults: disabled, empty prefix, length 0.
        /// </summary>
        internal DialingRulesSection(PhoneStarConfiguration config)
            : base(config)
        {
            _setDefaults();
        }

        private string _intraBCMPrefix = string.Empty;
        private short _intraBCMLength;
        private bool _enabled;
        private void _setDefaults()
        {
            _intraBCMLength = 0;
            _intraBCMPrefix = string.Empty;
            _enabled = false;
        }
        protected override void Load(XmlElement xml_element)
        {
            // Resetting first means that an attribute missing from the XML yields the default
            // rather than a value left over from an earlier load.
            _setDefaults();

            XmlElement child_XML = GetElement(xml_element);

            XmlAttribute attribute = child_XML.GetAttributeNode("IntraBCMPrefix");
            if (attribute != null)
            {
                _intraBCMPrefix = attribute.Value;
            }

            XmlAttribute attribute1 = child_XML.GetAttributeNode("IntraBCMLength");
            // A missing attribute keeps 0. A non-numeric or out-of-range value such as "abc" or
            // "40000" (beyond a short's 32767) also ends as 0.
            if (attribute1 != null && !short.TryParse(attribute1.Value, out _intraBCMLength))
            {
                _intraBCMLength = 0;
            }
            XmlAttribute attribute2 = child_XML.GetAttributeNode("Enabled");
            // Only the exact lowercase text "true" enables the rules; "True", "1" or a missing
            // attribute leave them disabled.
            if (attribute2 != null && attribute2.Value == "true")
            {
                _enabled = true;
            }

            // Child sections read from this section's own element, not from the parent's.
            base.Load(child_XML);
        }
        protected override void Save(XmlElement xml_element)
        {
            XmlElement child_XML = GetElement(xml_element);

            // Old attributes are removed first so that each is then written once, in the order
            // Enabled, IntraBCMPrefix, IntraBCMLength.
            XmlAttribute attribute1 = child_XML.GetAttributeNode("IntraBCMLength");
            if (attribute1 != null)
                child_XML.RemoveAttributeNode(attribute1);
            XmlAttribute attribute = child_XML.GetAttributeNode("IntraBCMPrefix");
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);
            XmlAttribute attribute2 = child_XML.GetAttributeNode("Enabled");
            if (attribute2 != null)
                child_XML.RemoveAttributeNode(attribute2);

            attribute2 = child_XML.OwnerDocument.CreateAttribute("Enabled");
            // Written as lowercase text, which matches the exact test in Load, so a save followed
            // by a reload keeps the flag.
            attribute2.Value = _enabled ? "true" : "false";
            child_XML.SetAttributeNode(attribute2);

            attribute = child_XML.OwnerDocument.CreateAttribute("IntraBCMPrefix");
            attribute.Value = _intraBCMPrefix;
            child_XML.SetAttributeNode(attribute);

            attribute1 = child_XML.OwnerDocument.CreateAttribute("IntraBCMLength");
            attribute1.Value = _intraBCMLength.ToString();
            child_XML.SetAttributeNode(attribute1);

            base.Save(child_XML);
        }

        public override bool Equals(object obj)
        {
            // The base check already rejects null and other runtime types, so only same-type
            // sections reach the field comparisons.
            bool bReturn = base.Equals(obj);
            if (bReturn)
            {
                DialingRulesSection oCheckSection = obj as DialingRulesSection;
                if (oCheckSection == null)
                    throw new ConfigException("DialingRulesSection.Equals() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");

                bReturn = (bReturn && oCheckSection._intraBCMPrefix == this._intraBCMPrefix);
                bReturn = (bReturn && oCheckSection._intraBCMLength == this._intraBCMLength);
                bReturn = (bReturn && oCheckSection._enabled == this._enabled);
            }
            return bReturn;
        }

        public override void CopyTo(ConfigSectionBase section)
        {
            // The base call throws ConfigException for a null or differently typed target before
            // the three fields are copied.
            base.CopyTo(section);
            DialingRulesSection oCheckSection = section as DialingRulesSection;
            if (section == null)
                throw new ConfigException("DialingRulesSection.CopyTo() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");

            oCheckSection._intraBCMLength = this._intraBCMLength;
            oCheckSection._intraBCMPrefix = this._intraBCMPrefix;
            oCheckSection._enabled = this._enabled;
        }

        public bool IntraBCMDialingRulesEnabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // A modified notice fires only on a real change; setting the current value again
                // is silent.
                if ( _enabled != value )
                {
                    _enabled = value;
                    FireModifiedEvent(this);
                }
            }
        }

        public short IntraBCMLength
        {
            get
            {
                return _intraBCMLength;
            }
            set
            {
                if (_intraBCMLength != value)
                {
                    _intraBCMLength = value;
                    FireModifiedEvent(this);
                }
            }
        }

        public string IntraBCMPrefix
        {
            get
            {
                return _intraBCMPrefix;
            }
            set
            {
                if (_intraBCMPrefix != value)
                {
                    _intraBCMPrefix = value;
                    FireModifiedEvent(this);
                }
            }
        }

        public override string ReadableName
        {
            get { return "Conf_DialingRulesSection"; }
        }

        public override string HelpMessage
        {
            get { return "Conf_DialingRulesSectionHelp"; }
        }
    }
}
