using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Skype.Contacts {
   /// <summary>
   /// A contact entry holding a Skype sign-in name.
   /// </summary>
   public interface ISkypeContactEntry : IIMContactEntry {
   }
}
