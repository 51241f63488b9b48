/*
 * Adapts an Add-in Express ribbon menu whose items are not fixed in advance. The menu is marked
 * Dynamic, and its OnCreate event is forwarded as PopulateMenu together with the ADX create-menu
 * args, so subscribers can fill the menu when it is built. Text goes to the caption and SuperTip,
 * and visibility and enabled state map straight through.
 */
using System;
using AddinExpress.MSO; 

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonMenuAdapter : OutlookRibbonControlAdapter
    {
        private AddinExpress.MSO.ADXRibbonMenu _menu;

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _menu;
        }

        protected override void SetText(String value)
        {
            _menu.SuperTip = value;
            _menu.Caption = value;
        }
        protected override String GetText()
        {
            return _menu.Caption;
        }

        protected override void SetVisible(Boolean value)
        {
            _menu.Visible = value;
        }

        protected override Boolean GetVisible()
        {
            return _menu.Visible;
        }

        protected override void SetEnabled(Boolean value)
        {
            _menu.Enabled = value;
        }

        protected override Boolean GetEnabled()
        {
            return _menu.Enabled;
        }

        /// <summary>
        /// Passes the ADX args on unchanged, so subscribers work directly with the menu-creation
        /// arguments.
        /// </summary>
        private void _handeMenuCreate(object sender, ADXRibbonCreateMenuEventArgs e)
        {
            if (PopulateMenu != null)
            {
                PopulateMenu(this, e);
            }
        }

        /// <summary>
        /// Unlike the button adapter's internal Click, this event is public and carries
        /// ADX-specific args.
        /// </summary>
        public event EventHandler<ADXRibbonCreateMenuEventArgs> PopulateMenu;

        public OutlookRibbonMenuAdapter(ADXAddinModule module)
            : base(module)
        {
            _menu = new AddinExpress.MSO.ADXRibbonMenu(module.GetContainer());
            _menu.Id = "In-Touch_menu_" + Guid.NewGuid().ToString();
            _menu.Ribbons = (ADXRibbons)49;
            // Dynamic is set before OnCreate is hooked, so every menu built from this adapter is
            // populated by its subscribers.
            _menu.Dynamic = true;
            _menu.OnCreate += new ADXRibbonCreateMenu_EventHandler(_handeMenuCreate);
        }
    }
}
