using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Utils.EventArgs;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A contact collection that reports each add and remove made through it.
    /// </summary>
    public interface IMonitoredContactCollection : ICollection<IContact>
    {
        event EventHandler<IndexedListEventArgs<IContact>> Changed;
    }
}
