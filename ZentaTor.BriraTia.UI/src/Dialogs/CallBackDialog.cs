/*
 * Collects a call-back time and subject for a contact's phone number and passes them out through
 * an event. The time is either now plus a chosen interval or an explicit date and time. Two radio
 * buttons pick the mode; editing the interval, date or time switches to the matching mode, and
 * _updateScheduleButton enables Schedule only when the choice is complete. On Schedule, the time
 * is computed, ScheduleCallBack is raised and the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Carries the contact, the number to call back, the time and the subject to ScheduleCallBack
    /// handlers.
    /// </summary>
    public class CallBackEventArgs : EventArgs
    {
        private IContact _contact;
        private IPhoneNumberContactEntry _contactEntry;
        private DateTime _time;
        private string _subject;

        public IContact Contact
        {
            get { return _contact; }
        }

        public IPhoneNumberContactEntry ContactEntry
        {
            get { return _contactEntry; }
        }

        public DateTime Time
        {
            get { return _time; }
        }

        public string Subject
        {
            get { return _subject; }
        }

        public CallBackEventArgs(IContact contact, IPhoneNumberContactEntry contactEntry, DateTime time, string subject)
        {
            _contact = contact;
            _contactEntry = contactEntry;
            _time = time;
            _subject = subject;
        }
    }

    /// <summary>
    /// Asks when to call a contact back, either after a chosen interval or on a date and time, and
    /// with which subject. Schedule raises ScheduleCallBack and closes with OK.
    /// </summary>
    public class CallBackDialog : Form
    {
        /// <summary>
        /// The event is raised before DialogResult is set, so handlers run while the dialog is
        /// still open.
        /// </summary>
        public event EventHandler<CallBackEventArgs> ScheduleCallBack;

        /// <summary>
        /// Intervals offered under "call back in", in minutes; the first item of the list is the
        /// "select" prompt.
        /// </summary>
        private static readonly int[] _intervalsMinutes = new int[] { 5, 10, 15, 30, 60, 120, 240 };

        private IContact _contact;
        private IPhoneNumberContactEntry _contactEntry;
        private DateTime _callTime;
        /// <summary>
        /// The language is read once at construction; all captions and interval texts come from it.
        /// </summary>
        private ILanguage _lang = LanguageManager.Instance.CurrentLanguage;
        private ToolTip _toolTip = new ToolTip();

        private Label _contactNameCaption = new Label();
        private Label _contactName = new Label();
        private RadioButton _callBackIn = new RadioButton();
        private ComboBox _interval = new ComboBox();
        private RadioButton _callBackOn = new RadioButton();
        private DateTimePicker _date = new DateTimePicker();
        private DateTimePicker _time = new DateTimePicker();
        private Label _subjectCaption = new Label();
        private TextBox _subject = new TextBox();
        private Button _scheduleButton = new Button();
        private Button _cancelButton = new Button();

        /// <summary>
        /// Set when Schedule is pressed: an interval counts from that moment.
        /// </summary>
        public DateTime CallTime
        {
            get { return _callTime; }
        }

        public string Subject
        {
            get { return _subject.Text; }
        }

        /// <summary>
        /// Interval mode counts from the current moment; date mode joins the date picker's day with
        /// the time picker's time of day.
        /// </summary>
        private DateTime _chosenTime()
        {
            if (_callBackIn.Checked)
            {
                // Combo index 0 is the prompt, so the index is reduced by one. For example, index
                // 3 maps to _intervalsMinutes[2], which is 15 minutes from now.
                return DateTime.Now.AddMinutes(_intervalsMinutes[_interval.SelectedIndex - 1]);
            }
            // Only the date part of _date and only the time-of-day part of _time are used, so
            // whatever time _date holds is ignored.
            return _date.Value.Date + _time.Value.TimeOfDay;
        }

        /// <summary>
        /// In date mode Schedule is always enabled, because the pickers always hold a value.
        /// </summary>
        private void _updateScheduleButton()
        {
            // An interval must be picked before "call back in" can be scheduled.
            _scheduleButton.Enabled = _callBackOn.Checked || _interval.SelectedIndex > 0;
        }

        private void _scheduleButton_Click(object sender, EventArgs e)
        {
            // The time is fixed at the moment of the click, then sent to handlers and kept for
            // CallTime.
            _callTime = _chosenTime();
            if (ScheduleCallBack != null)
            {
                ScheduleCallBack(this, new CallBackEventArgs(_contact, _contactEntry, _callTime, Subject));
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Whole hours are shown in hours: 120 gives "2" plus the hour string, while 30 gives "30"
        /// plus the minutes string.
        /// </summary>
        private string _intervalText(int minutes)
        {
            if (minutes % 60 == 0)
            {
                return (minutes / 60) + " " + _lang["UI_CallBackHourString"];
            }
            return minutes + " " + _lang["UI_CallBackMinutesString"];
        }

        /// <summary>
        /// Every control gets a fixed position in a 360 by 175 fixed dialog; no docking or
        /// anchoring is used.
        /// </summary>
        private void _initialiseComponent()
        {
            SuspendLayout();
            _contactNameCaption.SetBounds(12, 15, 90, 18);
            _contactName.SetBounds(105, 15, 240, 18);
            _contactName.AutoEllipsis = true;

            _callBackIn.SetBounds(12, 45, 90, 20);
            _interval.SetBounds(105, 44, 120, 21);
            _interval.DropDownStyle = ComboBoxStyle.DropDownList;

            _callBackOn.SetBounds(12, 75, 90, 20);
            _date.SetBounds(105, 74, 120, 21);
            _date.Format = DateTimePickerFormat.Short;
            _time.SetBounds(230, 74, 90, 21);
            _time.Format = DateTimePickerFormat.Time;
            _time.ShowUpDown = true;

            _subjectCaption.SetBounds(12, 108, 90, 18);
            _subject.SetBounds(105, 105, 240, 20);

            _scheduleButton.SetBounds(165, 140, 85, 23);
            _cancelButton.SetBounds(260, 140, 85, 23);

            Controls.AddRange(new Control[] { _contactNameCaption, _contactName, _callBackIn, _interval,
                _callBackOn, _date, _time, _subjectCaption, _subject, _scheduleButton, _cancelButton });
            // Enter presses Schedule, but only while that button is enabled; Escape presses
            // Cancel.
            AcceptButton = _scheduleButton;
            CancelButton = _cancelButton;
            ClientSize = new Size(360, 175);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }

        private void _initialiseUIStrings()
        {
            Text = _lang["UI_CallBackDialogCaption"];
            _contactNameCaption.Text = _lang["UI_CallBackContactNameCaption"];
            _callBackIn.Text = _lang["UI_CallBackCallBackInCaption"];
            _callBackOn.Text = _lang["UI_CallBackCallBackOnCaption"];
            _subjectCaption.Text = _lang["UI_CallBackSubjectCaption"];
            _scheduleButton.Text = _lang["UI_CallBackScheduleCallCaption"];
            _cancelButton.Text = _lang["UI_CancelButtonCaption"];
            _toolTip.SetToolTip(_interval, _lang["UI_CallBackDialog_CallBackInHint"]);
            _toolTip.SetToolTip(_date, _lang["UI_CallBackDialog_CallBackDateHint"]);
            _toolTip.SetToolTip(_time, _lang["UI_CallBackDialog_CallBackTimeHint"]);
            _toolTip.SetToolTip(_subject, _lang["UI_CallBackDialog_SubjectHint"]);

            // The prompt goes in first so that combo index i + 1 lines up with
            // _intervalsMinutes[i].
            _interval.Items.Add(_lang["UI_CallBackSelectItem"]);
            foreach (int minutes in _intervalsMinutes)
            {
                _interval.Items.Add(_intervalText(minutes));
            }
        }

        public CallBackDialog(IContact contact, IPhoneNumberContactEntry contactEntry)
        {
            _contact = contact;
            _contactEntry = contactEntry;
            // Controls and combo items must exist before the code below sets SelectedIndex and
            // reads the pickers.
            _initialiseComponent();
            _initialiseUIStrings();

            // This line assumes the contact, its Name and the phone entry are all non-null.
            _contactName.Text = _contact.Name.DisplayName + " (" + _contactEntry.DialablePhoneNumber + ")";
            _subject.Text = _lang["UI_CallBackCaption"] + " " + _contact.Name.DisplayName;
            // The date and time start one hour from now, so switching to "call back on" offers a
            // sensible default.
            DateTime in_an_hour = DateTime.Now.AddHours(1);
            // The pickers are set before their ValueChanged handlers are attached, so these
            // defaults don't switch the dialog into date mode.
            _date.Value = in_an_hour;
            _time.Value = in_an_hour;
            // Selecting the prompt in interval mode leaves Schedule disabled until an interval is
            // picked.
            _interval.SelectedIndex = 0;
            _callBackIn.Checked = true;

            // Choosing a real interval also switches the dialog to interval mode; going back to
            // the prompt leaves the mode unchanged but disables Schedule.
            _interval.SelectedIndexChanged += delegate(object s, EventArgs e)
            {
                if (_interval.SelectedIndex > 0)
                {
                    _callBackIn.Checked = true;
                }
                _updateScheduleButton();
            };
            // Editing either the date or the time switches the dialog to date mode.
            EventHandler pick_date = delegate(object s, EventArgs e) { _callBackOn.Checked = true; };
            _date.ValueChanged += pick_date;
            _time.ValueChanged += pick_date;
            _callBackIn.CheckedChanged += delegate(object s, EventArgs e) { _updateScheduleButton(); };
            _callBackOn.CheckedChanged += delegate(object s, EventArgs e) { _updateScheduleButton(); };
            _scheduleButton.Click += new EventHandler(_scheduleButton_Click);
            _cancelButton.Click += new EventHandler(_cancelButton_Click);
            // The first call sets the initial state: interval mode with the prompt selected, so
            // Schedule starts disabled.
            _updateScheduleButton();
        }
    }
}
