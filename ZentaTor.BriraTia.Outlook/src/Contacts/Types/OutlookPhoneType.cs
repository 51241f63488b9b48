namespace ZentaTor.BriraTia.Outlook.Contacts.Types
{
    /// <summary>
    /// The collection of enumerated types that represent telephone contact entries in an
    /// Outlook contact.
    /// </summary>
    public enum OutlookPhoneType
    {
        /// <summary>
        /// The values run from zero in this order, so a new phone type should go at the end to keep
        /// existing numbers.
        /// </summary>
        ASSISTANT_TELEPHONE_NUMBER = 0,
        BUSINESS_TELEPHONE_NUMBER,
        BUSINESS2_TELEPHONE_NUMBER,
        CAR_TELEPHONE_NUMBER,
        COMPANY_MAIN_PHONE_NUMBER,
        HOME_TELEPHONE_NUMBER,
        HOME2_TELEPHONE_NUMBER,
        OTHER_TELEPHONE_NUMBER,
        PRIMARY_TELEPHONE_NUMBER
        
 
    }
}
