/*
 * Declares a callback that receives a sequence of intermediate contacts, so several can arrive
 * together.
 */
namespace ZentaTor.BriraTia.Outlook.Engine.Events
{
    using System.Collections.Generic;
    using ZentaTor.BriraTia.Outlook.Contacts;

    internal delegate void ContactOpenedCallback(IEnumerable<OutlookIntermediateContact> contacts);
}
