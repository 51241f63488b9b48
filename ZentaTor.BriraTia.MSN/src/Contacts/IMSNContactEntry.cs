using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.MSN.Contacts {
   /// <summary>
   /// A contact entry holding an MSN sign-in name.
   /// </summary>
   public interface IMSNContactEntry : IIMContactEntry {
   }
}
