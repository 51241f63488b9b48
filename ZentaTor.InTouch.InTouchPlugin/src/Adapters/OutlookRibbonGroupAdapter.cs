/*
 * Adapts an Add-in Express ribbon group, the captioned section that holds other ribbon controls.
 * Child controls passed to AddControl go into the group's Controls collection. Text maps to the
 * group caption and visibility to the group. Enabled is not kept.
 */
using System;
using AddinExpress.MSO;
using System.Runtime.CompilerServices;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonGroupAdapter : OutlookRibbonContainerAdapter
    {
        private AddinExpress.MSO.ADXRibbonGroup _group;

        protected override void SetVisible(Boolean value)
        {
            _group.Visible = value;
        }

        protected override Boolean GetVisible()
        {
            return _group.Visible;
        }

        /// <summary>
        /// Setting Enabled does nothing and GetEnabled always returns true, so a group cannot be
        /// disabled through this adapter.
        /// </summary>
        protected override void SetEnabled(Boolean value)
        {
        }

        protected override Boolean GetEnabled()
        {
            return true;
        }
        
        /// <summary>
        /// Any ADX ribbon control can be added, including button groups or menus built by the other
        /// adapters.
        /// </summary>
        protected override void AddControl(ADXRibbonCustomControl control)
        {
            _group.Controls.Add(control);
        }

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _group;
        }

        /// <summary>
        /// Unlike the button and label adapters, only the caption is set here; no SuperTip is
        /// written.
        /// </summary>
        protected override void SetText(String value)
        {
            _group.Caption = value;
        }
        protected override String GetText()
        {
            return _group.Caption;
        }

        public OutlookRibbonGroupAdapter(ADXAddinModule module)
            : base(module)
        {
            _group = new AddinExpress.MSO.ADXRibbonGroup(module.GetContainer());
            // Created with the same Ribbons value as the other ribbon adapters, so the group
            // appears wherever its children do.
            _group.Id = "In-Touch_group_" + Guid.NewGuid().ToString();
            _group.Ribbons = (ADXRibbons)49;
        }
    }
}
