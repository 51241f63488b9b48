/*
 * Delegate types that map an Outlook inspector or explorer to an Add-in Express command bar or
 * ribbon tab, plus an enum of five ribbon menus.
 */
using AddinExpress.MSO;
using ZentaTor.BriraTia.Model.Contacts;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    /// <summary>
    /// Delegates for AddinExpressPresenter
    /// </summary>
    public delegate AddinExpress.MSO.ADXCommandBar GetToolbarFromInspectorDelegate(Outlook.Inspector Inspector);
    public delegate AddinExpress.MSO.ADXCommandBar GetToolbarFromExplorerDelegate(Outlook.Explorer Explorer);
    public delegate AddinExpress.MSO.ADXRibbonTab GetRibbonFromInspectorDelegate(Outlook.Inspector Inspector);

    /// <summary>
    /// Members get implicit values zero to four in declaration order.
    /// </summary>
    enum RibbonMenuID
    {
        Call,
        IM,
        Email,
        SMS,
        Schedule

    }
}
