/*
 * A TextBox limited to digits, which can also allow '*' and '#' through AllowNonNumerics and
 * spaces through AllowSpaces. OnKeyPress rejects other typed characters with a beep unless Ctrl or
 * Alt is held, and OnTextChanged strips disallowed characters from text arriving by any route
 * while keeping the caret next to the same kept character. When DisplayedInOutlookMainWindow is
 * set, OnKeyUp posts one synthetic Backspace to itself for each Backspace released.
 */
using System;
using System.Windows.Forms;
using System.Media;

namespace ZentaTor.BriraTia.UI.Controls
{
    public class PhoneNumberTextBox : System.Windows.Forms.TextBox
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;

        bool _allowNonNumerics = false;
        public bool AllowNonNumerics
        {
            set { _allowNonNumerics = value; }
            get { return _allowNonNumerics; }
        }

        bool _allowSpaces = false;
        public bool AllowSpaces
        {
            set { _allowSpaces = value; }
            get { return _allowSpaces; }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The base call runs first, so KeyPress handlers see the key before this filter sets
            // Handled.
            base.OnKeyPress (e);
            if (Char.IsDigit(e.KeyChar))
            {
                //-- Digit - leave this to the text box
                return;
            }
            if (e.KeyChar == '\b')
            {
                //-- Backspace - allow
                return;
            }
            if (_allowNonNumerics)
            {
                if (e.KeyChar == '*')
                {
                    //-- Star - accept
                    return;
                }
                if (e.KeyChar == '#')
                {
                    return;
                }
            }
            // Held Ctrl or Alt lets shortcuts such as Ctrl+V through; the pasted text is then
            // filtered by OnTextChanged.
            if ((ModifierKeys & (Keys.Control | Keys.Alt)) != 0)
            {
                //-- allow control keys
                return;
            }
            if (_allowSpaces && e.KeyChar == ' ')
            {
                //-- allow a space
                return;
            }

            // ignore any other character and beep
            e.Handled = true;
            // The character was marked handled just above, so it never reaches the text.
            SystemSounds.Beep.Play();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // _recurse alternates: a real Backspace key-up posts a synthetic down/up pair and sets
            // it, and the key-up of that pair clears it without posting, so each press is re-sent
            // once.
            if (_displayedInOutlookMainWindow && e.KeyCode == Keys.Back)
            {
                // OutlookMainWindow eats the BackKey event for itself before it gets here.
                // Tell OutlookMainWindow to stop doing that, and send the Backspace key again
                if (!_recurse)
                {
                    _recurse = true;
                    NativeMethods.PostMessage(Handle, WM_KEYDOWN, (IntPtr) Keys.Back, (IntPtr) 0x000E0001);
                    NativeMethods.PostMessage(Handle, WM_KEYUP, (IntPtr) Keys.Back, (IntPtr) 0x000E0001);
                }
                else
                {
                    _recurse = false;
                }
            }
            Invalidate();
        }

        bool _displayedInOutlookMainWindow;
        public bool DisplayedInOutlookMainWindow
        {
            get { return _displayedInOutlookMainWindow; }
            set { _displayedInOutlookMainWindow = value; }
        }
        private bool _recurse;

        protected override void OnTextChanged(EventArgs e)
        {
            string sCleanText = "";
            char checkChar;
            string sText = Text;
            int caret = SelectionStart;
            int cleanCaret = -1;
            // Example: text "12-34" with caret 3 (before '3'): at n=3 cleanCaret becomes 2, and
            // the result "1234" keeps the caret before '3'.
            for (int n = 0; n < sText.Length; n++)
            {
                if (n == caret) cleanCaret = sCleanText.Length;
                checkChar = sText[n];
                if (Char.IsDigit(checkChar))
                {
                    sCleanText = sCleanText + checkChar;
                }
                else
                {
                    if (_allowNonNumerics)
                    {
                        if (checkChar == '*' || checkChar == '#')
                        {
                            sCleanText = sCleanText + checkChar;
                            continue;
                        }
                    }
                    if (_allowSpaces && checkChar == ' ')
                    {
                        sCleanText = sCleanText + checkChar;
                    }
                }
            }
            // A caret at the end of the text never equals an index in the loop, so it goes to the
            // end of the cleaned text.
            if (cleanCaret < 0) cleanCaret = sCleanText.Length;
            // If this assignment raises TextChanged again, that pass finds only allowed characters
            // and keeps the text unchanged.
            Text = sCleanText;
            SelectionStart = cleanCaret;

           base.OnTextChanged (e);
        }
    }
}
