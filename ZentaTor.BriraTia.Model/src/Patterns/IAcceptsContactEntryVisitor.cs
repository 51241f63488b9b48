/*
 * Implemented by entries that pass themselves to a contact entry visitor.
 */
namespace ZentaTor.BriraTia.Model.Patterns
{
    public interface IAcceptsContactEntryVisitor
    {
        void AcceptVisitor(IContactEntryVisitor AVisitor);
    }
}
