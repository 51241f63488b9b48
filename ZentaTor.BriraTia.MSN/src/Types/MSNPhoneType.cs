/*
 * Phone-number kinds that key PhoneNumbers; only Home, Work and Mobile get filled.
 */
namespace ZentaTor.BriraTia.MSN.Types
{
   public enum MSNPhoneType
   {
      msnphAll = -1,
      msnphHome = 0,
      msnphWork = 1,
      msnphMobile = 2,
      msnphCustom = 3
   }
}
