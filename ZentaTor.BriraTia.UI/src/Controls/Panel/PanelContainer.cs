using System.Windows.Forms;
using ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker;

namespace ZentaTor.BriraTia.UI.Controls.Panel
{
    /// <summary>
    /// The window PanelDock docks into an Outlook explorer: it holds one InTouchPanel, filling it,
    /// and takes the panel's width.
    /// </summary>
    public class PanelContainer : EmbeddedUserControl
    {
        public PanelContainer(InTouchPanel panel)
        {
            Width = panel.Width;
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);
        }
    }
}
