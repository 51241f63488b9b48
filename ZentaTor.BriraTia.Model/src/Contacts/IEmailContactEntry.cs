/*
 * A contact entry carrying an email address, the input of IEmail.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface IEmailContactEntry : ISimpleContactEntry
    {
        string EmailAddress { get; }
    }
}
