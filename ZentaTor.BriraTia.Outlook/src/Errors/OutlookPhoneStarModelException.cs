/*
 * Model exception that also records the MAPI error code behind an Outlook failure, with or without
 * an inner exception.
 */
using System;

using ZentaTor.BriraTia.Model.Error;

using Outlook_Interop = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.BriraTia.Outlook.Errors
{
    internal class OutlookPhoneStarModelException: PhoneStarModelException
    {
        private MAPI33.Error _Error;
        public MAPI33.Error Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// Appends the MAPI error after the base text, separated by one space, so logged output
        /// shows both the message details and the MAPI code.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + _Error.ToString();
        }

        public OutlookPhoneStarModelException(string message, MAPI33.Error error)
            :base( message )
        {
            _Error = error;
        }

        public OutlookPhoneStarModelException(string message, MAPI33.Error error, Exception wrapped_exception)
            : base ( message, wrapped_exception )
        {
            _Error = error;
        }
    }
}
