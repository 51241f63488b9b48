/*
 * Keeps one entry of a doubly linked chain of virtualizable items, each with a zero-based position
 * and a vertical offset equal to the summed view heights of the entries before it. Both values are
 * computed lazily: MakeDirty flags an entry, and reading Index or Location on a flagged entry
 * walks back to the nearest clean entry or the head, then forward, rewriting every entry up to
 * itself. The constructor splices the entry between given neighbours, and Removed unlinks it.
 */
using System;
using ZentaTor.BriraTia.UI.Error;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    // this class is only to be used internally withing VirtualGridViewSource
    internal class VirtualGridViewSourceNode
    {
        #region Private members

        private int _location;
        private int _index;
        private bool _isDirty = true;

        private IGuiVirtualizable _virtualizable;

        private VirtualGridViewSourceNode _prev;
        private VirtualGridViewSourceNode _next;

        #endregion

        #region Constructor

        public VirtualGridViewSourceNode(
            IGuiVirtualizable virtualizable,
            VirtualGridViewSourceNode prev,
            VirtualGridViewSourceNode next,
            int index)
        {
            // The null check comes before any linking, so a failed construction leaves the
            // neighbours untouched.
            if (virtualizable == null)
            {
                throw new InTouchUiException("Virtualizable is null!");
            }

            _prev = prev;
            _next = next;

            if (_next != null)
            {
                _next._prev = this;
            }

            if (_prev != null)
            {
                // Reading the predecessor's Location may first clean that predecessor, so the new
                // offset rests on current values; the passed index is stored as given, not
                // derived.
                _location = _prev.Location + _prev.Virtualizable.ViewHeight;
                _prev._next = this;
            }
            else
            {
                _location = 0;
            }
            _isDirty = false;

            _index = index;

            _virtualizable = virtualizable;
        }

        #endregion

        #region Public properties

        public int Index
        {
            get
            {
                if (_isDirty)
                {
                    this._makeClean();
                }
                return this._index;
            }
        }

        public IGuiVirtualizable Virtualizable
        {
            get { return _virtualizable; }
        }

        public int Location
        {
            get
            {
                if (_isDirty)
                {
                    this._makeClean();
                }
                return this._location;
            }
        }

        #endregion

        #region methods

        private void _makeClean()
        {
            if (_prev == null)
            {
                _location = 0;
                _index = 0;
            }
            else
            {
                VirtualGridViewSourceNode current = _prev;
                while (current._prev != null && current._isDirty) current = current._prev;
                if (current._prev == null)
                {
                    // The head is forced to offset 0 and position 0 even if it was dirty.
                    current._location = 0;
                    current._index = 0;
                }

                // go down the chain from there
                // to this node
                do
                {
                    if (current._next == null)
                    {
                        throw new InTouchUiException("_next is null!");
                    }

                    if (current._virtualizable == null)
                    {
                        throw new InTouchUiException("next._virtualizable is null!");
                    }

                    // now make current dirty light clean
                    current._next._location =
                        current._location + current._virtualizable.ViewHeight;
                    // Example: a head of height 20, then a dirty entry of height 30, then this
                    // one; the middle entry gets offset 20 and position 1, and this one gets
                    // offset 50 and position 2.
                    current._next._index = current._index + 1;
                    current._next._isDirty = false;
                    // and move to the next item
                    current = current._next;

                } while (current != this);
            }
            _isDirty = false;
        }

        public void Removed()
        {
            // Only the neighbour links are rewired; the stored offsets and positions of the
            // following entries are not updated here.
            if (_prev != null)
            {
                if (_next != null)
                {
                    _next._prev = _prev;
                    _prev._next = _next;
                }
                else _prev._next = null;
            }
            else if (_next != null)
            {
                _next._prev = null;
            }

            // Clearing its own links keeps the removed entry from reaching back into the chain.
            _next = null;
            _prev = null;
        }

        public void MakeDirty()
        {
            _isDirty = true;
        }

        public bool IsDirty { get { return _isDirty; } }

        public VirtualGridViewSourceNode Next
        {
            get { return _next; }
        }

        #endregion
    }
}
