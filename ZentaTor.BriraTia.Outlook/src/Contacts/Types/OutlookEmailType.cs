/*
 * Names three email slots; an unassigned value defaults to Email1, which is zero.
 */
namespace ZentaTor.BriraTia.Outlook.Contacts.Types
{
    public enum OutlookEmailType
    {
        Email1,
        Email2,
        Email3
    }
}
