using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.ContextMenu
{
    /// <summary>
    /// A group of menu items under a captioned header; the header shows the image that the menu's
    /// ImageList holds under ImageKey.
    /// </summary>
    public class MenuGroup
    {
        private string _text;
        private string _imageKey;
        private List<ToolStripItem> _items = new List<ToolStripItem>();

        internal MenuGroup(string text, string image_key)
        {
            _text = text;
            _imageKey = image_key;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        internal string ImageKey
        {
            get { return _imageKey; }
        }

        internal List<ToolStripItem> Items
        {
            get { return _items; }
        }

        public ToolStripItem Add(string text)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            _items.Add(item);
            return item;
        }

        public ToolStripItem Add(string text, Image image, EventHandler on_click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, image, on_click);
            _items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// The groups of a GroupedContextMenu, in the order they are shown.
    /// </summary>
    public class GroupCollection : IEnumerable<MenuGroup>
    {
        private List<MenuGroup> _groups = new List<MenuGroup>();

        public MenuGroup Add(string text, string image_key)
        {
            MenuGroup group = new MenuGroup(text, image_key);
            _groups.Add(group);
            return group;
        }

        public void Clear()
        {
            _groups.Clear();
        }

        public IEnumerator<MenuGroup> GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A context menu whose items are arranged in captioned groups, under an optional title. The
    /// strip is rebuilt from Title and Groups each time it is shown.
    /// </summary>
    public class GroupedContextMenu : IGroupedContextMenu
    {
        private ContextMenuStrip _strip = new ContextMenuStrip();
        private GroupCollection _groups = new GroupCollection();
        private PopupLocation _popupLocation = PopupLocation.UpperLeftCorner;
        private string _title;
        private Control _titleControl;
        private ImageList _imageList;
        private int _groupMarginWidth = 24;
        private eGroupImageAlign _groupImageAlign = eGroupImageAlign.Normal;
        private Point _groupImagePadding = new Point(0, 0);

        public event CancelEventHandler Showing;

        public GroupCollection Groups
        {
            get { return _groups; }
        }

        public PopupLocation PopupLocation
        {
            get { return _popupLocation; }
            set { _popupLocation = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public Control TitleControl
        {
            get { return _titleControl; }
            set { _titleControl = value; }
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }

        /// <summary>
        /// Left indent, in pixels, of the items under a group header.
        /// </summary>
        public int GroupMarginWidth
        {
            get { return _groupMarginWidth; }
            set { _groupMarginWidth = value; }
        }

        public eGroupImageAlign GroupImageAlign
        {
            get { return _groupImageAlign; }
            set { _groupImageAlign = value; }
        }

        /// <summary>
        /// Space around a group header's image: X left and right, Y above and below.
        /// </summary>
        public Point GroupImagePadding
        {
            get { return _groupImagePadding; }
            set { _groupImagePadding = value; }
        }

        private void _build()
        {
            _strip.Items.Clear();
            if (_titleControl != null)
            {
                _strip.Items.Add(new ToolStripControlHost(_titleControl));
                _strip.Items.Add(new ToolStripSeparator());
            }
            else if (!string.IsNullOrEmpty(_title))
            {
                ToolStripLabel title = new ToolStripLabel(_title);
                title.Font = new Font(_strip.Font, FontStyle.Bold);
                _strip.Items.Add(title);
                _strip.Items.Add(new ToolStripSeparator());
            }
            bool first = true;
            foreach (MenuGroup group in _groups)
            {
                if (!first)
                    _strip.Items.Add(new ToolStripSeparator());
                first = false;

                ToolStripLabel header = new ToolStripLabel(group.Text);
                header.ForeColor = SystemColors.GrayText;
                if (_imageList != null && group.ImageKey != null && _imageList.Images.ContainsKey(group.ImageKey))
                {
                    header.Image = _imageList.Images[group.ImageKey];
                    header.ImageAlign = (_groupImageAlign & eGroupImageAlign.CenterVertical) != 0
                        ? ContentAlignment.MiddleLeft : ContentAlignment.TopLeft;
                    header.Padding = new Padding(_groupImagePadding.X, _groupImagePadding.Y, _groupImagePadding.X, _groupImagePadding.Y);
                }
                _strip.Items.Add(header);

                foreach (ToolStripItem item in group.Items)
                {
                    // The strip already leaves 24 px for item images.
                    item.Margin = new Padding(Math.Max(0, _groupMarginWidth - 24), 0, 0, 0);
                    _strip.Items.Add(item);
                }
            }
        }

        public void ShowMenu(Control AOwnerControl)
        {
            Point p;
            switch (_popupLocation)
            {
                case PopupLocation.Middle:
                    p = new Point(AOwnerControl.Width / 2, AOwnerControl.Height / 2);
                    break;
                case PopupLocation.BottomRightCorner:
                    p = new Point(AOwnerControl.Width, AOwnerControl.Height);
                    break;
                default:
                    p = Point.Empty;
                    break;
            }
            ShowMenu(AOwnerControl, p.X, p.Y);
        }

        /// <summary>
        /// Shows the menu at the offset relative to the owner control, unless a Showing handler
        /// cancels.
        /// </summary>
        public void ShowMenu(Control AOwnerControl, int AXOffset, int AYOffset)
        {
            if (Showing != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                Showing(this, e);
                if (e.Cancel)
                    return;
            }
            _build();
            _strip.Show(AOwnerControl, new Point(AXOffset, AYOffset));
        }

        public void Close()
        {
            _strip.Close();
        }
    }
}
