using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Skype.Contacts.Patterns {
   /// <summary>
   /// One Visit overload for each concrete Skype contact entry type.
   /// </summary>
   public interface ISkypeAssembly_ContactEntryVisitor : IVisitor {
      void Visit(SkypePresenceContactEntry AContactEntry);
      void Visit(SkypeServicePresenceContactEntry AContactEntry);
      void Visit(SkypeContactEntry AContactEntry);
   }
}
