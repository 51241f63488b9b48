/*
 * Declares a callback that receives one newly added intermediate contact.
 */
namespace ZentaTor.BriraTia.Outlook.Service.Events
{
    using ZentaTor.BriraTia.Outlook.Contacts;

    public delegate void NewContactAddedDelegate(OutlookIntermediateContact contact);

}
