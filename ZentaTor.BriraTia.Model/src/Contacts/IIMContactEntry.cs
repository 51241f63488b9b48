/*
 * A contact entry carrying an instant-messaging sign-in name.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface IIMContactEntry : ISimpleContactEntry
    {
        string SigninName { get; }
    }
}
