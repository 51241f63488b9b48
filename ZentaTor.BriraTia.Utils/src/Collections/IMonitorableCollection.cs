/*
 * An ICollection that also raises a Changed event carrying ListEventArgs of its element type.
 */
using System;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Utils.Collections
{
    public interface IMonitorableCollection<T> : System.Collections.Generic.ICollection<T>
    {
        event EventHandler<ListEventArgs<T>> Changed;
    }
}
