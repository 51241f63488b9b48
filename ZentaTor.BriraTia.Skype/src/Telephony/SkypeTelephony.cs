using System.Diagnostics;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Skype.Contacts;

namespace ZentaTor.BriraTia.Skype.Telephony {
   /// <summary>
   /// Places Skype calls to Skype contacts, and SkypeOut calls to phone numbers, while the service
   /// is available.
   /// </summary>
   public class SkypeTelephony : Model.Facilities.Telephony.ITelephony {
      private ISkypeService _service;

      public SkypeTelephony(ISkypeService parent) {
         if (parent == null) {
            InTouchApplicationLog.WriteEntry("Attempt to instantiate Skype Telephony facility passing null",
                                             LogDetailLevel.Normal,
                                             InTouchLogCategory.Skype_facility,
                                             0,
                                             EventLogEntryType.Error);

            throw new PhoneStarModelException("Attempt to instantiate Skype Telephony facility passing null");
         }
         _service = parent;
      }

      public void MakeCall(ISkypeContactEntry contact) {
         _service.StartCall(contact.SigninName);
      }

      /// <summary>
      /// Dials the number as entered, not the office-dialable form, since SkypeOut does not go
      /// through the office phone system.
      /// </summary>
      public void MakeSkypeOutCall(IPhoneNumberContactEntry phone_number) {
         _service.StartSkypeOutCall(phone_number.RawPhoneNumber);
      }

      /// <summary>
      /// Skype contacts are called directly and phone numbers through SkypeOut, only while the
      /// service is available.
      /// </summary>
      public bool Consumes(IContactEntry contact_entry) {
         return (contact_entry is ISkypeContactEntry || contact_entry is IPhoneNumberContactEntry) &&
                 Service.Status == ServiceAvailabilityStatus.Available;
      }

      public IThirdPartyService Service {
         get {
            return _service;
         }
      }
   }
}
