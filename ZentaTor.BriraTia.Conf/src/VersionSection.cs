/*
 * Stores a single version string as one section of the configuration tree, read from and written
 * to the Version attribute of its OptionsSection element. Load resets to the default before
 * reading, and Save replaces the attribute. Equals and CopyTo extend the base versions with the
 * string.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZentaTor.BriraTia.Conf
{
    public class VersionSection : ConfigSectionBase
    {
        internal VersionSection(PhoneStarConfiguration config)
            : base(config)
        {
            _setDefaults();
        }

        private string _version;

        private void _setDefaults()
        {
            // Default used when the constructor runs and whenever Load finds no Version attribute.
            _version = "v1.0";
        }

        protected override void Load(XmlElement xml_element)
        {
            _setDefaults();

            XmlElement child_XML = GetElement(xml_element);

            XmlAttribute attribute = child_XML.GetAttributeNode("Version");
            if (attribute != null)
            {
                _version = attribute.Value;
            }

            base.Load(child_XML);
        }

        protected override void Save(XmlElement xml_element)
        {
            XmlElement child_XML = GetElement(xml_element);

            XmlAttribute attribute = child_XML.GetAttributeNode("Version");
            // Removed before it is recreated, so the element carries one Version attribute holding
            // the current value.
            if (attribute != null)
                child_XML.RemoveAttributeNode(attribute);
            attribute = child_XML.OwnerDocument.CreateAttribute("Version");
            attribute.Value = _version;
            child_XML.SetAttributeNode(attribute);

            base.Save(child_XML);
        }

        public override bool Equals(object obj)
        {
            bool bReturn = false;
            // Base equality checks the runtime type and the child sections first, so the cast
            // below only sees VersionSection objects.
            if (base.Equals(obj))
            {
                bReturn = true;
                VersionSection oCheckSection = obj as VersionSection;
                if (oCheckSection == null)
                    throw new ConfigException("VersionSection.Equals() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
                if (oCheckSection._version != _version)
                {
                    bReturn = false;
                }
            }
            return bReturn;
        }

        public override void CopyTo(ConfigSectionBase section)
        {
            // Throws ConfigException for a null or wrongly typed target before the version is
            // copied.
            base.CopyTo(section);
            VersionSection oCheckSection = section as VersionSection;
            if (section == null)
                throw new ConfigException("VersionSection.CopyTo() has encountered a nasty bug! An object of different type was passed for comparison! Needs to be fixed momentarily.");
            oCheckSection._version = this._version;
        }

        public string Version
        {
            get { return _version; }
            // Plain setter: it raises no modified notification, unlike the dialing-rules setters.
            set { _version = value; }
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
