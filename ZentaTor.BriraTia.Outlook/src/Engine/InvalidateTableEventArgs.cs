/*
 * Event arguments that carry one MAPITableWrapper; the constructor throws ArgumentNullException on
 * a null table, so handlers can read Table without checking it.
 */
using System;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    public class InvalidateTableEventArgs : EventArgs
    {
        private MAPITableWrapper _table;

        public MAPITableWrapper Table
        {
            get
            {
                return _table;
            }
        }

        public InvalidateTableEventArgs(MAPITableWrapper table)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }

            _table = table;
        }
    }
}
