namespace ZentaTor.BriraTia.UI.Controls.ControlBar
{
    partial class InTouchControlBar
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.skypePresence = new System.Windows.Forms.ImageList(this.components);
            this.msnPresence = new System.Windows.Forms.ImageList(this.components);
            this.imgSkypePresence = new System.Windows.Forms.PictureBox();
            this.imgMSNPresence = new System.Windows.Forms.PictureBox();
            this.imgTelephonyPresence = new System.Windows.Forms.PictureBox();
            this.imgOutlookPresence = new System.Windows.Forms.PictureBox();
            this.telephonyPresence = new System.Windows.Forms.ImageList(this.components);
            this.outlookPresence = new System.Windows.Forms.ImageList(this.components);
            this.btnWizard = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnAbout = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.imgSkypePresence)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgMSNPresence)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgTelephonyPresence)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgOutlookPresence)).BeginInit();
            this.SuspendLayout();
            // 
            // skypePresence
            // 
            this.skypePresence.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.skypePresence.ImageSize = new System.Drawing.Size(16, 16);
            this.skypePresence.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // msnPresence
            // 
            this.msnPresence.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.msnPresence.ImageSize = new System.Drawing.Size(16, 16);
            this.msnPresence.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imgSkypePresence
            // 
            this.imgSkypePresence.Location = new System.Drawing.Point(47, 2);
            this.imgSkypePresence.MaximumSize = new System.Drawing.Size(16, 16);
            this.imgSkypePresence.MinimumSize = new System.Drawing.Size(16, 16);
            this.imgSkypePresence.Name = "imgSkypePresence";
            this.imgSkypePresence.Size = new System.Drawing.Size(16, 16);
            this.imgSkypePresence.TabIndex = 0;
            this.imgSkypePresence.TabStop = false;
            // 
            // imgMSNPresence
            // 
            this.imgMSNPresence.Location = new System.Drawing.Point(69, 2);
            this.imgMSNPresence.MaximumSize = new System.Drawing.Size(16, 16);
            this.imgMSNPresence.MinimumSize = new System.Drawing.Size(16, 16);
            this.imgMSNPresence.Name = "imgMSNPresence";
            this.imgMSNPresence.Size = new System.Drawing.Size(16, 16);
            this.imgMSNPresence.TabIndex = 1;
            this.imgMSNPresence.TabStop = false;
            // 
            // imgTelephonyPresence
            // 
            this.imgTelephonyPresence.Location = new System.Drawing.Point(3, 2);
            this.imgTelephonyPresence.MaximumSize = new System.Drawing.Size(16, 16);
            this.imgTelephonyPresence.MinimumSize = new System.Drawing.Size(16, 16);
            this.imgTelephonyPresence.Name = "imgTelephonyPresence";
            this.imgTelephonyPresence.Size = new System.Drawing.Size(16, 16);
            this.imgTelephonyPresence.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgTelephonyPresence.TabIndex = 2;
            this.imgTelephonyPresence.TabStop = false;
            // 
            // imgOutlookPresence
            // 
            this.imgOutlookPresence.Location = new System.Drawing.Point(25, 2);
            this.imgOutlookPresence.MaximumSize = new System.Drawing.Size(16, 16);
            this.imgOutlookPresence.MinimumSize = new System.Drawing.Size(16, 16);
            this.imgOutlookPresence.Name = "imgOutlookPresence";
            this.imgOutlookPresence.Size = new System.Drawing.Size(16, 16);
            this.imgOutlookPresence.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgOutlookPresence.TabIndex = 3;
            this.imgOutlookPresence.TabStop = false;
            // 
            // telephonyPresence
            // 
            this.telephonyPresence.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.telephonyPresence.ImageSize = new System.Drawing.Size(16, 16);
            this.telephonyPresence.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // outlookPresence
            // 
            this.outlookPresence.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.outlookPresence.ImageSize = new System.Drawing.Size(16, 16);
            this.outlookPresence.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnWizard
            // 
            this.btnWizard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnWizard.Enabled = false;
            this.btnWizard.FlatAppearance.BorderSize = 0;
            this.btnWizard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWizard.Location = new System.Drawing.Point(141, 1);
            this.btnWizard.MaximumSize = new System.Drawing.Size(18, 18);
            this.btnWizard.MinimumSize = new System.Drawing.Size(18, 18);
            this.btnWizard.Name = "btnWizard";
            this.btnWizard.Size = new System.Drawing.Size(18, 18);
            this.btnWizard.TabIndex = 4;
            this.btnWizard.UseVisualStyleBackColor = true;
            this.btnWizard.Visible = false;
            this.btnWizard.Click += new System.EventHandler(this.btnWizard_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnHelp.Location = new System.Drawing.Point(165, 1);
            this.btnHelp.MaximumSize = new System.Drawing.Size(18, 18);
            this.btnHelp.MinimumSize = new System.Drawing.Size(18, 18);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(18, 18);
            this.btnHelp.TabIndex = 5;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnAbout
            // 
            this.btnAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.btnAbout.FlatAppearance.BorderSize = 0;
            this.btnAbout.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAbout.Location = new System.Drawing.Point(189, 1);
            this.btnAbout.MaximumSize = new System.Drawing.Size(18, 18);
            this.btnAbout.MinimumSize = new System.Drawing.Size(18, 18);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(18, 18);
            this.btnAbout.TabIndex = 6;
            this.btnAbout.UseVisualStyleBackColor = true;
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            // 
            // InTouchControlBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnAbout);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnWizard);
            this.Controls.Add(this.imgOutlookPresence);
            this.Controls.Add(this.imgTelephonyPresence);
            this.Controls.Add(this.imgMSNPresence);
            this.Controls.Add(this.imgSkypePresence);
            this.MaximumSize = new System.Drawing.Size(210, 20);
            this.MinimumSize = new System.Drawing.Size(210, 20);
            this.Name = "InTouchControlBar";
            this.Size = new System.Drawing.Size(210, 20);
            ((System.ComponentModel.ISupportInitialize)(this.imgSkypePresence)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgMSNPresence)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgTelephonyPresence)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgOutlookPresence)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList skypePresence;
        private System.Windows.Forms.ImageList msnPresence;
        private System.Windows.Forms.PictureBox imgSkypePresence;
        private System.Windows.Forms.PictureBox imgMSNPresence;
        private System.Windows.Forms.PictureBox imgTelephonyPresence;
        private System.Windows.Forms.PictureBox imgOutlookPresence;
        private System.Windows.Forms.ImageList telephonyPresence;
        private System.Windows.Forms.ImageList outlookPresence;
        private System.Windows.Forms.Button btnWizard;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnAbout;
    }
}
