/*
 * Drives a dial box made of a search text box and a button. Typed and pasted text is filtered
 * through PhoneNumberValidator and capped at 30 characters, and clicking the button or pressing
 * Enter places a call to that text from the facility's first extension. The KeyPress handler
 * suppresses the text box's own input, so every edit passes either through a control-key handler
 * or through _insertText. The text box is usable only when Enabled is set and the facility reports
 * at least one extension, and the button additionally needs text. UnInitialize detaches the
 * facility's extension event.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using ZentaTor.BriraTia.Host;
using System.Collections.Specialized;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.UI.Controls.Buttons;
using ZentaTor.BriraTia.UI.Controls.Search;
using ZentaTor.Localization;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.UI.Presenters.Panel
{
    /// <summary>
    /// This presenter is general in nature and not tied to a specific telephony source.  It provides
    /// a means to create a call by text dialing a specific number, with a single click, without actually
    /// adding a contact entry.
    /// </summary>
    public class DialArbitraryNumberPresenter
    {
        /// <summary>
        /// Handler for a control character, looked up by its character code in _controlKeyHandlers.
        /// </summary>
        private delegate void KeyHandler();
        private const int _textMaxLength = 30;

        private PhoneNumberValidator _validator;
        private TristateGradientCustomButton _button;
        private SearchTextBox _textBox;
        private Dictionary<int, KeyHandler> _controlKeyHandlers;
        private ContextMenu _contextMenu;
        private MenuItem _pasteMenuItem;
        private LANCTETelephonyFacility _telephony;
        /// <summary>
        /// The requested enabled state, kept separately because the text box itself stays disabled
        /// while no extensions exist.
        /// </summary>
        private bool _enabled;
        private ToolTip _toolTip;

        private void _insertText(string text)
        {
            
            if (!string.IsNullOrEmpty(text))
            {
                // The length the box would have once the current selection is replaced by the new
                // text.
                Int32 _newLength = (text + _textBox.Text).Length - _textBox.TextBox.SelectionLength;
                if (_newLength > _textMaxLength)
                {
                    // Trims the new text by the overflow: with 25 characters present, no selection
                    // and 10 characters inserted, the result would be 35, so only the first 5 are
                    // kept.
                    Int32 allowableLength = text.Length - (_newLength - _textMaxLength);
                    if(text.Length > allowableLength)
                    {
                        text = text.Substring(0, allowableLength);
                    }
                    else 
                    {
                        text = String.Empty;
                    }
                }
                // The caret position is saved first because assigning Text below moves the caret.
                int _currentSelectionStart = _textBox.TextBox.SelectionStart;
                if (_textBox.TextBox.SelectionLength > 0)
                {
                    try
                    {
                        _textBox.Text = _textBox.Text.Remove(_currentSelectionStart, _textBox.TextBox.SelectionLength);
                    }
                    catch { }
                }

                // On an empty box the text is assigned directly rather than inserted at the saved
                // position.
                if (!String.IsNullOrEmpty(_textBox.Text))
                {
                    try { _textBox.Text = _textBox.Text.Insert(_currentSelectionStart, text); }
                    catch { }
                }
                else
                {
                    _textBox.Text = text;
                }

                // Places the caret after the inserted text; if that index is out of range, the
                // caret goes to the end instead.
                try { _textBox.TextBox.SelectionStart = _currentSelectionStart + text.Length; }
                catch { _textBox.TextBox.SelectionStart = _textBox.Text.Length; }
            }
        }

        // gives a guarenteed translated digit-only version of the clipboard text
        private void _pasteFromClipboard()
        {
            if (Clipboard.ContainsText())
            {
                _insertText(_validator.TranslateString(Clipboard.GetText()));
            }
        }

        private void _handleTextChanged(object sender, EventArgs e)
        {
            // Only the presence of text is checked here, unlike the Enabled setter and the
            // extension handler, which also require an enabled text box.
            _button.Enabled = !String.IsNullOrEmpty(_textBox.Text);
        }

        private void _handleKeyPress(object sender, KeyPressEventArgs e)
        {
            KeyHandler _handler = null;
            

            if (_controlKeyHandlers.TryGetValue(e.KeyChar, out _handler))
            {
                _handler();
            }
            else
            {
                // Every other character goes through the validator; an empty translation inserts
                // nothing because _insertText ignores empty text.
                _insertText(_validator.TranslateChar(e.KeyChar));
            }

            // Marking every key as handled stops the TextBox from inserting the raw character
            // itself.
            e.Handled = true;
        }

        private void _handlePasteClick(object sender, EventArgs e)
        {
            _pasteFromClipboard();
        }

        private void _handleContextMenuPopup(object sender, EventArgs e)
        {
            // Paste is offered only when the clipboard holds text at the moment the menu opens.
            _pasteMenuItem.Enabled = Clipboard.ContainsText();
        }

        private void _handleCtrlV()
        {
            _pasteFromClipboard();
        }

        private void _handleCtrlC()
        {
            if (_textBox.TextBox.SelectionLength > 0)
            {
                // Copies only the selected part of the text; clipboard failures are swallowed.
                try { Clipboard.SetText(_textBox.Text.Substring(_textBox.TextBox.SelectionStart, _textBox.TextBox.SelectionLength)); }
                catch { }
            }
        }

        private void _handleEsc()
        {
            _textBox.Text = String.Empty;
            // Focus moves to the control after the button in tab order, if there is one.
            Control _nextControl = _textBox.TextBox.GetNextControl(_button, true);
            if (_nextControl != null)
            {
                _nextControl.Select();
            }
        }

        private void _handleEnter()
        {
            if (!String.IsNullOrEmpty(_textBox.Text))
            {
                _handleButtonClick(_button, EventArgs.Empty);
            }
        }

        private void _handleBackspace()
        {
            if (!String.IsNullOrEmpty(_textBox.Text))
            {
                int _selectionStart = _textBox.TextBox.SelectionStart;
                // With a selection, the whole selection is deleted; otherwise the character before
                // the caret is removed, and nothing happens when the caret is at position 0.
                if (_textBox.TextBox.SelectionLength > 0)
                {
                    try { _textBox.Text = _textBox.Text.Remove(_selectionStart, _textBox.TextBox.SelectionLength); _textBox.TextBox.SelectionStart = _selectionStart; }
                    catch { }
                }
                else if (_selectionStart > 0)
                {
                    _textBox.Text = _textBox.Text.Remove(_selectionStart - 1, 1);
                    _textBox.TextBox.SelectionStart = _selectionStart - 1;
                }
            }
        }

        private void _handleExtListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reapplies the same rule as the Enabled setter, using the stored request, whenever
            // the extension list changes.
            _textBox.Enabled = _telephony.Extensions.Length > 0 && Enabled;
            _button.Enabled = !String.IsNullOrEmpty(_textBox.Text) && _textBox.Enabled;
        }

        private void _handleButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (_telephony.Extensions.Length > 0)
                {
                    IPhoneNumberContactEntry _entry = new InvariantPhoneNumberContactEntry(null, _textBox.Text);
                    // Calls are always placed from the first extension; when there are none,
                    // nothing is dialed.
                    _telephony.MakeCall(_telephony.Extensions[0], _entry);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so they do not escape the click
                // handler.
                InTouchApplicationLog.WriteCriticalEntry("Dial arbitrary number failed with exception: " + ex,
                    LogDetailLevel.Normal, InTouchLogCategory.Telephony, InTouchEventIdOperation.StartDialing, System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
            // Runs in every case, so the box is cleared and focus moves on even when dialing
            // failed or nothing was dialed.
            _handleEsc();
            }
        }

        public bool Enabled
        {
            set 
            {  
                _enabled = value;
                // Extensions take priority: with none, the box stays disabled even when value is
                // true.
                _textBox.Enabled = (_telephony.Extensions.Length <= 0) ? false : value;
                _button.Enabled = !String.IsNullOrEmpty(_textBox.Text) && _textBox.Enabled; 
            }
            get { return _enabled; }
        }

        /// <summary>
        /// Unhooks the facility's extension list event, which outlives the panel.
        /// </summary>
        public void UnInitialize()
        {
            _telephony.ExtensionListChanged -= this._handleExtListChanged;
        }

        public void UpdateLocalizedText()
        {
            var _language = LanguageManager.Instance.CurrentLanguage;

            _pasteMenuItem.Text = _language["UI_DialArbitraryNumberPresenter_Paste"];
            _button.Text        = _language["UI_DialArbitraryNumberPresenter_Dial"];
            _textBox.SearchHint = _language["UI_DialArbitraryNumberPresenter_EnterNumberHint"];

            _toolTip.SetToolTip(_button, LanguageManager.Instance.CurrentLanguage["InTouchPlugin_DialButtonHint"]);
            _textBox.SetToolTip(_toolTip, LanguageManager.Instance.CurrentLanguage["InTouchPlugin_DialTextboxHint"]);
        }

        public DialArbitraryNumberPresenter(IPhoneStarHost model, SearchTextBox text_box,
            TristateGradientCustomButton button, ToolTip optional_tool_tip)
        {
            // The facility is looked up by its CLR type; the constructor subscribes to it below,
            // and every dial action uses it.
            _telephony = model.GetFacilityByClrType(typeof(LANCTETelephonyFacility)) as LANCTETelephonyFacility;

            _contextMenu = new ContextMenu();
            _controlKeyHandlers = new Dictionary<int, KeyHandler>();
            _pasteMenuItem = new MenuItem("Paste");
            _validator = new PhoneNumberValidator();

            _button = button;
            _button.Text = "Dial";

            _pasteMenuItem.Enabled = false;

            _textBox = text_box;
            // Starts disabled until Enabled is set or the extension list changes.
            _textBox.Enabled = false;

            _textBox.TextBox.ContextMenu = _contextMenu;
            // The menu is attached to both the wrapper and its inner TextBox, so right-clicking
            // either one shows Paste.
            _textBox.ContextMenu = _contextMenu;
            _textBox.SearchHint = "Enter number...";

            _button.Click += this._handleButtonClick;
            _textBox.TextBox.KeyPress += this._handleKeyPress;
            _textBox.TextBox.TextChanged += this._handleTextChanged;
            _pasteMenuItem.Click += this._handlePasteClick;
            _contextMenu.Popup += this._handleContextMenuPopup;
            _telephony.ExtensionListChanged += this._handleExtListChanged;

            _controlKeyHandlers.Add((int)Keys.Escape, this._handleEsc);
            _controlKeyHandlers.Add((int)Keys.Back, this._handleBackspace);
            // Control keys are matched by character code: Escape, Backspace and Enter share codes
            // 27, 8 and 13 with their Keys values, and Ctrl+V and Ctrl+C arrive as characters 22
            // and 3.
            _controlKeyHandlers.Add(22, this._handleCtrlV);
            _controlKeyHandlers.Add(3, this._handleCtrlC);
            _controlKeyHandlers.Add((int)Keys.Enter, this._handleEnter);

            _contextMenu.MenuItems.Add(_pasteMenuItem);

            // A tooltip is created when the caller supplies none, so UpdateLocalizedText always
            // has one to set hints on.
            if (optional_tool_tip == null)
            {
                _toolTip = new ToolTip();
            }
            else
            {
                _toolTip = optional_tool_tip;
            }

            // Replaces the English defaults set above with the current language's texts.
            UpdateLocalizedText();

        }
    }
}
