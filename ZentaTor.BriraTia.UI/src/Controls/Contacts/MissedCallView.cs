using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    /// <summary>
    /// A contact row for a missed call: the name on the first line, the call time and the missed
    /// number on the second. Entry views start below both lines.
    /// </summary>
    public class MissedCallView : ExpandableContactView
    {
        public static readonly int HeaderHeightPx = 34;

        private DateTime _timestamp;
        private string _missedNumber;

        public MissedCallView()
        {
            EntryViewOffsetPx = HeaderHeightPx;
            Height = HeaderHeightPx;
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set
            {
                if (_timestamp != value)
                {
                    _timestamp = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The call time as shown: time only for today's calls, date and time otherwise.
        /// </summary>
        public string TimestampString
        {
            get
            {
                if (_timestamp.Date == DateTime.Today)
                    return _timestamp.ToShortTimeString();
                return _timestamp.ToShortDateString() + " " + _timestamp.ToShortTimeString();
            }
        }

        public string MissedNumber
        {
            get { return _missedNumber; }
            set
            {
                if (_missedNumber != value)
                {
                    _missedNumber = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle line = new Rectangle(17, 18, Width - 17 - Padding.Right, 14);
            TextRenderer.DrawText(e.Graphics, TimestampString + "  " + _missedNumber, Font, line,
                SystemColors.GrayText, TextFormatFlags.EndEllipsis);
        }
    }
}
