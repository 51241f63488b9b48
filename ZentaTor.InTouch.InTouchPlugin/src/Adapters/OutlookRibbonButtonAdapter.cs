/*
 * Wraps an Add-in Express ribbon button behind the ribbon control adapter base. Text, visibility
 * and enabled state are read and written straight through to the button. A ribbon click comes back
 * out as a plain Click event with the adapter as sender. The constructor builds the button inside
 * the module's component container and gives it a GUID-based Id.
 */
using System;
using System.Drawing;
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonButtonAdapter : OutlookRibbonControlAdapter
    {
        /// <summary>
        /// Protected so the indicator subclass can send its text to the SuperTip instead of the
        /// caption.
        /// </summary>
        protected AddinExpress.MSO.ADXRibbonButton _button;

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _button;
        }

        /// <summary>
        /// Caption and SuperTip always receive the same string, but GetText reads only the caption.
        /// </summary>
        protected override void SetText(String value)
        {
            _button.SuperTip = value;
            _button.Caption = value;
        }
        protected override String GetText()
        {
            return _button.Caption;
        }

        protected override void SetVisible(Boolean value)
        {
            _button.Visible = value;
        }

        protected override Boolean GetVisible()
        {
            return _button.Visible;
        }

        protected override void SetEnabled(Boolean value)
        {
            _button.Enabled = value;
        }

        protected override Boolean GetEnabled()
        {
            return _button.Enabled;
        }

        /// <summary>
        /// The pressed flag and the ribbon control are dropped, so subscribers see only this
        /// adapter and empty event args.
        /// </summary>
        private void _handleButtonClick(object sender, IRibbonControl control, bool pressed)
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }

        internal event EventHandler Click;

        /// <summary>
        /// A null image sets Image to -1 and leaves any earlier ImageList in place. Otherwise a new
        /// one-image list replaces the old one, so index 0 always points at the latest image.
        /// </summary>
        public void SetImage(Image image)
        {
            if (image == null)
            {
                _button.Image = -1;
                return;
            }
            _button.ImageList = new System.Windows.Forms.ImageList();
            _button.ImageList.Images.Add(image);
            _button.Image = 0;
        }

        public OutlookRibbonButtonAdapter(ADXAddinModule module)
            : base(module)
        {
            _button = new AddinExpress.MSO.ADXRibbonButton(module.GetContainer());
            // A new GUID per instance keeps Ids distinct when several buttons are created in one
            // module.
            _button.Id = "In-Touch" + Guid.NewGuid().ToString();
            _button.Ribbons = (ADXRibbons)49;
            _button.OnClick += new ADXRibbonOnAction_EventHandler(_handleButtonClick);
        }
    }
}
