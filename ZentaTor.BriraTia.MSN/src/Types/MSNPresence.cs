/*
 * Presence values shared with the Messenger API. Members set from MISTATUS let the service cast
 * between the two enums in both directions, while the Local members carry values of their own.
 */
using MSNMessengerAPI;

namespace ZentaTor.BriraTia.MSN.Types
{
   public enum MSNPresence
   {
      msnpUnknown = MISTATUS.MISTATUS_UNKNOWN,
      msnpOffline = MISTATUS.MISTATUS_OFFLINE,
      msnpOnline = MISTATUS.MISTATUS_ONLINE,
      msnpInvisible = MISTATUS.MISTATUS_INVISIBLE,
      msnpBusy = MISTATUS.MISTATUS_BUSY,
      msnpBeRightBack = MISTATUS.MISTATUS_BE_RIGHT_BACK,
      msnpIdle = MISTATUS.MISTATUS_IDLE,
      msnpAway = MISTATUS.MISTATUS_AWAY,
      msnpOnThePhone = MISTATUS.MISTATUS_ON_THE_PHONE,
      msnpOutToLunch = MISTATUS.MISTATUS_OUT_TO_LUNCH,
      msnpLocalFindingServer = 0x100,
      msnpLocalConnectingToServer = 0x200,
      msnpLocalSynchronisingWithServer = 0x300,
      msnpLocalDisconnectingFromServer = 0x400
   }
}
