/*
 * Identifies three control bar buttons, valued 0, 1 and 2 by implicit increment.
 */
namespace ZentaTor.BriraTia.UI.Controls.ControlBar
{
    public enum ButtonEnum
    {
        btnWizard = 0,
        btnHelp,
        btnAbout
    }
}
