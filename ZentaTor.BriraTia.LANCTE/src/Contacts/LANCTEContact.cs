using System;
using ZentaTor.BriraTia.Model.Contacts;
using System.Xml.Serialization;
namespace ZentaTor.BriraTia.LANCTE.Contacts
{
    public class LANCTEContact : UnassociatedContact
    {
        /// <summary>
        /// baseline device is not named if the alias consists of only a local number (which is also the Name.Number)
        /// user-modified names are indicated by SortkeyPrefix u_
        /// </summary>
        private bool _deviceIsNamed;
        
        private bool DeviceIsNamed
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _deviceIsNamed; }
        }

        public void UpdateContactName(string AExtension)
        {
            UpdateContactName(AExtension, string.Empty);
        }

        public void UpdateContactName(string AExtension, string ADeviceName)
        {            
            // logic, if alias is different, SortkeyMayHaveChanged is not called since the setter for alias triggers a fresh sorting anyway
            bool previousState = DeviceIsNamed;
            _deviceIsNamed = false;
            // A null extension becomes empty, so the Trim calls below never see null.
            if (AExtension == null) { AExtension = string.Empty; }
            string newAlias = AExtension;
            // A device name equal to the extension after trimming counts as unnamed, so "101" with
            // device " 101 " keeps alias "101" and the u_ prefix.
            if (!string.IsNullOrEmpty(ADeviceName) && !(ADeviceName.Trim() == AExtension.Trim()))
            {
                // Example: device "Desk " and extension " 101" give alias "Desk (101)".
                newAlias = ADeviceName.Trim() + " (" + AExtension.Trim() + ")";
                _deviceIsNamed = true;
            }
            // Assigning a different alias already triggers a fresh sorting, so the sort key only
            // needs an explicit refresh when the alias is unchanged but the named state flipped.
            if (newAlias != Name.Alias)
            {
                Name.Alias = newAlias;
            }
            else if(previousState != DeviceIsNamed)
            {
                SortkeyMayHaveChanged();
            }                        
        }

        /// <summary>
        /// if not set, user modified names will end up with cu_ prefix, so prefix u_
        /// </summary>
        public override string NonPrimeSortKeyPrefix()
        {
            // Only unnamed entries get the u_ prefix; named ones keep the base prefix.
            if (DeviceIsNamed) { return base.NonPrimeSortKeyPrefix(); }            
            return "u_";
        }

        /// <summary>
        /// to be used by the serializer and the test
        /// </summary>
        [XmlAttribute("DeviceIsNamed")]
        public bool XmlSerializationDeviceIsNamed
        {
            get { return DeviceIsNamed; }
            set
            { 
                // Only an actual change re-sorts, so restoring the same value leaves ordering
                // untouched.
                if (DeviceIsNamed != value)
                {
                    _deviceIsNamed = value;
                    SortkeyMayHaveChanged();
                }
            }
        }

        public LANCTEContact(ILANCTEContactProvider AContactProvider, string AUniqueIdentifier):base(AContactProvider, AUniqueIdentifier)
        {
        }

        /// <summary>
        /// overload for xml serializer
        /// </summary>
        internal LANCTEContact()
            : this(null, string.Empty)
        {
        }
    }
}
