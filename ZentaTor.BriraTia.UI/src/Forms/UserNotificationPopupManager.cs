using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Forms
{
    /// <summary>
    /// Stacks notification toasts the way IncomingCallPopupManager stacks call popups: the newest
    /// sits nearest the screen edge, and a closed one leaves its slot to the others.
    /// </summary>
    public class UserNotificationPopupManager
    {
        /// <summary>
        /// Shows a toast with a title and a body. It fades after timeout_ms milliseconds; zero
        /// keeps it until it is clicked or closed.
        /// </summary>
        public void NewMessage(string title, string body, int timeout_ms)
        {
            UserNotificationPopup popup = new UserNotificationPopup();
            popup.Title = title;
            popup.Body = body;
            popup.Timeout = timeout_ms;
            popup.Cancelled += new EventHandler(pop_Closed);
            popup.CloseClicked += new EventHandler(pop_Closed);
            popup.Clicked += new EventHandler(pop_Clicked);
            _messages.Insert(0, popup);
            popup.SlideIn(_position);
            _update();
        }

        private void pop_Clicked(object sender, EventArgs e)
        {
            // A click dismisses the toast; its close then frees the slot.
            (sender as Form).Close();
        }

        private void pop_Closed(object sender, EventArgs e)
        {
            // Cancelled and the final close both arrive here; the second finds nothing to remove.
            if (_messages.Remove(sender as UserNotificationPopup))
            {
                _update();
            }
        }

        private void _update()
        {
            int i = 1;
            foreach (UserNotificationPopup pop in _messages)
            {
                pop.SlideIn(_position, i, true);
                i++;
            }
        }

        public UserNotificationPopupManager()
        {
            _messages = new List<UserNotificationPopup>();
        }

        private List<UserNotificationPopup> _messages;
        private PositionEnum _position = PositionEnum.locRight | PositionEnum.locBottom;
    }

    /// <summary>
    /// Toast with a bold title and a wrapped body text.
    /// </summary>
    public class UserNotificationPopup : SlidingNotificationForm
    {
        private Label _titleLabel;
        private Label _bodyLabel;

        public string Title
        {
            get { return _titleLabel.Text; }
            set { _titleLabel.Text = value; Text = value; }
        }

        public string Body
        {
            get { return _bodyLabel.Text; }
            set { _bodyLabel.Text = value; }
        }

        private void _label_MouseClick(object sender, MouseEventArgs e)
        {
            OnClicked(sender, e);
        }

        public UserNotificationPopup()
        {
            _titleLabel = new Label();
            _titleLabel.AutoEllipsis = true;
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _titleLabel.Location = new Point(10, 8);
            _titleLabel.Size = new Size(200, 18);
            _titleLabel.MouseClick += new MouseEventHandler(_label_MouseClick);
            _bodyLabel = new Label();
            _bodyLabel.AutoEllipsis = true;
            _bodyLabel.Location = new Point(10, 32);
            _bodyLabel.Size = new Size(220, 70);
            _bodyLabel.MouseClick += new MouseEventHandler(_label_MouseClick);
            Controls.Add(_titleLabel);
            Controls.Add(_bodyLabel);
        }
    }
}
