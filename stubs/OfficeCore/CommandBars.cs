// Stands in for Office's CommandBars and CommandBar (office.dll, Microsoft.Office.Core): the set of
// toolbars and menus that Outlook gives each explorer and inspector window. The Outlook stand-in
// draws them and raises their events; Changed tells it when to redraw.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public class CommandBars : IEnumerable<CommandBar>
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        /// <summary>Office raises this whenever its bars may need refreshing (the host calls RaiseOnUpdate).</summary>
        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        /// <summary>Raised after any bar or control of this set changes, so the window can redraw.</summary>
        public event EventHandler Changed;

        public int Count
        {
            get { return _bars.Count; }
        }

        /// <summary>By 1-based position or by name; an unknown name throws ArgumentException.</summary>
        public CommandBar this[object index]
        {
            get
            {
                if (index is int)
                {
                    return _bars[(int)index - 1];
                }
                foreach (CommandBar bar in _bars)
                {
                    if (bar.Name == (string)index)
                    {
                        return bar;
                    }
                }
                throw new ArgumentException("No command bar named " + index);
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, Name as string ?? "");
            _bars.Add(bar);
            OnChanged();
            return bar;
        }

        public void RaiseOnUpdate()
        {
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }

        internal void Remove(CommandBar bar)
        {
            if (_bars.Remove(bar))
            {
                OnChanged();
            }
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        public IEnumerator<CommandBar> GetEnumerator()
        {
            return ((IEnumerable<CommandBar>)_bars.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CommandBar
    {
        private readonly CommandBars _parent;
        private bool _visible;
        private MsoBarProtection _protection;

        internal CommandBar(CommandBars parent, string name)
        {
            _parent = parent;
            Name = name;
            Controls = new CommandBarControls(this);
        }

        public string Name { get; set; }

        public CommandBars Parent
        {
            get { return _parent; }
        }

        public CommandBarControls Controls { get; private set; }

        public MsoBarProtection Protection
        {
            get { return _protection; }
            set { _protection = value; _parent.OnChanged(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; _parent.OnChanged(); }
        }

        public void Delete()
        {
            _parent.Remove(this);
        }

        /// <summary>
        /// First control matching the given type and tag (Missing or null matches any); Visible true
        /// skips hidden controls, Recursive true also searches inside popups.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            return Find(Controls, Type, Tag as string, Visible is bool && (bool)Visible, Recursive is bool && (bool)Recursive);
        }

        private static CommandBarControl Find(CommandBarControls controls, object type, string tag, bool visibleOnly, bool recursive)
        {
            foreach (CommandBarControl c in controls)
            {
                if ((!(type is MsoControlType) || c.Type == (MsoControlType)type)
                    && (tag == null || c.Tag == tag) && (!visibleOnly || c.Visible))
                {
                    return c;
                }
                CommandBarPopup popup = c as CommandBarPopup;
                if (recursive && popup != null)
                {
                    CommandBarControl inner = Find(popup.Controls, type, tag, visibleOnly, true);
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }
            return null;
        }
    }
}
