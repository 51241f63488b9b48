// Stand-in for the Outlook program (OUTLOOK.exe): opens the mailbox file (OUTLOOK_MAILBOX) and shows its
// stores, folders and items in a plain window until it is closed. Items opened through the object model
// (Display) show in their own window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;

namespace OutlookStandIn.App
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainWindow(new ApplicationClass()));
        }
    }

    class MainWindow : Form
    {
        readonly ApplicationClass _app;
        readonly TreeView _folders = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
        readonly ListView _items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        readonly Explorer _explorer;

        public MainWindow(ApplicationClass app)
        {
            _app = app;
            Text = "Outlook - " + app.Box.Path;
            Size = new Size(800, 500);
            _items.Columns.Add("Item", 300);
            _items.Columns.Add("Details", 400);
            Controls.Add(_items);
            Controls.Add(_folders);
            _folders.AfterSelect += (s, e) => ShowFolder();
            _items.DoubleClick += (s, e) => { foreach (OutlookItem i in Selected()) i.Display(false); };
            _explorer = new Explorer(Text, () => Selected().Cast<object>());
            ApplicationClass.ShowInspector = inspector => BeginInvoke((Action)(() => new InspectorWindow(inspector).Show(this)));
            app.Box.Changed += c => { if (IsHandleCreated) BeginInvoke((Action)Fill); };
            FormClosed += (s, e) => _explorer.Close();
            Fill();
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
        public InspectorWindow(Inspector inspector)
        {
            var item = (OutlookItem)inspector.CurrentItem;
            Text = inspector.Caption;
            Size = new Size(420, 420);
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
        }
    }
}
