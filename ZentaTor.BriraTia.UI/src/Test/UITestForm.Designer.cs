namespace ZentaTor.BriraTia.UI.Test
{
    partial class UITestForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._enableDnd = new System.Windows.Forms.Button();
            this._diableDndButton = new System.Windows.Forms.Button();
            this._enableCallForwardButton = new System.Windows.Forms.Button();
            this._disableCallForwardButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this._panelGroupBox = new System.Windows.Forms.GroupBox();
            this._miscGroupBox = new System.Windows.Forms.GroupBox();
            this._callForwardExtensionComboBox = new System.Windows.Forms.ComboBox();
            this._extensionToUseComboBox = new System.Windows.Forms.ComboBox();
            this._extensionsToUseLabel = new System.Windows.Forms.Label();
            this._initButton = new System.Windows.Forms.Button();
            this._uninitiButton = new System.Windows.Forms.Button();
            this._inTouchPanel = new ZentaTor.BriraTia.UI.Controls.Panel.InTouchPanel();
            this._panelGroupBox.SuspendLayout();
            this._miscGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _enableDnd
            // 
            this._enableDnd.Location = new System.Drawing.Point(6, 19);
            this._enableDnd.Name = "_enableDnd";
            this._enableDnd.Size = new System.Drawing.Size(94, 23);
            this._enableDnd.TabIndex = 15;
            this._enableDnd.Text = "Enable DND";
            this._enableDnd.UseVisualStyleBackColor = true;
            this._enableDnd.Click += new System.EventHandler(this._enableDnd_Click);
            // 
            // _diableDndButton
            // 
            this._diableDndButton.Location = new System.Drawing.Point(6, 48);
            this._diableDndButton.Name = "_diableDndButton";
            this._diableDndButton.Size = new System.Drawing.Size(94, 23);
            this._diableDndButton.TabIndex = 16;
            this._diableDndButton.Text = "Disable DND";
            this._diableDndButton.UseVisualStyleBackColor = true;
            this._diableDndButton.Click += new System.EventHandler(this._diableDndButton_Click);
            // 
            // _enableCallForwardButton
            // 
            this._enableCallForwardButton.Location = new System.Drawing.Point(6, 143);
            this._enableCallForwardButton.Name = "_enableCallForwardButton";
            this._enableCallForwardButton.Size = new System.Drawing.Size(94, 23);
            this._enableCallForwardButton.TabIndex = 15;
            this._enableCallForwardButton.Text = "Enable CF";
            this._enableCallForwardButton.UseVisualStyleBackColor = true;
            this._enableCallForwardButton.Click += new System.EventHandler(this._enableCallForwardButton_Click);
            // 
            // _disableCallForwardButton
            // 
            this._disableCallForwardButton.Location = new System.Drawing.Point(6, 172);
            this._disableCallForwardButton.Name = "_disableCallForwardButton";
            this._disableCallForwardButton.Size = new System.Drawing.Size(94, 23);
            this._disableCallForwardButton.TabIndex = 15;
            this._disableCallForwardButton.Text = "Disable CF";
            this._disableCallForwardButton.UseVisualStyleBackColor = true;
            this._disableCallForwardButton.Click += new System.EventHandler(this._disableCallForwardButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 100);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "CF extension:";
            // 
            // _panelGroupBox
            // 
            this._panelGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._panelGroupBox.Controls.Add(this._inTouchPanel);
            this._panelGroupBox.Location = new System.Drawing.Point(134, 12);
            this._panelGroupBox.Name = "_panelGroupBox";
            this._panelGroupBox.Size = new System.Drawing.Size(250, 554);
            this._panelGroupBox.TabIndex = 21;
            this._panelGroupBox.TabStop = false;
            this._panelGroupBox.Text = "Panel Test";
            // 
            // _miscGroupBox
            // 
            this._miscGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._miscGroupBox.Controls.Add(this._callForwardExtensionComboBox);
            this._miscGroupBox.Controls.Add(this._extensionToUseComboBox);
            this._miscGroupBox.Controls.Add(this._diableDndButton);
            this._miscGroupBox.Controls.Add(this._enableDnd);
            this._miscGroupBox.Controls.Add(this._extensionsToUseLabel);
            this._miscGroupBox.Controls.Add(this.label1);
            this._miscGroupBox.Controls.Add(this._enableCallForwardButton);
            this._miscGroupBox.Controls.Add(this._disableCallForwardButton);
            this._miscGroupBox.Enabled = false;
            this._miscGroupBox.Location = new System.Drawing.Point(12, 12);
            this._miscGroupBox.MinimumSize = new System.Drawing.Size(116, 0);
            this._miscGroupBox.Name = "_miscGroupBox";
            this._miscGroupBox.Size = new System.Drawing.Size(116, 483);
            this._miscGroupBox.TabIndex = 21;
            this._miscGroupBox.TabStop = false;
            this._miscGroupBox.Text = "Misc";
            // 
            // _callForwardExtensionComboBox
            // 
            this._callForwardExtensionComboBox.FormattingEnabled = true;
            this._callForwardExtensionComboBox.Location = new System.Drawing.Point(6, 116);
            this._callForwardExtensionComboBox.Name = "_callForwardExtensionComboBox";
            this._callForwardExtensionComboBox.Size = new System.Drawing.Size(104, 21);
            this._callForwardExtensionComboBox.TabIndex = 19;
            this._callForwardExtensionComboBox.EnabledChanged += new System.EventHandler(this._callForwardExtensionComboBox_EnabledChanged);
            // 
            // _extensionToUseComboBox
            // 
            this._extensionToUseComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._extensionToUseComboBox.FormattingEnabled = true;
            this._extensionToUseComboBox.Location = new System.Drawing.Point(6, 456);
            this._extensionToUseComboBox.Name = "_extensionToUseComboBox";
            this._extensionToUseComboBox.Size = new System.Drawing.Size(104, 21);
            this._extensionToUseComboBox.TabIndex = 19;
            this._extensionToUseComboBox.EnabledChanged += new System.EventHandler(this._extensionToUseComboBox_EnabledChanged);
            this._extensionToUseComboBox.SelectedIndexChanged += new System.EventHandler(this._extensionToUseComboBox_SelectedIndexChanged);
            // 
            // _extensionsToUseLabel
            // 
            this._extensionsToUseLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._extensionsToUseLabel.AutoSize = true;
            this._extensionsToUseLabel.Location = new System.Drawing.Point(6, 440);
            this._extensionsToUseLabel.Name = "_extensionsToUseLabel";
            this._extensionsToUseLabel.Size = new System.Drawing.Size(88, 13);
            this._extensionsToUseLabel.TabIndex = 18;
            this._extensionsToUseLabel.Text = "Extension to use:";
            // 
            // _initButton
            // 
            this._initButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._initButton.Location = new System.Drawing.Point(12, 508);
            this._initButton.Name = "_initButton";
            this._initButton.Size = new System.Drawing.Size(114, 23);
            this._initButton.TabIndex = 22;
            this._initButton.Text = "Initialize";
            this._initButton.UseVisualStyleBackColor = true;
            // 
            // _uninitiButton
            // 
            this._uninitiButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._uninitiButton.Enabled = false;
            this._uninitiButton.Location = new System.Drawing.Point(12, 537);
            this._uninitiButton.Name = "_uninitiButton";
            this._uninitiButton.Size = new System.Drawing.Size(114, 23);
            this._uninitiButton.TabIndex = 22;
            this._uninitiButton.Text = "Uninitialize";
            this._uninitiButton.UseVisualStyleBackColor = true;
            // 
            // _inTouchPanel
            // 
            this._inTouchPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this._inTouchPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(168)))), ((int)(((byte)(206)))), ((int)(((byte)(252)))));
            this._inTouchPanel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(98)))), ((int)(((byte)(119)))), ((int)(((byte)(177)))));
            this._inTouchPanel.BorderWidth = 2;
            this._inTouchPanel.Location = new System.Drawing.Point(6, 19);
            this._inTouchPanel.MinimumSize = new System.Drawing.Size(238, 200);
            this._inTouchPanel.Name = "_inTouchPanel";
            this._inTouchPanel.Padding = new System.Windows.Forms.Padding(2);
            this._inTouchPanel.Size = new System.Drawing.Size(238, 529);
            this._inTouchPanel.TabIndex = 20;
            this._inTouchPanel.Title = "Loading...";
            // 
            // UITestForm
            // 
            this.ClientSize = new System.Drawing.Size(396, 569);
            this.Controls.Add(this._uninitiButton);
            this.Controls.Add(this._initButton);
            this.Controls.Add(this._miscGroupBox);
            this.Controls.Add(this._panelGroupBox);
            this.MinimumSize = new System.Drawing.Size(412, 317);
            this.Name = "UITestForm";
            this._panelGroupBox.ResumeLayout(false);
            this._miscGroupBox.ResumeLayout(false);
            this._miscGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button _enableDnd;
        private System.Windows.Forms.Button _diableDndButton;
        private System.Windows.Forms.Button _enableCallForwardButton;
        private System.Windows.Forms.Button _disableCallForwardButton;
        private System.Windows.Forms.Label label1;
        private Controls.Panel.InTouchPanel _inTouchPanel;
        private System.Windows.Forms.GroupBox _panelGroupBox;
        private System.Windows.Forms.GroupBox _miscGroupBox;
        private System.Windows.Forms.ComboBox _extensionToUseComboBox;
        private System.Windows.Forms.Label _extensionsToUseLabel;
        private System.Windows.Forms.ComboBox _callForwardExtensionComboBox;
        private System.Windows.Forms.Button _initButton;
        private System.Windows.Forms.Button _uninitiButton;
    }
}
