/*
 * Adapts an Add-in Express ribbon label, a non-clickable text item. Text goes to both the caption
 * and the SuperTip, while visibility and enabled state pass straight through. The label is created
 * in the module container with a GUID-based Id.
 */
using System;
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonLabelAdapter : OutlookRibbonControlAdapter
    {
        private AddinExpress.MSO.ADXRibbonLabel _label;

        /// <summary>
        /// The caption and SuperTip are kept in step; GetText reads back the caption only.
        /// </summary>
        protected override void SetText(String value)
        {
            _label.Caption = value;
            _label.SuperTip = value;
        }
        protected override String GetText()
        {
            return _label.Caption;
        }

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _label;
        }

        protected override void SetVisible(Boolean value)
        {
            _label.Visible = value;
        }

        protected override Boolean GetVisible()
        {
            return _label.Visible;
        }

        /// <summary>
        /// Unlike the group adapters, the label does keep an enabled state and can be greyed out.
        /// </summary>
        protected override void SetEnabled(Boolean value)
        {
            _label.Enabled = value;
        }

        protected override Boolean GetEnabled()
        {
            return _label.Enabled;
        }

        public OutlookRibbonLabelAdapter(ADXAddinModule module)
            : base(module)
        {
            _label = new AddinExpress.MSO.ADXRibbonLabel(module.GetContainer());
            _label.Id = "In-Touch_label_" + Guid.NewGuid().ToString();
            _label.Ribbons = (ADXRibbons)49;
        }
    }
}
