/*
 * Adapts an Add-in Express ribbon button group as a container. Child controls passed to AddControl
 * go into the group's Controls collection, and visibility maps straight to the group. The group
 * holds no text or enabled state of its own.
 */
using System;
using AddinExpress.MSO;
using System.Runtime.CompilerServices;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonButtonGroupAdapter : OutlookRibbonContainerAdapter
    {
        private AddinExpress.MSO.ADXRibbonButtonGroup _buttonGroup;

        protected override void AddControl(ADXRibbonCustomControl control)
        {
            _buttonGroup.Controls.Add(control);
        }

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _buttonGroup;
        }

        /// <summary>
        /// Text is discarded here, and GetText always returns an empty string.
        /// </summary>
        protected override void SetText(String value)
        {
        }
        protected override String GetText()
        {
            return "";
        }

        protected override void SetVisible(Boolean value)
        {
            _buttonGroup.Visible = value;
        }

        protected override Boolean GetVisible()
        {
            return _buttonGroup.Visible;
        }

        /// <summary>
        /// Enabled is not stored: setting it has no effect, and GetEnabled always reports true.
        /// </summary>
        protected override void SetEnabled(Boolean value)
        {
        }

        protected override Boolean GetEnabled()
        {
            return true;
        }

        public OutlookRibbonButtonGroupAdapter(ADXAddinModule module)
            : base(module)
        {
            _buttonGroup = new AddinExpress.MSO.ADXRibbonButtonGroup(module.GetContainer());
            // The prefix differs from the other ribbon adapters, so a group Id can be told apart
            // from a button or label Id.
            _buttonGroup.Id = "In-Touch_buttongroup_" + Guid.NewGuid().ToString();
            _buttonGroup.Ribbons = (ADXRibbons)49;
        }
    }
}
