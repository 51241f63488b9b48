/*
 * The name parts of a contact: display, first and surname.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface IName
    {
        string DisplayName { get; }
        string FirstName { get; }
        string Surname { get; }
    }
}
