/*
 * A contact entry whose content is one string field.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public interface ISimpleContactEntry : IContactEntry
    {
        string Field { get; }
    }
}
