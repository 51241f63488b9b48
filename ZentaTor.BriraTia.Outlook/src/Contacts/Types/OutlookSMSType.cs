namespace ZentaTor.BriraTia.Outlook.Contacts.Types
{
    /// <summary>
    /// The collection of enumerated types that represent sms contact entries in an
    /// Outlook contact.
    /// </summary>
    public enum OutlookSMSType
    {
        /// <summary>
        /// Mobile numbers are the only entry treated as an SMS target.
        /// </summary>
        MOBILE_TELEPHONE_NUMBER =0
    }
}
