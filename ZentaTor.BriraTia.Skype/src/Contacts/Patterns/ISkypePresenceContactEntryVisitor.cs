/*
 * Visitor that takes any Skype presence entry through its interface rather than its concrete type.
 */
namespace ZentaTor.BriraTia.Skype.Contacts.Patterns {
   public interface ISkypePresenceContactEntryVisitor {

      void Visit(ISkypePresenceContactEntry entry);

   }
}
