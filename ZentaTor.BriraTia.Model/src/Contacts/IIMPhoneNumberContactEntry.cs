namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A phone number published by an instant-messaging service.
    /// </summary>
    public interface IIMPhoneNumberContactEntry : IPhoneNumberContactEntry
    {
    }
}
