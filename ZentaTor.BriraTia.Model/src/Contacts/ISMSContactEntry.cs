namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A phone number that takes text messages.
    /// </summary>
    public interface ISMSContactEntry : IPhoneNumberContactEntry
    {
    }
}
