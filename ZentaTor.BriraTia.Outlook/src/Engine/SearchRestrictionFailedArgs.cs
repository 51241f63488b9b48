/*
 * Event arguments that carry a MAPITableWrapper together with the search string that goes with it.
 */
using System;

namespace ZentaTor.BriraTia.Outlook.Engine
{
    public class SearchRestrictionFailedArgs : EventArgs
    {
        private String _searchString;

        public String SearchString
        {
            get
            {
                return _searchString;
            }
        }


        private MAPITableWrapper _table;

        public MAPITableWrapper Table
        {
            get
            {
                return _table;
            }
        }


        /// <summary>
        /// Only the table is checked and a null table throws; the search string is stored as given,
        /// so it may be null or empty.
        /// </summary>
        public SearchRestrictionFailedArgs(MAPITableWrapper table, String search_string)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }
            _searchString = search_string;
            _table = table;
        }
    }
}
