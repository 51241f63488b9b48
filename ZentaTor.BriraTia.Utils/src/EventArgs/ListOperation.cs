/*
 * Names the two kinds of list change, Added (0) and Removed (1).
 */
using System;

namespace ZentaTor.BriraTia.Utils.EventArgs
{
    public enum ListOperation : int
    {
        Added,
        Removed
    }
}
