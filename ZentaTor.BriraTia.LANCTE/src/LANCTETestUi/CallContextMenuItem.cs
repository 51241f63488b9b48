namespace ZentaTor.BriraTia.LANCTE.LANCTETestUi
{
    using System;
    using System.Windows.Forms;
    using Model.Facilities.Telephony;
    using Telephony;
    /// <summary>
    /// A call's context menu entry for one capability; a click runs the handler with this item as
    /// sender, so the handler finds the call.
    /// </summary>
    public class CallContextMenuItem : ToolStripMenuItem
    {
        LANCTECall _call;
        public LANCTECall Call
        {
            get => _call;
        }

        public CallContextMenuItem(TelephonyCapability capability, LANCTECall call, EventHandler handler)
            : base(capability.ToString(), null, handler)
        {
            _call = call;
        }
    }
}
