/*
 * Instant-messaging facility for MSN that adds a readable and writable own presence to the general
 * interface.
 */
using ZentaTor.BriraTia.MSN.Types;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.MSN.IM {
   public interface IMSNInstantMessaging : IInstantMessaging, IFacility {
      #region - Properties -
      MSNPresence MyPresence { get; set; }
      #endregion - Properties -
   }
}
