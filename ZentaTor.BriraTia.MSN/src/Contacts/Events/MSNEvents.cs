/*
 * Delegate shapes for the events IMSNService raises: contact added, changed or removed, contact
 * status changed, and own status changed. Each passes the raising service first.
 */
using ZentaTor.BriraTia.MSN.Types;

namespace ZentaTor.BriraTia.MSN.Contacts.Events {
   public delegate void MSNContactAdded(IMSNService sender, MSNIntermediateContact contact);
   public delegate void MSNContactChanged(IMSNService sender, MSNIntermediateContact contact);
   public delegate void MSNContactRemoved(IMSNService sender, MSNIntermediateContact contact);
   public delegate void MSNContactStatusChanged(IMSNService sender, MSNIntermediateContact contact, MSNPresence status);
   public delegate void MSNMyStatusChanged(IMSNService sender, MSNPresence newState);
}
