using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Skype.Contacts {
   /// <summary>
   /// Marks the Skype contact provider, so sub-contacts can be told apart by their provider.
   /// </summary>
   public interface ISkypeContactProvider : IContactProvider {
   }
}
