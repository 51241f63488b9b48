// Stands in for Add-in Express's command bar components (AddinExpress.MSO): ADXCommandBar, the Outlook
// explorer and inspector command bars, the context menu, their control collections, buttons and popups. A bar is
// designed once and "connected" to each window's Office CommandBars: it then creates an Office bar
// with the same controls there, passes property changes on (only to CommandBarsObj's window when the
// module names one) and turns Office clicks into the component's Click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;

namespace AddinExpress.MSO
{
    /// <summary>
    /// This stub's enum has no members, so only the literal 0 can be assigned without a cast.
    /// Add-in Express, by contrast, defines flags here for the Outlook item types.
    /// </summary>
    [Flags]
    public enum ADXOlExplorerItemTypes
    {
    }

    /// <summary>
    /// This stub's enum is empty, unlike the Add-in Express one, which lists Outlook item-type
    /// flags.
    /// </summary>
    [Flags]
    public enum ADXOlInspectorItemTypes
    {
    }

    public enum ADXMsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum ADXMsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1
    }

    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXChange_EventHandler(object sender);

    public class ADXCommandBar : Component
    {
        /// <summary>The Office bar made for each window's CommandBars.</summary>
        private readonly Dictionary<Office.CommandBars, Office.CommandBar> _instances = new Dictionary<Office.CommandBars, Office.CommandBar>();
        private bool _visible = true;

        public ADXCommandBar()
        {
            Controls = new ADXCommandBarControlCollection(this);
        }

        public ADXCommandBar(IContainer container)
            : this()
        {
            container.Add(this);
        }

        internal ADXAddinModule Module { get; private set; }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public bool Temporary { get; set; }
        /// <summary>Kept only; the stand-in updates controls at once.</summary>
        public int UpdateCounter { get; set; }
        public ADXCommandBarControlCollection Controls { get; private set; }

        public bool IsConnected
        {
            get { return _instances.Count > 0; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                foreach (Office.CommandBar bar in ADXCommandBarControl.Scope(Module, _instances))
                {
                    bar.Visible = value;
                }
            }
        }

        internal IEnumerable<KeyValuePair<Office.CommandBars, Office.CommandBarControls>> Instances
        {
            get { return _instances.Select(i => new KeyValuePair<Office.CommandBars, Office.CommandBarControls>(i.Key, i.Value.Controls)).ToList(); }
        }

        internal void Connect(ADXAddinModule module, Office.CommandBars bars)
        {
            if (_instances.ContainsKey(bars))
            {
                return;
            }
            Module = module;
            Office.CommandBar bar = bars.Add(CommandBarName, Office.MsoBarPosition.msoBarTop, false, Temporary);
            bar.Visible = _visible;
            _instances.Add(bars, bar);
            foreach (ADXCommandBarControl control in Controls)
            {
                control.Materialize(bars, bar.Controls, Missing.Value);
            }
        }

        internal void Disconnect(Office.CommandBars bars)
        {
            Office.CommandBar bar;
            if (bars != null && _instances.TryGetValue(bars, out bar))
            {
                _instances.Remove(bars);
                bar.Delete();
                foreach (ADXCommandBarControl control in Controls)
                {
                    control.Forget(bars);
                }
            }
        }

        internal void DisconnectAll()
        {
            foreach (Office.CommandBars bars in _instances.Keys.ToList())
            {
                Disconnect(bars);
            }
        }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar()
        {
        }

        public ADXOlExplorerCommandBar(IContainer container)
            : base(container)
        {
        }

        /// <summary>Kept only; the bar is put on every explorer.</summary>
        public ADXOlExplorerItemTypes ItemTypes { get; set; }
    }

    public class ADXOlInspectorCommandBar : ADXCommandBar
    {
        public ADXOlInspectorCommandBar()
        {
        }

        public ADXOlInspectorCommandBar(IContainer container)
            : base(container)
        {
        }

        /// <summary>Kept only; the bar is put on every inspector.</summary>
        public ADXOlInspectorItemTypes ItemTypes { get; set; }
    }

    /// <summary>A context menu's command bar; its controls are shown when the menu opens.</summary>
    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu()
        {
        }

        public ADXContextMenu(IContainer container)
            : base(container)
        {
        }
    }

    public abstract class ADXBaseControlCollection : IEnumerable<ADXCommandBarControl>
    {
        private readonly List<ADXCommandBarControl> _items = new List<ADXCommandBarControl>();

        /// <summary>The bar or popup holding these controls.</summary>
        public abstract object Owner { get; }

        /// <summary>The owner's control lists in each connected window.</summary>
        internal abstract IEnumerable<KeyValuePair<Office.CommandBars, Office.CommandBarControls>> OwnerInstances { get; }

        public int Count
        {
            get { return _items.Count; }
        }

        public ADXCommandBarControl this[int index]
        {
            get { return _items[index]; }
        }

        public ADXCommandBarControl Add(ADXCommandBarControl control)
        {
            return Insert(control, _items.Count);
        }

        /// <summary>Creates a control of the given type; before is its 1-based position, any other value appends.</summary>
        public ADXCommandBarControl Add(Type controlType, string controlTag, int id, int before, bool temporary)
        {
            ADXCommandBarControl control = (ADXCommandBarControl)Activator.CreateInstance(controlType);
            control.ControlTag = controlTag;
            control.Temporary = temporary;
            return Insert(control, before >= 1 && before <= _items.Count ? before - 1 : _items.Count);
        }

        /// <summary>Removes every control, also from each window it is connected to.</summary>
        public void Clear()
        {
            foreach (ADXCommandBarControl control in _items)
            {
                foreach (KeyValuePair<Office.CommandBars, Office.CommandBarControl> instance in control._instances.ToList())
                {
                    instance.Value.Delete(true);
                    control.Forget(instance.Key);
                }
            }
            _items.Clear();
        }

        public ADXCommandBarControl GetControlByControlTag(string controlTag, bool recursive)
        {
            foreach (ADXCommandBarControl control in _items)
            {
                if (control.ControlTag == controlTag)
                {
                    return control;
                }
                ADXCommandBarPopup popup = control as ADXCommandBarPopup;
                if (recursive && popup != null)
                {
                    ADXCommandBarControl inner = popup.Controls.GetControlByControlTag(controlTag, true);
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }
            return null;
        }

        private ADXCommandBarControl Insert(ADXCommandBarControl control, int index)
        {
            object before = index < _items.Count ? (object)(index + 1) : Missing.Value;
            _items.Insert(index, control);
            control.ParentObj = Owner;
            foreach (KeyValuePair<Office.CommandBars, Office.CommandBarControls> instance in OwnerInstances)
            {
                control.Materialize(instance.Key, instance.Value, before);
            }
            return control;
        }

        public IEnumerator<ADXCommandBarControl> GetEnumerator()
        {
            return ((IEnumerable<ADXCommandBarControl>)_items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ADXCommandBarControlCollection : ADXBaseControlCollection
    {
        private readonly ADXCommandBar _bar;

        internal ADXCommandBarControlCollection(ADXCommandBar bar)
        {
            _bar = bar;
        }

        public override object Owner
        {
            get { return _bar; }
        }

        internal override IEnumerable<KeyValuePair<Office.CommandBars, Office.CommandBarControls>> OwnerInstances
        {
            get { return _bar.Instances; }
        }
    }

    public class ADXCommandBarPopupControlCollection : ADXBaseControlCollection
    {
        private readonly ADXCommandBarPopup _popup;

        internal ADXCommandBarPopupControlCollection(ADXCommandBarPopup popup)
        {
            _popup = popup;
        }

        public override object Owner
        {
            get { return _popup; }
        }

        internal override IEnumerable<KeyValuePair<Office.CommandBars, Office.CommandBarControls>> OwnerInstances
        {
            get { return _popup.Instances; }
        }
    }

    public abstract class ADXCommandBarControl : Component
    {
        /// <summary>The Office control made for this control in each connected window.</summary>
        internal readonly Dictionary<Office.CommandBars, Office.CommandBarControl> _instances = new Dictionary<Office.CommandBars, Office.CommandBarControl>();
        private string _caption = "";
        private string _tooltipText = "";
        private string _controlTag = "";
        private bool _enabled = true;
        private bool _visible = true;
        private bool _beginGroup;

        protected ADXCommandBarControl()
        {
        }

        protected ADXCommandBarControl(IContainer container)
        {
            container.Add(this);
        }

        internal abstract Office.MsoControlType OfficeType { get; }

        public string Caption { get { return _caption; } set { _caption = value; Refresh(); } }
        public string TooltipText { get { return _tooltipText; } set { _tooltipText = value; Refresh(); } }
        public string ControlTag { get { return _controlTag; } set { _controlTag = value; Refresh(); } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; Refresh(); } }
        public bool Visible { get { return _visible; } set { _visible = value; Refresh(); } }
        public bool BeginGroup { get { return _beginGroup; } set { _beginGroup = value; Refresh(); } }
        public bool Temporary { get; set; }

        /// <summary>The command bar or popup the control was added to.</summary>
        public object ParentObj { get; internal set; }

        public bool IsConnected
        {
            get { return _instances.Count > 0; }
        }

        public ADXCommandBarButton AsButton { get { return this as ADXCommandBarButton; } }
        public ADXCommandBarPopup AsPopup { get { return this as ADXCommandBarPopup; } }
        public ADXCommandBarComboBox AsComboBox { get { return this as ADXCommandBarComboBox; } }
        public ADXCommandBarDropDownList AsDropDownList { get { return this as ADXCommandBarDropDownList; } }
        public ADXCommandBarEdit AsEdit { get { return this as ADXCommandBarEdit; } }

        private ADXAddinModule Module
        {
            get
            {
                object parent = ParentObj;
                while (parent is ADXCommandBarControl)
                {
                    parent = ((ADXCommandBarControl)parent).ParentObj;
                }
                ADXCommandBar bar = parent as ADXCommandBar;
                return bar == null ? null : bar.Module;
            }
        }

        /// <summary>The instance in the module's CommandBarsObj window if there is one, else all.</summary>
        internal static IEnumerable<T> Scope<T>(ADXAddinModule module, Dictionary<Office.CommandBars, T> instances)
        {
            T one;
            Office.CommandBars current = module == null ? null : module.CommandBarsObj as Office.CommandBars;
            if (current != null && instances.TryGetValue(current, out one))
            {
                return new T[] { one };
            }
            return instances.Values.ToList();
        }

        protected void Refresh()
        {
            foreach (Office.CommandBarControl control in Scope(Module, _instances))
            {
                Apply(control);
            }
        }

        /// <summary>Copies the properties to the Office control.</summary>
        internal virtual void Apply(Office.CommandBarControl control)
        {
            control.Caption = _caption;
            control.TooltipText = _tooltipText;
            control.Tag = _controlTag;
            control.Enabled = _enabled;
            control.Visible = _visible;
            control.BeginGroup = _beginGroup;
        }

        internal virtual void Materialize(Office.CommandBars bars, Office.CommandBarControls into, object before)
        {
            Office.CommandBarControl control = into.Add(OfficeType, Missing.Value, Missing.Value, before, Temporary);
            _instances[bars] = control;
            Apply(control);
        }

        internal virtual void Forget(Office.CommandBars bars)
        {
            _instances.Remove(bars);
        }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        private ADXMsoButtonState _state;
        private ADXMsoButtonStyle _style;
        private int _image = -1;
        private ImageList _imageList;
        private Color _imageTransparentColor = Color.Transparent;

        public ADXCommandBarButton()
        {
        }

        public ADXCommandBarButton(IContainer container)
            : base(container)
        {
        }

        public event ADXClick_EventHandler Click;

        internal override Office.MsoControlType OfficeType
        {
            get { return Office.MsoControlType.msoControlButton; }
        }

        public ADXMsoButtonState State { get { return _state; } set { _state = value; Refresh(); } }
        public ADXMsoButtonStyle Style { get { return _style; } set { _style = value; Refresh(); } }
        /// <summary>Index into ImageList; -1 for none.</summary>
        public int Image { get { return _image; } set { _image = value; Refresh(); } }
        public ImageList ImageList { get { return _imageList; } set { _imageList = value; Refresh(); } }
        public Color ImageTransparentColor { get { return _imageTransparentColor; } set { _imageTransparentColor = value; Refresh(); } }

        internal override void Apply(Office.CommandBarControl control)
        {
            base.Apply(control);
            Office.CommandBarButton button = (Office.CommandBarButton)control;
            button.State = (Office.MsoButtonState)_state;
            button.Style = (Office.MsoButtonStyle)_style;
            Bitmap picture = null;
            if (_imageList != null && _image >= 0 && _image < _imageList.Images.Count)
            {
                picture = new Bitmap(_imageList.Images[_image]);
                picture.MakeTransparent(_imageTransparentColor);
            }
            button.Picture = picture;
        }

        internal override void Materialize(Office.CommandBars bars, Office.CommandBarControls into, object before)
        {
            base.Materialize(bars, into, before);
            ((Office.CommandBarButton)_instances[bars]).Click += OnOfficeClick;
        }

        private void OnOfficeClick(Office.CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (Click != null)
            {
                Click(this);
            }
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup()
        {
            Controls = new ADXCommandBarPopupControlCollection(this);
        }

        public ADXCommandBarPopup(IContainer container)
            : base(container)
        {
            Controls = new ADXCommandBarPopupControlCollection(this);
        }

        public ADXCommandBarPopupControlCollection Controls { get; private set; }

        internal override Office.MsoControlType OfficeType
        {
            get { return Office.MsoControlType.msoControlPopup; }
        }

        internal IEnumerable<KeyValuePair<Office.CommandBars, Office.CommandBarControls>> Instances
        {
            get { return _instances.Select(i => new KeyValuePair<Office.CommandBars, Office.CommandBarControls>(i.Key, ((Office.CommandBarPopup)i.Value).Controls)).ToList(); }
        }

        internal override void Materialize(Office.CommandBars bars, Office.CommandBarControls into, object before)
        {
            base.Materialize(bars, into, before);
            foreach (ADXCommandBarControl control in Controls)
            {
                control.Materialize(bars, ((Office.CommandBarPopup)_instances[bars]).Controls, Missing.Value);
            }
        }

        internal override void Forget(Office.CommandBars bars)
        {
            base.Forget(bars);
            foreach (ADXCommandBarControl control in Controls)
            {
                control.Forget(bars);
            }
        }
    }

    /// <summary>Base of the text controls; the add-in only hooks their Change event.</summary>
    public abstract class ADXCommandBarTextControl : ADXCommandBarControl
    {
        /// <summary>
        /// This stub never raises Change, so attached handlers do not run. In Add-in Express, the
        /// text controls raise Change when the user alters their text.
        /// </summary>
        public event ADXChange_EventHandler Change;
    }

    public class ADXCommandBarEdit : ADXCommandBarTextControl
    {
        internal override Office.MsoControlType OfficeType { get { return Office.MsoControlType.msoControlEdit; } }
    }

    public class ADXCommandBarDropDownList : ADXCommandBarTextControl
    {
        internal override Office.MsoControlType OfficeType { get { return Office.MsoControlType.msoControlDropdown; } }
    }

    public class ADXCommandBarComboBox : ADXCommandBarTextControl
    {
        internal override Office.MsoControlType OfficeType { get { return Office.MsoControlType.msoControlComboBox; } }
    }
}
