namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Kind of a phone number published by a service. The names are saved with the number, so each
    /// keeps its spelling.
    /// </summary>
    public enum PhoneNumberType
    {
        None,
        phnExtension,
        phnHome,
        phnMobile,
        phnWork
    }
}
