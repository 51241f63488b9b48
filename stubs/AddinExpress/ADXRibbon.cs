// Stands in for Add-in Express's ribbon components (AddinExpress.MSO): tab, group, box, button group,
// label, button and dynamic menu, with IRibbonControl and the menu's create event. The Outlook stand-in
// draws the module's RibbonTabs in an inspector, calls ADXRibbonButton.Click and
// ADXRibbonMenu.CreateMenu, and redraws on ADXRibbonCustomControl.Changed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    /// <summary>Which Office ribbons show a control; kept only, the stand-in shows tabs in every inspector.</summary>
    [Flags]
    public enum ADXRibbons
    {
    }

    public interface IRibbonControl
    {
        string Id { get; }
        /// <summary>The window the control was used in.</summary>
        object Context { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXRibbonCreateMenu_EventHandler(object sender, ADXRibbonCreateMenuEventArgs e);

    public abstract class ADXRibbonCustomControl : Component
    {
        private string _caption = "";
        private string _superTip = "";
        private bool _visible = true;
        private bool _enabled = true;

        protected ADXRibbonCustomControl()
        {
        }

        protected ADXRibbonCustomControl(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Raised (sender: the control) whenever a ribbon control or its item list changes.</summary>
        public static event EventHandler Changed;

        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public string Caption { get { return _caption; } set { _caption = value; OnChanged(); } }
        public string SuperTip { get { return _superTip; } set { _superTip = value; OnChanged(); } }
        public bool Visible { get { return _visible; } set { _visible = value; OnChanged(); } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; OnChanged(); } }

        protected internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public class ADXRibbonControlCollection : Collection<ADXRibbonCustomControl>
    {
        private readonly ADXRibbonCustomControl _owner;

        internal ADXRibbonControlCollection(ADXRibbonCustomControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, ADXRibbonCustomControl item)
        {
            base.InsertItem(index, item);
            _owner.OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.OnChanged();
        }
    }

    public abstract class ADXRibbonContainerControl : ADXRibbonCustomControl
    {
        protected ADXRibbonContainerControl()
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        protected ADXRibbonContainerControl(IContainer container)
            : base(container)
        {
            Controls = new ADXRibbonControlCollection(this);
        }

        public ADXRibbonControlCollection Controls { get; private set; }
    }

    public class ADXRibbonTab : ADXRibbonContainerControl
    {
        public ADXRibbonTab() { }
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public class ADXRibbonGroup : ADXRibbonContainerControl
    {
        public ADXRibbonGroup() { }
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonBox : ADXRibbonContainerControl
    {
        public ADXRibbonBox() { }
        public ADXRibbonBox(IContainer container) : base(container) { }
    }

    public class ADXRibbonButtonGroup : ADXRibbonContainerControl
    {
        public ADXRibbonButtonGroup() { }
        public ADXRibbonButtonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonLabel : ADXRibbonCustomControl
    {
        public ADXRibbonLabel() { }
        public ADXRibbonLabel(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        private int _image = -1;
        private ImageList _imageList;

        public ADXRibbonButton() { }
        public ADXRibbonButton(IContainer container) : base(container) { }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Index into ImageList; -1 for none.</summary>
        public int Image { get { return _image; } set { _image = value; OnChanged(); } }
        public ImageList ImageList { get { return _imageList; } set { _imageList = value; OnChanged(); } }

        /// <summary>For the host: the button was clicked in the given window.</summary>
        public void Click(object context)
        {
            if (OnClick != null)
            {
                // The pressed argument is always false because this stub keeps no toggle state,
                // whereas Add-in Express passes a toggle button's new pressed state to OnClick.
                OnClick(this, new RibbonControl(Id, context), false);
            }
        }
    }

    public class ADXRibbonMenu : ADXRibbonContainerControl
    {
        public ADXRibbonMenu() { }
        public ADXRibbonMenu(IContainer container) : base(container) { }

        /// <summary>When true the items are built by OnCreate each time the menu opens.</summary>
        public bool Dynamic { get; set; }

        public event ADXRibbonCreateMenu_EventHandler OnCreate;

        /// <summary>For the host: the menu opens in the given window; returns its items.</summary>
        public IList<ADXRibbonCustomControl> CreateMenu(object context)
        {
            if (Dynamic && OnCreate != null)
            {
                OnCreate(this, new ADXRibbonCreateMenuEventArgs(this, new RibbonControl(Id, context)));
            }
            return Controls.ToList();
        }
    }

    public class ADXRibbonCreateMenuEventArgs : EventArgs
    {
        private readonly ADXRibbonMenu _menu;

        internal ADXRibbonCreateMenuEventArgs(ADXRibbonMenu menu, IRibbonControl control)
        {
            _menu = menu;
            Control = control;
        }

        public IRibbonControl Control { get; private set; }

        public void Clear()
        {
            _menu.Controls.Clear();
        }

        public void AddControl(ADXRibbonCustomControl control)
        {
            _menu.Controls.Add(control);
        }
    }

    internal class RibbonControl : IRibbonControl
    {
        internal RibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; private set; }
        public object Context { get; private set; }
    }
}
