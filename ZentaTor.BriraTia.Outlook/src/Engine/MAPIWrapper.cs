/*
 * Declares a callback that receives a batch of MAPI notifications as an array.
 */
namespace ZentaTor.BriraTia.Outlook.Engine
{
    using MAPI33;
    using MAPI33.MapiNotifications;

    internal delegate void WrapperAdviseSinkEvent(NOTIFICATION[] Notifications);
}
