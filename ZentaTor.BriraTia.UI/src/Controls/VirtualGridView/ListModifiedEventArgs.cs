using System;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    /// <summary>
    /// Names the node added to or removed from a VirtualGridViewSource. A removed node keeps the
    /// location it had in the chain.
    /// </summary>
    public class ListModifiedEventArgs : EventArgs
    {
        private VirtualGridViewSourceNode _affectedNode;

        internal VirtualGridViewSourceNode AffectedNode
        {
            get { return _affectedNode; }
        }

        internal ListModifiedEventArgs(VirtualGridViewSourceNode affected_node)
        {
            _affectedNode = affected_node;
        }
    }
}
