namespace ZentaTor.BriraTia.UI.Controls.Types
{
    /// <summary>
    /// How a busy-lamp-field presence image is shown: steady, blinking or flashing.
    /// </summary>
    public enum BLFMode
    {
        blfSolid,
        blfBlink,
        blfFlash
    }
}
