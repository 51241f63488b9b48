/*
 * Event arguments for handlers that fill a ribbon drop-down when Add-in Express raises its
 * create-menu event. MenuType tells the handler which of the five menus is being built.
 */
using System;
using System.Linq;
using AddinExpress.MSO;



namespace ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters
{
    public class InTouchPopulateRibbonMenuArgs : EventArgs
    {
        private ADXRibbonCreateMenuEventArgs _internalArgs;

        private ADXAddinModule _module;

        public enum MenuTypeEnum { Call, IM, Email, SMS, Scheduler };

        private MenuTypeEnum _menutype;

        public InTouchPopulateRibbonMenuArgs.MenuTypeEnum MenuType
        {
            get
            {
                return _menutype;
            }
        }

        /// <summary>
        /// Appends a new button to the wrapped event args, so buttons appear in call order. The
        /// adapter is returned for the caller to configure.
        /// </summary>
        public OutlookRibbonButtonAdapter AddButton()
        {
            OutlookRibbonButtonAdapter b = new OutlookRibbonButtonAdapter(_module);
            _internalArgs.AddControl(b.GetAdaptedControl());
            return b;
        }

        public InTouchPopulateRibbonMenuArgs(ADXAddinModule module, ADXRibbonCreateMenuEventArgs e, MenuTypeEnum menutype)
        {
            e.Clear();  // the menu is rebuilt from scratch each time the CreateMenu event happens
            _internalArgs = e;
            _module = module;
            _menutype = menutype;
        }

    }
}
