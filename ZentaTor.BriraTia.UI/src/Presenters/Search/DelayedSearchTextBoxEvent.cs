using System;
using System.Windows.Forms;
using ZentaTor.BriraTia.Utils.Timers;

namespace ZentaTor.BriraTia.UI.Presenters.Search
{
    /// <summary>
    /// Provies a similar event to the TextChanged event, but with
    /// added options over the non-delayed nature of the system's TextChanged event.
    /// Specifically:
    /// -- Character change may be delayed, making it useful for automatic
    ///    searched where the user is unlikely to be finished typing for
    ///    half a second at least.
    /// -- No UI thread keystrokes are wasted.
    /// </summary>
    public class DelayedSearchTextBoxEvent : ITimeoutable
    {
        /// <summary>
        /// Debounces a text box: every TextChanged restarts the delay, and the event is raised on
        /// the UI thread only when the text differs from the last value reported.
        /// </summary>
        TimeSpan _delay;
        TextBoxBase _textBox;
        bool _isHandleCreated;
        string _oldText;

        #region ITimeoutable Members

        /// <summary>
        /// One shot: each keystroke schedules a new single timeout.
        /// </summary>
        bool ITimeoutable.IsOneShot
        {
            get { return true; }
        }

        void ITimeoutable.Timeout(object state)
        {
            //This method runs on the timing thread, not the UI thread
            //Any actions that impact the UI should use either Invoke or BeginInvoke
            //to push this work onto the UI thread

            //oldText should be a copy, not a reference at the end of this
            //first line
            string oldTextCopy = _oldText;
            string newtext = _textBox.Text;
            // Text that returns to the last reported value raises nothing. For example, "cat" is
            // reported, then "cats" is typed and the "s" deleted within the delay.
            if (oldTextCopy != newtext)
            {
                // Recorded before dispatch, so a change that arrives while there is no handle is
                // consumed and never raised later.
                _oldText = newtext;
              
                //Don't attempt to send a UI sessage unless the handle exists, or else we call TextChanged
                //on the owner UI thread when we don't have one, effectively killing the app
                if (_isHandleCreated)
                {
                    _textBox.BeginInvoke((System.Threading.ThreadStart)
                                         delegate
                                         {
                                             if (TextChanged != null)
                                             {
                                                 // Uses values captured at this timeout, so later
                                                 // keystrokes before the UI thread runs this delegate
                                                 // do not alter them.
                                                 TextChanged(_textBox, new TextChangedEventArgs(oldTextCopy, newtext));
                                             }
                                         });
                }
            }
        }

        object ITimeoutable.State
        {
            get { return null; }
        }

        #endregion

        #region Event Handlers

        private void _handleTextChanged(object sender, EventArgs e)
        {
            // Unscheduling first restarts the countdown. For example, with the 0.5 s delay,
            // keystrokes at 0, 0.3 and 0.6 s give a single timeout near 1.1 s.
            MultiTimer.Instance.UnScheduleObject(this);
            MultiTimer.Instance.ScheduleObject(this, new TimerCounter(_delay));
        }

        private void _handleHandleCreated(object sender, EventArgs e)
        {
            _isHandleCreated = true;
        }

        private void _HandleDestroyed(object sender, EventArgs e)
        {
            _isHandleCreated = false;
        }

        #endregion

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// A new value applies from the next keystroke's scheduling.
        /// </summary>
        public TimeSpan Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
            }
        }

        public DelayedSearchTextBoxEvent(TextBoxBase text_box)
        {
            _textBox = text_box;
            _textBox.TextChanged += _handleTextChanged;

            // Baseline for the first comparison, so existing text is not reported as a change.
            _oldText = _textBox.Text;
            _delay = TimeSpan.FromSeconds(.5);

            _textBox.HandleCreated += new EventHandler(_handleHandleCreated);
            _textBox.HandleDestroyed += new EventHandler(_HandleDestroyed);
            // The text box may already have a handle when this is constructed.
            _isHandleCreated = _textBox.IsHandleCreated;

        }
    }

    /// <summary>
    /// Event arguments for a text changed event.
    /// </summary>
    public class TextChangedEventArgs : EventArgs
    {

        string _oldText;
        string _newText;

        public string NewText
        {
            get
            {
                return _newText;
            }
        }

        public string OldText
        {
            get
            {
                return _oldText;
            }
        }

        public TextChangedEventArgs(string old_text, string new_text)
        {
            _oldText = old_text;
            _newText = new_text;
        }

    }
}
