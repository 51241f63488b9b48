/*
 * Wraps Add-in Express ribbon controls in an adapter hierarchy, so ribbon content is built through
 * one API. The base adapter turns Text, Visible and Enabled into calls to abstract getters and
 * setters, which each concrete adapter maps onto its own control. Container adapters keep their
 * child adapters in order. For each child added, a container passes the child's underlying control
 * to the subclass's AddControl, which places it in the real container. OutlookRibbonAdapter is the
 * root over a ribbon tab and brackets updates with BeforeUpdate and AfterUpdate.
 */
using System;
using System.Collections.Generic;

using Office = Microsoft.Office.Core;
using O = Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;


namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public abstract class OutlookRibbonControlAdapter
    {
        protected ADXAddinModule _module;
        /// <summary>
        /// Returns the wrapped Add-in Express control. Containers use it to insert a child's
        /// control into their own collection.
        /// </summary>
        internal abstract ADXRibbonCustomControl GetAdaptedControl();

        protected abstract void SetText(string value);
        protected abstract string GetText();

        protected abstract void SetVisible(bool value);
        protected abstract bool GetVisible();

        protected abstract void SetEnabled(bool value);
        protected abstract bool GetEnabled();

        public string Text
        {
            get
            {
                return GetText();
            }
            set
            {
                SetText(value);
            }
        }

        public bool Visible
        {
            get
            {
                return GetVisible();
            }
            set
            {
                SetVisible(value);
            }
        }

        public bool Enabled
        {
            get
            {
                return GetEnabled();
            }
            set
            {
                SetEnabled(value);
            }
        }

        /// <summary>
        /// A null module is rejected here, so every adapter has a module to pass on to the children
        /// it creates.
        /// </summary>
        public OutlookRibbonControlAdapter(ADXAddinModule module)
        {
            if (module == null)
            {
                throw new System.NullReferenceException();
            }
            _module = module;
        }

    }

    public abstract class OutlookRibbonContainerAdapter : OutlookRibbonControlAdapter
    {
        /// <summary>
        /// Child adapters in insertion order. The indexer and ControlCount read this list, not the
        /// underlying control collection.
        /// </summary>
        private List<OutlookRibbonControlAdapter> _controls = new List<OutlookRibbonControlAdapter>();

        #region Parameters

        protected abstract void AddControl(ADXRibbonCustomControl control);

        /// <summary>
        /// Records the adapter, then hands its underlying control to the subclass overload, so both
        /// collections grow together. For example, AddMenu then AddButton gives this[0] the menu
        /// and this[1] the button.
        /// </summary>
        protected void AddControl(OutlookRibbonControlAdapter control)
        {
            _controls.Add(control);
            this.AddControl(control.GetAdaptedControl());
        }
        #endregion

        #region Indexers

        /// <summary>
        /// As with List, an index outside 0 to ControlCount() - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public OutlookRibbonControlAdapter this[int index]
        {
            get
            {
                return _controls[index];
            }
        }
        #endregion

        #region member functions

        public int ControlCount()
        {
            return _controls.Count;
        }

        /// <summary>
        /// Each Add method creates its child with this container's module, adds it through
        /// AddControl and returns it to the caller.
        /// </summary>
        public OutlookRibbonButtonAdapter AddButton()
        {
            OutlookRibbonButtonAdapter b = new OutlookRibbonButtonAdapter(_module);
            AddControl(b);
            return b;
        }

        public OutlookRibbonIndicatorAdapter AddIndicator()
        {
            OutlookRibbonIndicatorAdapter i = new OutlookRibbonIndicatorAdapter(_module);
            AddControl(i);
            return i;
        }

        public OutlookRibbonMenuAdapter AddMenu()
        {
            OutlookRibbonMenuAdapter m = new OutlookRibbonMenuAdapter(_module);
            AddControl(m);
            return m;
        }

        public OutlookRibbonButtonGroupAdapter AddButtonGroup()
        {
            OutlookRibbonButtonGroupAdapter g = new OutlookRibbonButtonGroupAdapter(_module);
            AddControl(g);
            return g;
        }

        public OutlookRibbonGroupAdapter AddGroup()
        {
            OutlookRibbonGroupAdapter g = new OutlookRibbonGroupAdapter(_module);
            AddControl(g);
            return g;
        }

        public OutlookRibbonLabelAdapter AddLabel()
        {
            OutlookRibbonLabelAdapter l = new OutlookRibbonLabelAdapter(_module);
            AddControl(l);
            return l;
        }

        public OutlookRibbonBoxAdapter AddBox()
        {
            OutlookRibbonBoxAdapter l = new OutlookRibbonBoxAdapter(_module);
            AddControl(l);
            return l;
        }



        #endregion

        public OutlookRibbonContainerAdapter(ADXAddinModule module)
            : base(module)
        {

        }
    }

    public class OutlookRibbonAdapter : OutlookRibbonContainerAdapter
    {
        #region private members

        private ADXRibbonTab _ribbon;

        private bool _updating;

        /// <summary>
        /// Stores the CommandBars collection on the module for the update. A second call before
        /// AfterUpdate throws InTouchPluginException, so a BeforeUpdate left without its
        /// AfterUpdate, for example after an exception, blocks every later update.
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

        public void AfterUpdate()
        {
            // Dont delete the _module.CommandBarsObj as it's needed by the Button/Menu/Indicator adapters.
            _updating = false;
        }


        #endregion

        internal ADXRibbonTab AdaptedObject
        {
            get
            {
                return _ribbon;
            }
        }

        protected override void AddControl(ADXRibbonCustomControl control)
        {
            _ribbon.Controls.Add(control);
        }

        internal override ADXRibbonCustomControl GetAdaptedControl()
        {
            return _ribbon;
        }

        protected override void SetText(string value)
        {
            _ribbon.Caption = value;
        }

        protected override string GetText()
        {
            return _ribbon.Caption;
        }

        protected override void SetVisible(bool value)
        {
            _ribbon.Visible = value;
        }

        protected override bool GetVisible()
        {
            return _ribbon.Visible;
        }

        protected override void SetEnabled(bool value)
        {
            // can't disable a ribbon
        }

        protected override bool GetEnabled()
        {
            // a ribbon is always enabled
            return true;
        }

        /// <summary>
        /// The base constructor already rejects a null module. This check adds the tab, so
        /// AddControl and the property accessors always have a tab to work on.
        /// </summary>
        public OutlookRibbonAdapter(ADXAddinModule module, ADXRibbonTab ribbon)
            : base(module)
        {
            // validate input
            if (module == null || ribbon == null)
            {
                throw new System.NullReferenceException();
            }
            _module = module;
            _ribbon = ribbon;
        }
    }
}
