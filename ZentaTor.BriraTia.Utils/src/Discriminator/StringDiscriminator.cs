/*
 * Collapses runs of repeated strings. Push holds the latest string and reports the previous one
 * through Update only when a different string arrives. Flush reports whatever is held and clears
 * it, passing null if nothing is held. Example: pushing a, a, b and then flushing raises a, then
 * b.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZentaTor.BriraTia.Utils.Discriminator
{
    public delegate void StringDiscriminatorUpdate(String update);

    public class StringDiscriminator
    {
        private string _previousItem;
        private StringDiscriminatorUpdate m_update;

        public event StringDiscriminatorUpdate Update
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_update = (StringDiscriminatorUpdate)Delegate.Combine(m_update, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_update = (StringDiscriminatorUpdate)Delegate.Remove(m_update, value);
            }
        }

        public void Push(string test)
        {
            if (_previousItem != null && test != _previousItem && m_update != null)
                m_update(_previousItem);
            _previousItem = test;
        }
        public void Flush()
        {
            if (m_update != null)
                m_update(_previousItem);
            _previousItem = null;
        }
    }
}
