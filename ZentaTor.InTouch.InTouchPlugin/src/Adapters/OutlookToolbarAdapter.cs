/*
 * A generic wrapper around an Add-in Express command bar. It creates buttons, indicators and menus
 * as adapters, keeps them in call order and forwards all their clicks to one ToolbarButtonClick
 * event. Changes to a live toolbar go between BeforeUpdate and AfterUpdate. BeforeUpdate hands the
 * Office CommandBars collection to the module and refuses to nest; AfterUpdate clears the flag and
 * releases that collection.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Office = Microsoft.Office.Core;
using O = Microsoft.Office.Interop.Outlook;


namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookToolbarAdapter<T> where T : AddinExpress.MSO.ADXCommandBar
    {
        #region private members

        private AddinExpress.MSO.ADXAddinModule _module;

        private T _toolbar;

        private bool _updating;

        private List<OutlookToolbarControlAdapter> _controls = new List<OutlookToolbarControlAdapter>();

        #endregion

        #region public members

        public OutlookToolbarControlAdapter this[int index]
        {
            get
            {
                return _controls[index];
            }
        }

        public int ControlCount
        {
            get
            {
                return _controls.Count;
            }
        }

        /// <summary>
        /// Throws InTouchPluginException if an update is already open. AfterUpdate is the only
        /// place that clears the flag.
        /// </summary>
        public void BeforeUpdate(Office.CommandBars commandBars)
        {
            if (_updating)
            {
                throw new InTouchPluginException();
            }
            _updating = true;  // prevent further updates until AfterUpdate is called
            _module.CommandBarsObj = commandBars;
        }

        /// <summary>
        /// Both overloads read CommandBars through the _Explorer or _Inspector interface and then
        /// delegate, so they obey the same one-update-at-a-time rule.
        /// </summary>
        public void BeforeUpdate(O.Explorer explorer)
        {
            this.BeforeUpdate(((O._Explorer)explorer).CommandBars);
        }

        public void BeforeUpdate(O.Inspector inspector)
        {
            this.BeforeUpdate(((O._Inspector)inspector).CommandBars);
        }

        /// <summary>
        /// Clears the flag even when no CommandBars object was stored. A COM object is released and
        /// the module's reference set to null, so it cannot be used after this call.
        /// </summary>
        public void AfterUpdate()
        {
            _updating = false;
            if (_module.CommandBarsObj != null)
            {
                if (Marshal.IsComObject(_module.CommandBarsObj)) Marshal.ReleaseComObject(_module.CommandBarsObj);
                _module.CommandBarsObj = null;
            }
        }

        public bool Visible
        {
            get
            {
                return AdaptedObject.Visible;
            }
            set
            {
                AdaptedObject.Visible = value;
            }
        }

        internal T AdaptedObject
        {
            get
            {
                return _toolbar;
            }
        }

        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Passes the child's sender and arguments on unchanged, and raises nothing when no handler
        /// is subscribed.
        /// </summary>
        private void _handleButtonClick(object sender, EventArgs e)
        {
            if (ToolbarButtonClick != null) ToolbarButtonClick(sender, e);
        }
        #endregion

        #region Public Events

        public event EventHandler ToolbarButtonClick;

        #region public member functions
        /// <summary>
        /// Adds a control only while IsConnected is false; otherwise it returns null and the list
        /// is unchanged. A new control is created in the bar's Controls collection, wired to the
        /// shared click handler and appended.
        /// </summary>
        public OutlookToolbarButtonAdapter AddButton()
        {
            if (this.AdaptedObject.IsConnected == false)
            {
                OutlookToolbarButtonAdapter b = new OutlookToolbarButtonAdapter(_module, AdaptedObject.Controls);
                b.Click += new EventHandler(this._handleButtonClick);
                _controls.Add(b);
                return b;
            }
            else
            {
                return null;
            }
        }

        public OutlookToolbarIndicatorAdapter AddIndicator()
        {
            if (this.AdaptedObject.IsConnected == false)
            {
                OutlookToolbarIndicatorAdapter i = new OutlookToolbarIndicatorAdapter(_module, AdaptedObject.Controls);
                i.Click += new EventHandler(this._handleButtonClick);
                _controls.Add(i);
                return i;
            }
            else
            {
                return null;
            }
        }

        public OutlookToolbarMenuAdapter AddMenu()
        {
            if (this.AdaptedObject.IsConnected == false)
            {
                OutlookToolbarMenuAdapter m = new OutlookToolbarMenuAdapter(_module, AdaptedObject.Controls);
                // Menus report clicks through MenuItemClick, which feeds the same
                // ToolbarButtonClick event.
                m.MenuItemClick += new EventHandler(this._handleButtonClick);
                _controls.Add(m);
                return m;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Setting Visible comes last because its setter writes to the toolbar stored just before
        /// it.
        /// </summary>
        public OutlookToolbarAdapter(AddinExpress.MSO.ADXAddinModule module, T toolbar)
        {
            // check input
            if(module == null || toolbar == null) {
                throw new System.NullReferenceException();
            }
            _module = module;
            _toolbar = toolbar;
            Visible = false;
		}
	
}   }
