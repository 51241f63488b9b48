/*
 * Visitor with a Visit overload for each of three MSN contact-entry classes, chosen by concrete
 * type.
 */
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.MSN.Contacts.Patterns {
   public interface IMSNAssembly_ContactEntryVisitor : IVisitor {
      void Visit(MSNPresenceContactEntry AContactEntry);
      void Visit(MSNServicePresenceContactEntry AContactEntry);
      void Visit(MSNContactEntry AContactEntry);
   }
}
