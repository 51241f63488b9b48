// Stands in for Office's CommandBarControls, CommandBarControl, CommandBarButton and CommandBarPopup
// (office.dll, Microsoft.Office.Core): the buttons and menus on a command bar. The Outlook stand-in
// shows them and calls Execute when one is clicked.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _items = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar bar)
        {
            Bar = bar;
        }

        internal CommandBar Bar { get; private set; }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>1-based, as in Office.</summary>
        public CommandBarControl this[object index]
        {
            // Only a number works as the index here, and a string fails the int cast, whereas
            // Office also accepts a control's caption.
            get { return _items[(int)index - 1]; }
        }

        /// <summary>
        /// Adds a button (the default) or popup; Before is the 1-based position to insert at, any
        /// other value appends.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Id, Parameter and Temporary are ignored here, so no built-in control is ever added,
            // whereas in Office an Id other than 1 adds that built-in control.
            MsoControlType type = Type is MsoControlType ? (MsoControlType)Type : MsoControlType.msoControlButton;
            CommandBarControl control;
            if (type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup(this);
            }
            else if (type == MsoControlType.msoControlButton)
            {
                control = new CommandBarButton(this);
            }
            else
            {
                // Edit, drop-down and combo box types get a plain control with no text or list,
                // whereas Office returns a CommandBarComboBox for them.
                control = new CommandBarControl(this, type);
            }
            if (Before is int && (int)Before >= 1 && (int)Before <= _items.Count)
            {
                _items.Insert((int)Before - 1, control);
            }
            else
            {
                _items.Add(control);
            }
            OnChanged();
            return control;
        }

        internal void Remove(CommandBarControl control)
        {
            if (_items.Remove(control))
            {
                OnChanged();
            }
        }

        internal void OnChanged()
        {
            Bar.Parent.OnChanged();
        }

        public IEnumerator<CommandBarControl> GetEnumerator()
        {
            return ((IEnumerable<CommandBarControl>)_items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CommandBarControl
    {
        private readonly CommandBarControls _owner;
        private string _caption = "";
        private string _tooltipText = "";
        private string _tag = "";
        private bool _visible = true;
        private bool _enabled = true;
        private bool _beginGroup;

        internal CommandBarControl(CommandBarControls owner, MsoControlType type)
        {
            _owner = owner;
            Type = type;
        }

        public MsoControlType Type { get; private set; }

        public CommandBar Parent
        {
            get { return _owner.Bar; }
        }

        public string Caption { get { return _caption; } set { _caption = value; Changed(); } }
        public string TooltipText { get { return _tooltipText; } set { _tooltipText = value; Changed(); } }
        public string Tag { get { return _tag; } set { _tag = value; Changed(); } }
        public bool Visible { get { return _visible; } set { _visible = value; Changed(); } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; Changed(); } }
        public bool BeginGroup { get { return _beginGroup; } set { _beginGroup = value; Changed(); } }

        public void Delete(object Temporary)
        {
            _owner.Remove(this);
        }

        protected void Changed()
        {
            _owner.OnChanged();
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        private MsoButtonStyle _style;
        private MsoButtonState _state;
        private int _faceId;
        private object _picture;
        private object _mask;

        internal CommandBarButton(CommandBarControls owner)
            : base(owner, MsoControlType.msoControlButton)
        {
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style { get { return _style; } set { _style = value; Changed(); } }
        public MsoButtonState State { get { return _state; } set { _state = value; Changed(); } }
        public int FaceId { get { return _faceId; } set { _faceId = value; Changed(); } }
        /// <summary>The button's image (an Image or picture object) and its mask.</summary>
        public object Picture { get { return _picture; } set { _picture = value; Changed(); } }
        public object Mask { get { return _mask; } set { _mask = value; Changed(); } }

        /// <summary>What a click on the button does: raises Click.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            if (Click != null)
            {
                Click(this, ref cancelDefault);
            }
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        internal CommandBarPopup(CommandBarControls owner)
            : base(owner, MsoControlType.msoControlPopup)
        {
            Controls = new CommandBarControls(owner.Bar);
        }

        public CommandBarControls Controls { get; private set; }
    }
}
