using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Model.Patterns
{
    /// <summary>
    /// Visits the model's own entry classes; entries of the service assemblies reach their visitor
    /// through the matching *AssemblyVisitor.
    /// </summary>
    public interface IContactEntryVisitor : IVisitor
    {
        void Visit(PhoneNumberContactEntry AContactEntry);
        void Visit(IMContactEntry AContactEntry);
        void Visit(EmailContactEntry AContactEntry);

        IVisitor LANCTEAssemblyVisitor { get; }
        IVisitor OutlookAssemblyVisitor { get; }
        IVisitor MSNAssemblyVisitor { get; }
        IVisitor SkypeAssemblyVisitor { get; }
    }
}
