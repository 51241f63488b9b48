/*
 * Wraps an Add-in Express ribbon box as a container, so children added through the inherited Add
 * methods are placed inside the box. The box has no caption or enable state of its own. Setting
 * Text or Enabled does nothing, Text always reads as an empty string, Enabled always reads true,
 * and Visible maps straight to the box.
 */
using System;
using System.Linq;
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonBoxAdapter : OutlookRibbonContainerAdapter
    {
        private ADXRibbonBox _box;

        protected override void AddControl(AddinExpress.MSO.ADXRibbonCustomControl control)
        {
            _box.Controls.Add(control);
        }

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _box;
        }

        protected override void SetText(string value)
        {
            // can't set text on a box
        }

        protected override string GetText()
        {
            // can't get text from a box
            return "";
        }

        protected override void SetVisible(bool value)
        {
            _box.Visible = value;
        }

        protected override bool GetVisible()
        {
            return _box.Visible;
        }

        protected override void SetEnabled(bool value)
        {
            // box doesn't have a stand-alone enable property
        }

        protected override bool GetEnabled()
        {
            // box doesn't have a stand-alone enable property
            return true;
        }

        public OutlookRibbonBoxAdapter(ADXAddinModule module)
            : base(module)
        {
            _box = new AddinExpress.MSO.ADXRibbonBox(module.GetContainer());
            // The GUID suffix gives each box its own Id, so any number of boxes can exist side by
            // side.
            _box.Id = "In-Touch_box_" + Guid.NewGuid().ToString();
            _box.Ribbons = (ADXRibbons)49L;
        }
    }
}
