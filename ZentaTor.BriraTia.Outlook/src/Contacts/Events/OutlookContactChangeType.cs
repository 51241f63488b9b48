/*
 * Lists the kinds of contact change; Supressed is zero, so it is the default value.
 */
namespace ZentaTor.BriraTia.Outlook.Contacts.Events
{
    public enum OutlookContactChangeType{
        Supressed       =       0,
        Added           =       1,
        Deleted         =       2,
        Modified        =       3,
        PresenceUpdate  =       4
    }
}
