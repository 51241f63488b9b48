/*
 * Visitor over any IMSNPresenceContactEntry, with a single interface-typed Visit.
 */
namespace ZentaTor.BriraTia.MSN.Contacts.Patterns {
   public interface IMSNPresenceContactEntryVisitor {

      void Visit(IMSNPresenceContactEntry entry);

   }
}
