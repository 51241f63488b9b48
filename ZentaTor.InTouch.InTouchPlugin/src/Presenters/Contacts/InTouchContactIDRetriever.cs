/*
 * Pulls contact identifiers out of Outlook items through raw MAPI calls on each item's MAPIOBJECT.
 * For a mail item it reads the received-by entry ID and opens that entry through the session's
 * MAPI object. If the entry is a mail user, it returns the user's entry ID and its SMTP or email
 * address. For an appointment it resolves three named string properties and returns the ID, number
 * and name stored in them. Both methods take a raw COM pointer with Marshal.GetIUnknownForObject
 * and release it in a finally block, and both report success through their bool result, with the
 * out strings starting empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;

using MAPI33;
using MapiTypes = MAPI33.MapiTypes;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts {
  class InTouchContactIDRetriever {
    /// <summary>
    /// Builds a typed property tag by OR-ing a type into a tag, which assumes the type bits of tag
    /// are clear; for example, a named-property tag plus PT_UNICODE becomes a Unicode string tag.
    /// </summary>
    protected static Tags IDAndTypeToTag(Tags tag, TagTypes tagtype) {
      return (Tags) ((int) tag | (int) tagtype);
    }

    /// <summary>
    /// Returns true when an entry ID or an address was found. It returns false for a failed MAPI
    /// call, a non-binary received-by value, a null session, or an entry that is not a mail user.
    /// </summary>
    public static bool GetContactIDFromMailItem(Outlook.MailItem Mail_Item, out string contact_id, out string contact_email) {
      bool result = false;
      contact_email = "";
      contact_id = "";
      Error code;
      IntPtr unknownForObject = IntPtr.Zero;
      IMessage message;
      MapiTypes.Value[] values;

      try {
        // The raw pointer holds its own reference, which the outer finally releases whatever
        // happens in the using block below.
        unknownForObject = Marshal.GetIUnknownForObject(Mail_Item.MAPIOBJECT);
        message = (IMessage) unknownForObject;

        using (message) {
          // values is reused further down for the mail user's properties, so the received-by entry
          // ID must be consumed before that second GetProps.
          code = message.GetProps(new Tags[] { Tags.PR_RECEIVED_BY_ENTRYID }, 0, out values);
          if (code == Error.Success && (values[0] is MapiTypes.MapiBinary)) {
            Outlook.NameSpace session = Mail_Item.Session;

            if (session != null) {
              // The session's MAPIOBJECT is read through late-bound InvokeMember, using the
              // invariant culture so the call does not depend on locale.
              object MAPI_session = session.GetType().InvokeMember("MAPIOBJECT", BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty, null, session, new object[] { }, CultureInfo.InvariantCulture);
              IntPtr session_unknownForObject = IntPtr.Zero;
              try {
                session_unknownForObject = Marshal.GetIUnknownForObject(MAPI_session);
                IMAPISession mapiSession = (IMAPISession) session_unknownForObject;

                using (mapiSession) {
                  MAPI.TYPE type = MAPI.TYPE.UNKNOWN;
                  IUnknown unknown = null;
                  // type and unknown come back by reference. Only a MAPI_MAILUSER result is read
                  // further, so any other kind of entry leaves result false.
                  code = mapiSession.OpenEntry(ENTRYID.Create(values[0]), Guid.Empty, IMAPISession.FLAGS.MAPI_DIALOG, ref type, ref unknown);

                  if (code == Error.Success) {
                    using (unknown) {
                      if (type == MAPI.TYPE.MAPI_MAILUSER) {
                        using (IMailUser mailUser = IMailUser.FromIUnknown(unknown)) {
                          code = mailUser.GetProps(new Tags[] { Tags.PR_ENTRYID, Tags.PR_SMTP_ADDRESS, Tags.PR_EMAIL_ADDRESS }, 0, out values);
                          // NotFound and S_ERRORSRETURNED are accepted so that a user lacking some of the three
                          // properties still yields the ones it has; the type checks below skip
                          // the missing ones.
                          if (code == Error.Success || code == Error.S_ERRORSRETURNED || code == Error.NotFound) {
                            // The entry ID is stored in its string form. The SMTP address is
                            // preferred, and the plain email address is used only when no SMTP
                            // string came back.
                            contact_id = (values[0] is MapiTypes.MapiBinary) ? ENTRYID.Create(values[0]).ToString() : "";
                            if (values[1] is MapiTypes.MapiString)
                              contact_email = (values[1] as MapiTypes.MapiString).Value;
                            else if (values[2] is MapiTypes.MapiString)
                              contact_email = (values[2] as MapiTypes.MapiString).Value;
                            // For example, a user with only PR_EMAIL_ADDRESS gives an empty
                            // contact_id and a set address, so result is still true.
                            result = !string.IsNullOrEmpty(contact_id) || !string.IsNullOrEmpty(contact_email);
                          }
                        }
                      }
                    }
                  }
                }
              }
              finally {
                if (session_unknownForObject != IntPtr.Zero)
                  Marshal.Release(session_unknownForObject);
              }
              // Releases the runtime wrapper for the session taken from the item, after the
              // session's raw pointer has already been released.
              if (Marshal.IsComObject(session)) Marshal.ReleaseComObject(session);
            }
          }
        }
      }
      finally {
        if (unknownForObject != IntPtr.Zero)
          Marshal.Release(unknownForObject);
      }
      return result;
    }

    /// <summary>
    /// Result is true only when the number property holds a non-empty Unicode string, whatever the
    /// ID property holds.
    /// </summary>
    public static bool GetContactIDFromAppointment(Outlook.AppointmentItem Appointment, out string ContactID, out string ContactName, out string ContactNumber) {
      ContactID = "";
      ContactName = "";
      ContactNumber = "";
      bool result = false;

      // All three names are looked up in this property set with flags 0, so GetIDsFromNames does
      // not create them on an item that lacks them.
      Guid guid = new Guid("00020329-0000-0000-C000-000000000046");
      String InTouchIDPropName = "InTouchContact";
      String InTouchNumPropName = "InTouchContactEntry";
      String InTouchContactNameProp = "InTouchContactName";
      Error code;
      IntPtr unknownForObject = IntPtr.Zero;

      try {
        unknownForObject = Marshal.GetIUnknownForObject(Appointment.MAPIOBJECT);
        using (IMessage aMessage = (IMessage) unknownForObject) {
          MAPINAMEID[] aMapiDef = new MAPINAMEID[] { new MAPINAMEIDString(guid, InTouchIDPropName), new MAPINAMEIDString(guid, InTouchNumPropName), new MAPINAMEIDString(guid, InTouchContactNameProp) };
          Tags[] IDsTags;
          code = aMessage.GetIDsFromNames(aMapiDef, 0, out IDsTags);

          if (code == MAPI33.Error.Success) {
            // Tags come back in the order of aMapiDef, so index 0 is the ID, index 1 the number
            // and index 2 the name.
            Tags IDTag = IDAndTypeToTag(IDsTags[0], TagTypes.PT_UNICODE);
            Tags NumTag = IDAndTypeToTag(IDsTags[1], TagTypes.PT_UNICODE);
            Tags NameTag = IDAndTypeToTag(IDsTags[2], TagTypes.PT_UNICODE);

            MapiTypes.Value[] values;
            code = aMessage.GetProps(new Tags[] { IDTag, NumTag, NameTag }, 0, out values);
            if (code == Error.Success || code == Error.S_ERRORSRETURNED || code == Error.NotFound) {
              ContactID = (values[0] is MapiTypes.MapiUnicode) ? (values[0] as MapiTypes.MapiUnicode).Value : "";
              ContactNumber = (values[1] is MapiTypes.MapiUnicode) ? (values[1] as MapiTypes.MapiUnicode).Value : "";
              // A missing name becomes "Unknown" rather than empty, while a missing ID or number
              // stays empty.
              ContactName = (values[2] is MapiTypes.MapiUnicode) ? (values[2] as MapiTypes.MapiUnicode).Value : "Unknown";
              result = !string.IsNullOrEmpty(ContactNumber);
            }
          }
        }
      }
      finally {
        if (unknownForObject != IntPtr.Zero)
          Marshal.Release(unknownForObject);
      }
      
      return result;
    }
  }
}
