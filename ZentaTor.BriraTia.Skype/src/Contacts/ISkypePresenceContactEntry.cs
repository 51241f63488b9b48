using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype.Contacts {
   /// <summary>
   /// A contact entry that carries a Skype contact's presence.
   /// </summary>
   public interface ISkypePresenceContactEntry : IContactEntry {
      SkypePresence Presence {get; set;}
   }

   /// <summary>
   /// The user's own presence; SetPresence asks the service to change it.
   /// </summary>
   public interface ISkypeServicePresenceContactEntry : Model.Contacts.IServicePresenceContactEntry {
      SkypeUserPresence Presence {get; set;}

      void SetPresence(SkypeUserPresence presence);
   }
}
