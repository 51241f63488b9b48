using System;

namespace ZentaTor.BriraTia.UI.Controls.ControlBar
{
    public class ButtonClickEventArgs : EventArgs
    {
        private ButtonEnum _clicked;

        public ButtonEnum Clicked
        {
            get { return _clicked; }
        }

        public ButtonClickEventArgs(ButtonEnum clicked)
        {
            _clicked = clicked;
        }
    }
}
