using System;

namespace ZentaTor.BriraTia.UI.Forms
{
    /// <summary>
    /// Screen corner a sliding notification comes in at: one horizontal and one vertical flag.
    /// </summary>
    [Flags]
    public enum PositionEnum
    {
        locLeft = 1,
        locRight = 2,
        locTop = 4,
        locBottom = 8
    }
}
