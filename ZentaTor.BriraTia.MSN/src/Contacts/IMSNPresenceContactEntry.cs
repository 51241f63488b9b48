/*
 * Contact-entry interfaces that carry an MSN presence; the service variant adds SetPresence
 * alongside the settable Presence property.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.MSN.Types;

namespace ZentaTor.BriraTia.MSN.Contacts {
   public interface IMSNPresenceContactEntry : IContactEntry {
      MSNPresence Presence {get; set;}
   }

   public interface IMSNServicePresenceContactEntry 
      : IMSNPresenceContactEntry, Model.Contacts.IServicePresenceContactEntry {

      void SetPresence(MSNPresence presence);

   }
}
