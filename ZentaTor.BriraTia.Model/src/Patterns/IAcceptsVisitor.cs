/*
 * Implemented by objects that pass themselves to a generic visitor.
 */
namespace ZentaTor.BriraTia.Model.Patterns
{
    public interface IAcceptsVisitor
    {
        void AcceptVisitor(IVisitor visitor);
    }
}
