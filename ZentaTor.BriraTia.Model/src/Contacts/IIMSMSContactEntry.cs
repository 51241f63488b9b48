namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A mobile number published by an instant-messaging service, usable for text messages.
    /// </summary>
    public interface IIMSMSContactEntry : IIMPhoneNumberContactEntry, ISMSContactEntry
    {
    }
}
