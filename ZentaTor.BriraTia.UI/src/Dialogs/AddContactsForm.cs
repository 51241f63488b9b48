/*
 * Presents a contact-picking dialog: a search box and a directory drop-down sit above a virtual
 * grid, with New Contact and Close buttons at the bottom. The constructor builds the controls. The
 * owner then calls InitialiseUIStrings to replace the English designer captions, fills the
 * drop-down and grid through the read-only properties, and subscribes to NewContactClick. The
 * Close button is also the form's CancelButton, so pressing Escape acts on it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Only closing and forwarding the new-contact click happen here; the owner fills the drop-down
    /// and grid through the exposed properties.
    /// </summary>
    public class AddContactsForm : Form
    {
        /// <summary>
        /// Holds the ToolTip so it is disposed with the form; it stays null until
        /// InitializeComponent runs.
        /// </summary>
        private IContainer components;
        private Controls.Search.SearchTextBox _searchTextBox;
        private Label _directoryLabel;
        private Button _closeButton;
        private Controls.VirtualGridView.VirtualGridView _contactDirectoryGrid;
        private Label _gridLabel;
        private ToolTip _toolTips;
        /// <summary>
        /// Public, and also returned by DirectoryDropDown, so outside code can reach the same
        /// ComboBox either way.
        /// </summary>
        public ComboBox _directoryDropDown;
        private Button _newContactButton;

        /// <summary>
        /// Not called by the constructor, so the English designer captions stay until the owner
        /// calls this.
        /// </summary>
        public void InitialiseUIStrings()
        {
            // Each caption is looked up in the language current at the time of the call, so
            // calling again after a language change replaces the captions set here.
            SearchTextBox.SearchHint = LanguageManager.Instance.CurrentLanguage["UI_SearchCaption"];
            _closeButton.Text = LanguageManager.Instance.CurrentLanguage["UI_CloseButtonCaption"];
            _newContactButton.Text = LanguageManager.Instance.CurrentLanguage["UI_AddContact_NewContactCaption"];

            Text = LanguageManager.Instance.CurrentLanguage["UI_AddContact_FormText"];
            _directoryLabel.Text = LanguageManager.Instance.CurrentLanguage["UI_AddContact_DirectoryLabel"];
            _gridLabel.Text = LanguageManager.Instance.CurrentLanguage["UI_AddContact_ChecklistInstructions"];


            _toolTips.SetToolTip(_directoryDropDown, LanguageManager.Instance.CurrentLanguage["UI_AddContact_DirectoryHint"]);
            _toolTips.SetToolTip(_closeButton, LanguageManager.Instance.CurrentLanguage["UI_AddContact_CloseHint"]);
            _toolTips.SetToolTip(_newContactButton, LanguageManager.Instance.CurrentLanguage["UI_AddContact_NewContactHint"]);

            // The search box takes the form's ToolTip, so that tooltip is released with
            // components.
            SearchTextBox.SetToolTip(_toolTips, LanguageManager.Instance.CurrentLanguage["UI_AddContact_SearchHint"]);
        }

        private void _newContactButton_Click(object sender, EventArgs e)
        {
            // With no subscriber the button does nothing.
            if (NewContactClick != null)
            {
                // The form, not the button, is passed as sender, and the click's own arguments are
                // replaced by EventArgs.Empty.
                NewContactClick(this, EventArgs.Empty);
            }
        }

        public event EventHandler NewContactClick;

        /// <summary>
        /// The button's DialogResult closes only a modal dialog, so Close is also needed when the
        /// form is shown modelessly.
        /// </summary>
        private void _closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        public ComboBox DirectoryDropDown
        {
            get
            {
                return _directoryDropDown;
            }
        }

        public Controls.Search.SearchTextBox SearchTextBox
        {
            get
            {
                return _searchTextBox;
            }
        }

        public Controls.VirtualGridView.VirtualGridView ContactDirectoryGrid
        {
            get
            {
                return _contactDirectoryGrid;
            }
        }

        #region Constructors

        public AddContactsForm()
        {
            // Every control field is null until this runs, so no property and no
            // InitialiseUIStrings call can be used before construction finishes.
            InitializeComponent();
        }
        #endregion

        #region Properties

        public bool NewContactButtonEnabled
        {
            set
            {
                // Passes straight to the button, so the enabled state is stored nowhere else and
                // the getter reports whatever the button holds.
                _newContactButton.Enabled = value;
            }
            get
            {
                return _newContactButton.Enabled;
            }
        }
        #endregion

        /// <summary>
        /// components owns the ToolTip, and the base call disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is null only if InitializeComponent never ran; when finalising (disposing
            // false), managed parts are left alone.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Minimum and maximum widths are both 324, so only the height can change.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddContactsForm));
            _directoryDropDown = new ComboBox();
            _directoryLabel = new Label();
            _closeButton = new Button();
            _gridLabel = new Label();
            _toolTips = new ToolTip(components);
            _contactDirectoryGrid = new Controls.VirtualGridView.VirtualGridView();
            _searchTextBox = new Controls.Search.SearchTextBox();
            _newContactButton = new Button();
            SuspendLayout();
            // 
            // _directoryDropDown
            // 
            _directoryDropDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _directoryDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
            _directoryDropDown.FormattingEnabled = true;
            _directoryDropDown.Location = new Point(143, 28);
            _directoryDropDown.Name = "_directoryDropDown";
            _directoryDropDown.Size = new Size(162, 21);
            _directoryDropDown.TabIndex = 5;
            // 
            // _directoryLabel
            // 
            _directoryLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _directoryLabel.AutoSize = true;
            _directoryLabel.Location = new Point(140, 12);
            _directoryLabel.Name = "_directoryLabel";
            _directoryLabel.Size = new Size(122, 13);
            _directoryLabel.TabIndex = 8;
            _directoryLabel.Text = "Show contacts from the:";
            // 
            // _closeButton
            // 
            _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _closeButton.DialogResult = DialogResult.OK;
            _closeButton.Location = new Point(165, 436);
            _closeButton.Name = "_closeButton";
            _closeButton.Size = new Size(140, 23);
            _closeButton.TabIndex = 9;
            _closeButton.Text = "Close";
            _closeButton.UseVisualStyleBackColor = true;
            _closeButton.Click += new EventHandler(_closeButton_Click);
            // 
            // _gridLabel
            // 
            _gridLabel.Location = new Point(11, 52);
            _gridLabel.Name = "_gridLabel";
            _gridLabel.Size = new Size(293, 27);
            _gridLabel.TabIndex = 11;
            _gridLabel.Text = "Check the contacts you wish to appear in the InTouch panel";
            _gridLabel.TextAlign = ContentAlignment.BottomLeft;
            // 
            // _contactDirectoryGrid
            // 
            _contactDirectoryGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _contactDirectoryGrid.BackColor = SystemColors.Window;
            _contactDirectoryGrid.BorderStyle = BorderStyle.FixedSingle;
            _contactDirectoryGrid.Location = new Point(12, 82);
            _contactDirectoryGrid.Name = "_contactDirectoryGrid";
            _contactDirectoryGrid.Size = new Size(293, 348);
            _contactDirectoryGrid.TabIndex = 10;
            // 
            // _searchTextBox
            // 
            _searchTextBox.BackColor = SystemColors.ButtonFace;
            _searchTextBox.BackColorBottom = SystemColors.Window;
            _searchTextBox.BackColorTop = SystemColors.Window;
            _searchTextBox.BorderColor = Color.FromArgb(149, 160, 186);
            _searchTextBox.DisplayedInOutlookMainWindow = false;
            _searchTextBox.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            _searchTextBox.Location = new Point(12, 29);
            _searchTextBox.MinimumSize = new Size(0, 20);
            _searchTextBox.Name = "_searchTextBox";
            _searchTextBox.Padding = new Padding(4, 2, 4, 0);
            _searchTextBox.SearchHint = "Search...";
            _searchTextBox.SearchHintColor = Color.FromArgb(173, 174, 176);
            _searchTextBox.Size = new Size(119, 20);
            _searchTextBox.TabIndex = 7;
            // 
            // _newContactButton
            // 
            _newContactButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _newContactButton.Location = new Point(12, 436);
            _newContactButton.Name = "_newContactButton";
            _newContactButton.Size = new Size(140, 23);
            _newContactButton.TabIndex = 12;
            _newContactButton.Text = "New Contact";
            _newContactButton.UseVisualStyleBackColor = true;
            _newContactButton.Click += new EventHandler(_newContactButton_Click);
            // 
            // AddContactsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _closeButton;
            ClientSize = new Size(316, 471);
            Controls.Add(_newContactButton);
            Controls.Add(_contactDirectoryGrid);
            Controls.Add(_closeButton);
            Controls.Add(_directoryDropDown);
            Controls.Add(_searchTextBox);
            Controls.Add(_directoryLabel);
            Controls.Add(_gridLabel);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MaximumSize = new Size(324, 4000);
            MinimizeBox = false;
            MinimumSize = new Size(324, 200);
            Name = "AddContactsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add contacts";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
