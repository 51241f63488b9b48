using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.MSN.Contacts {
   /// <summary>
   /// The MSN part's contact provider, as other parts pick it out among the providers.
   /// </summary>
   public interface IMSNContactProvider : IContactProvider {
   }
}
