// Stand-in for the Outlook program (OUTLOOK.exe): opens the mailbox file (OUTLOOK_MAILBOX) and shows its
// stores, folders and items in a plain window until it is closed. Items opened through the object model
// (Display) show in their own window.
// It also plays Outlook's part for add-ins (through the Add-in Express stand-in): it loads the registered
// add-ins and raises their start, shows each window's command bars (and an inspector's ribbon tabs when the
// reported version is 12 or later) as clickable buttons, shows or hides the explorer's toolbars (View > Toolbars), raises explorer selection, inspector and item
// context menu events, shows the add-ins' options pages (Tools > Options) and raises their shutdown.
// Options: /register [dll] or /unregister [dll] runs the add-in assembly's COM registration functions
// (default: InTouchPlugin.dll beside OUTLOOK.exe) and exits; /version:11.0 reports Outlook 2003.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;
using Office = Microsoft.Office.Core;

namespace OutlookStandIn.App
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && (args[0] == "/register" || args[0] == "/unregister"))
            {
                string dll = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InTouchPlugin.dll");
                ADXAddinModule.RegisterAssembly(Path.GetFullPath(dll), args[0] == "/unregister");
                Console.WriteLine((args[0] == "/register" ? "Registered " : "Unregistered ") + dll + " in " + ADXAddinModule.AddinsFolder);
                return;
            }
            var app = new ApplicationClass();
            foreach (string a in args.Where(a => a.StartsWith("/version:"))) app.Version = a.Substring(9);
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainWindow(app));
        }

        /// <summary>The add-ins loaded at the start, for the windows to raise events to.</summary>
        internal static IList<ADXAddinModule> Addins = new List<ADXAddinModule>();

        internal static bool UsesRibbon(ApplicationClass app)
        {
            int major;
            return int.TryParse(app.Version.Split('.')[0], out major) && major >= 12;
        }

        /// <summary>Draws a window's visible command bars onto a tool strip, again whenever they change.</summary>
        internal static void ShowCommandBars(Control window, Office.CommandBars bars, ToolStrip strip)
        {
            Action fill = () =>
            {
                strip.Items.Clear();
                foreach (Office.CommandBar bar in bars.Where(b => b.Visible && b.Name != "Context Menu"))
                {
                    if (strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                    foreach (Office.CommandBarControl c in bar.Controls) AddControl(strip.Items, c, false);
                }
            };
            bool pending = false;
            bars.Changed += (s, e) =>
            {
                if (pending || !window.IsHandleCreated) return;
                pending = true;
                window.BeginInvoke((Action)(() => { pending = false; fill(); }));
            };
            fill();
        }

        /// <summary>A button runs Execute when clicked; a popup shows its controls as a drop-down.</summary>
        internal static void AddControl(ToolStripItemCollection into, Office.CommandBarControl c, bool inMenu)
        {
            if (!c.Visible) return;
            ToolStripItem item;
            var popup = c as Office.CommandBarPopup;
            var button = c as Office.CommandBarButton;
            if (popup != null)
            {
                ToolStripDropDownItem drop = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem(c.Caption) : new ToolStripDropDownButton(c.Caption);
                foreach (Office.CommandBarControl inner in popup.Controls) AddControl(drop.DropDownItems, inner, true);
                item = drop;
            }
            else
            {
                bool down = button != null && button.State == Office.MsoButtonState.msoButtonDown;
                item = inMenu ? (ToolStripItem)new ToolStripMenuItem(c.Caption) { Checked = down } : new ToolStripButton(c.Caption) { Checked = down };
                if (button != null) item.Click += (s, e) => button.Execute();
            }
            item.ToolTipText = c.TooltipText;
            item.Enabled = c.Enabled;
            into.Add(item);
        }

        /// <summary>Each add-in event is raised to every loaded add-in.</summary>
        internal static void Raise(Action<ADXAddinModule> raise)
        {
            foreach (ADXAddinModule m in Addins) raise(m);
        }
    }

    class MainWindow : Form
    {
        readonly ApplicationClass _app;
        readonly TreeView _folders = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
        readonly ListView _items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        readonly Explorer _explorer;
        readonly ToolStrip _bars = new ToolStrip { Dock = DockStyle.Top };

        public MainWindow(ApplicationClass app)
        {
            _app = app;
            Text = "Outlook - " + app.Box.Path;
            Size = new Size(800, 500);
            _items.Columns.Add("Item", 300);
            _items.Columns.Add("Details", 400);
            Controls.Add(_items);
            Controls.Add(_folders);
            Controls.Add(_bars);
            var menu = new MenuStrip { Dock = DockStyle.Top };
            var tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options...", null, (s, e) => ShowOptions());
            menu.Items.Add(tools);
            // View > Toolbars shows or hides each toolbar of the window, as Outlook's does.
            var view = new ToolStripMenuItem("View");
            var toolbars = new ToolStripMenuItem("Toolbars");
            toolbars.DropDownItems.Add("");
            toolbars.DropDownOpening += (s, e) =>
            {
                toolbars.DropDownItems.Clear();
                foreach (Office.CommandBar bar in _explorer.CommandBars.Where(b => b.Name != "Context Menu"))
                    toolbars.DropDownItems.Add(new ToolStripMenuItem(bar.Name, null, (s2, e2) => bar.Visible = !bar.Visible) { Checked = bar.Visible });
            };
            view.DropDownItems.Add(toolbars);
            menu.Items.Insert(0, view);
            Controls.Add(menu);
            _folders.AfterSelect += (s, e) => ShowFolder();
            _items.DoubleClick += (s, e) => { foreach (OutlookItem i in Selected()) i.Display(false); };
            _items.SelectedIndexChanged += (s, e) => Program.Raise(m => m.FireExplorerSelectionChange(_explorer));
            _items.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) ShowContextMenu(e.Location); };
            _explorer = new Explorer(Text, () => Selected().Cast<object>());
            Program.ShowCommandBars(this, _explorer.CommandBars, _bars);
            ApplicationClass.ShowInspector = inspector => BeginInvoke((Action)(() => new InspectorWindow(inspector, app).Show(this)));
            app.Box.Changed += c => { if (IsHandleCreated) BeginInvoke((Action)Fill); };
            Activated += (s, e) => ApplicationClass.ActiveWindowValue = _explorer;
            // Outlook loads its add-ins once its window is up; no NewExplorer is raised for this first window.
            Shown += (s, e) =>
            {
                Program.Addins = ADXAddinModule.LoadRegistered(app);
                Program.Raise(m => m.FireStartupComplete());
            };
            FormClosing += (s, e) => Program.Raise(m => { m.FireExplorerClose(_explorer); m.FireBeginShutdown(); });
            FormClosed += (s, e) => _explorer.Close();
            Fill();
        }

        /// <summary>
        /// The item context menu. Outlook 2003 fills its "Context Menu" bar and raises the bars' OnUpdate;
        /// the bar is visible only while the menu is open. Outlook 2007 gives each showing a new bar through
        /// the application's ItemContextMenuDisplay event and raises ContextMenuClose after it.
        /// </summary>
        void ShowContextMenu(Point at)
        {
            var menu = new ContextMenuStrip();
            // Open is the only built-in entry on this menu, whereas Outlook's item context menu
            // offers many commands of its own.
            menu.Items.Add("Open", null, (s, e) => { foreach (OutlookItem i in Selected()) i.Display(false); });
            Office.CommandBar bar;
            if (Program.UsesRibbon(_app))
            {
                bar = new Office.CommandBars().Add("Context Menu", Office.MsoBarPosition.msoBarTop, false, true);
                _app.RaiseItemContextMenuDisplay(bar, _explorer.Selection);
                menu.Closed += (s, e) => _app.RaiseContextMenuClose(OlContextMenu.olItemContextMenu);
            }
            else
            {
                bar = _explorer.CommandBars.FirstOrDefault(b => b.Name == "Context Menu")
                    ?? _explorer.CommandBars.Add("Context Menu", Office.MsoBarPosition.msoBarTop, false, true);
                _explorer.CommandBars.RaiseOnUpdate();
                bar.Visible = true;
                menu.Closed += (s, e) => bar.Visible = false;
            }
            foreach (Office.CommandBarControl c in bar.Controls) Program.AddControl(menu.Items, c, true);
            menu.Show(_items, at);
        }

        /// <summary>Tools > Options: one tab per add-in page; Apply is enabled once a page changes.</summary>
        void ShowOptions()
        {
            using (var dialog = new Form { Text = "Options", Size = new Size(520, 600) })
            {
                var tabs = new TabControl { Dock = DockStyle.Fill };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                var apply = new Button { Text = "Apply", Enabled = false };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var pages = new List<ADXOlPropertyPage>();
                // Only the add-ins' pages become tabs, and Outlook's own Options tabs are absent;
                // with no add-in page the dialog shows an empty tab control.
                foreach (ADXAddinModule m in Program.Addins)
                {
                    ADXOlPropertyPage page = m.CreatePropertyPage();
                    if (page == null) continue;
                    page.Dock = DockStyle.Fill;
                    page.StatusChange += (s, e) => apply.Enabled = true;
                    var tab = new TabPage(m.PageTitle ?? m.AddinName);
                    tab.Controls.Add(page);
                    tabs.TabPages.Add(tab);
                    pages.Add(page);
                }
                apply.Click += (s, e) => { foreach (var p in pages.Where(p => p.Dirty)) p.ApplyChanges(); apply.Enabled = false; };
                ok.Click += (s, e) => { foreach (var p in pages.Where(p => p.Dirty)) p.ApplyChanges(); };
                buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
                dialog.Controls.Add(tabs);
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.ShowDialog(this);
            }
        }

        IEnumerable<OutlookItem> Selected()
        {
            var list = new List<OutlookItem>();
            if (IsHandleCreated) Invoke((Action)(() => list.AddRange(_items.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).OfType<OutlookItem>())));
            return list;
        }

        void Fill()
        {
            string selected = _folders.SelectedNode == null ? null : ((MbObject)_folders.SelectedNode.Tag).Id;
            _folders.Nodes.Clear();
            lock (_app.Box.Sync)
            {
                foreach (MbObject top in _app.Box.Root.Children)
                {
                    var node = _folders.Nodes.Add(top.Attr("name") ?? top.Id);
                    node.Tag = top;
                    // Only folders directly under each store are listed, whereas Outlook's folder
                    // list also shows subfolders at any depth.
                    foreach (MbObject f in top.Children.Where(c => c.Kind == MbKind.Folder)) node.Nodes.Add(f.Attr("name")).Tag = f;
                }
            }
            _folders.ExpandAll();
            foreach (TreeNode n in _folders.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())))
            {
                if (((MbObject)n.Tag).Id == selected) _folders.SelectedNode = n;
            }
            ShowFolder();
        }

        void ShowFolder()
        {
            _items.Items.Clear();
            if (_folders.SelectedNode == null) return;
            var folder = (MbObject)_folders.SelectedNode.Tag;
            lock (_app.Box.Sync)
            {
                foreach (MbObject o in folder.Children.Where(c => c.Kind == MbKind.Message || c.Kind == MbKind.User))
                {
                    object item = o.Kind == MbKind.Message ? _app.GetNamespace("MAPI").GetItemFromID(MAPI33.ENTRYID.Create(o.EntryID).ToString(), null) : null;
                    string details = item == null ? (o.GetString("SmtpAddress") ?? o.GetString("BusinessPhone") ?? "")
                        : string.Join("  ", ((OutlookItem)item).Fields.Skip(1).Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => f.Key + ": " + f.Value));
                    string name = item == null ? o.GetString("DisplayName") : ((OutlookItem)item).Fields.First().Value;
                    _items.Items.Add(new ListViewItem(new[] { name ?? o.Id, details }) { Tag = item });
                }
            }
        }
    }

    /// <summary>The window of one item; a contact's fields can be edited and saved.</summary>
    class InspectorWindow : Form
    {
        readonly ToolStrip _bars = new ToolStrip { Dock = DockStyle.Top };
        readonly object _inspector;
        bool _menuOpen;

        public InspectorWindow(Inspector inspector, ApplicationClass app)
        {
            var item = (OutlookItem)inspector.CurrentItem;
            _inspector = inspector;
            Text = inspector.Caption;
            Size = new Size(420, 420);
            // Outlook 2007 and later show the add-ins' ribbon tabs, Outlook 2003 the inspector's command bars.
            if (Program.UsesRibbon(app))
            {
                EventHandler changed = (s, e) => { if (!_menuOpen && IsHandleCreated) BeginInvoke((Action)FillRibbon); };
                ADXRibbonCustomControl.Changed += changed;
                FormClosed += (s, e) => ADXRibbonCustomControl.Changed -= changed;
                Shown += (s, e) => FillRibbon();
            }
            else
            {
                Program.ShowCommandBars(this, inspector.CommandBars, _bars);
            }
            // NewInspector goes out only after the window is shown, whereas Outlook raises it
            // before the inspector window appears.
            Shown += (s, e) => Program.Raise(m => m.FireNewInspector(inspector, ""));
            Activated += (s, e) =>
            {
                ApplicationClass.ActiveWindowValue = inspector;
                Program.Raise(m => m.FireInspectorActivate(inspector, ""));
            };
            FormClosed += (s, e) =>
            {
                if (ApplicationClass.ActiveWindowValue == inspector) ApplicationClass.ActiveWindowValue = null;
                Program.Raise(m => m.FireInspectorClose(inspector, ""));
            };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            var boxes = new Dictionary<string, TextBox>();
            foreach (var f in item.Fields)
            {
                table.Controls.Add(new Label { Text = f.Key, AutoSize = true });
                var box = new TextBox { Text = f.Value, Width = 260, ReadOnly = !(item is ContactItem) || f.Key == "DisplayName" };
                boxes[f.Key] = box;
                table.Controls.Add(box);
            }
            var save = new Button { Text = item is ContactItem ? "Save and Close" : "Close", Dock = DockStyle.Bottom };
            save.Click += (s, e) =>
            {
                var contact = item as ContactItem;
                if (contact != null)
                {
                    foreach (var b in boxes.Where(b => !b.Value.ReadOnly)) contact.SetField(b.Key, b.Value.Text);
                    contact.Save();
                }
                Close();
            };
            FormClosed += (s, e) => item.CloseInspector();
            Controls.Add(table);
            Controls.Add(save);
            Controls.Add(_bars);
        }

        void FillRibbon()
        {
            _bars.Items.Clear();
            foreach (ADXAddinModule m in Program.Addins)
            {
                foreach (ADXRibbonTab tab in m.RibbonTabs.Where(t => t.Visible))
                {
                    _bars.Items.Add(new ToolStripLabel(tab.Caption) { Font = new Font(Font, FontStyle.Bold) });
                    AddRibbon(_bars.Items, tab.Controls, false);
                }
            }
        }

        /// <summary>Buttons call Click, a dynamic menu is built by CreateMenu each time it opens, groups and boxes are flattened.</summary>
        void AddRibbon(ToolStripItemCollection into, IEnumerable<ADXRibbonCustomControl> controls, bool inMenu)
        {
            foreach (ADXRibbonCustomControl c in controls.Where(c => c.Visible))
            {
                var menu = c as ADXRibbonMenu;
                var button = c as ADXRibbonButton;
                var container = c as ADXRibbonContainerControl;
                if (menu != null)
                {
                    var drop = new ToolStripDropDownButton(menu.Caption) { Enabled = menu.Enabled, ToolTipText = menu.SuperTip };
                    drop.DropDownItems.Add("");
                    drop.DropDownOpening += (s, e) =>
                    {
                        _menuOpen = true;
                        drop.DropDownItems.Clear();
                        AddRibbon(drop.DropDownItems, menu.CreateMenu(_inspector), true);
                    };
                    drop.DropDownClosed += (s, e) => { _menuOpen = false; BeginInvoke((Action)FillRibbon); };
                    into.Add(drop);
                }
                else if (button != null)
                {
                    ToolStripItem b = inMenu ? (ToolStripItem)new ToolStripMenuItem(button.Caption) : new ToolStripButton(button.Caption);
                    b.Enabled = button.Enabled;
                    b.ToolTipText = button.SuperTip;
                    b.Click += (s, e) => button.Click(_inspector);
                    into.Add(b);
                }
                else if (container != null)
                {
                    if (c is ADXRibbonGroup && !inMenu) into.Add(new ToolStripSeparator());
                    AddRibbon(into, container.Controls, inMenu);
                }
                else
                {
                    into.Add(new ToolStripLabel(c.Caption) { ToolTipText = c.SuperTip });
                }
            }
        }
    }
}
