namespace ZentaTor.BriraTia.UI.Test
{
    partial class MockView1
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._textLabel = new System.Windows.Forms.Label();
            this._changeStateButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _textLabel
            // 
            this._textLabel.AutoSize = true;
            this._textLabel.BackColor = System.Drawing.Color.DarkGray;
            this._textLabel.Location = new System.Drawing.Point(20, 20);
            this._textLabel.Name = "_textLabel";
            this._textLabel.Size = new System.Drawing.Size(35, 13);
            this._textLabel.TabIndex = 0;
            this._textLabel.Text = "label1";
            // 
            // _changeStateButton
            // 
            this._changeStateButton.Location = new System.Drawing.Point(102, 15);
            this._changeStateButton.Name = "_changeStateButton";
            this._changeStateButton.Size = new System.Drawing.Size(101, 23);
            this._changeStateButton.TabIndex = 1;
            this._changeStateButton.Text = "Change State";
            this._changeStateButton.UseVisualStyleBackColor = true;
            this._changeStateButton.Click += new System.EventHandler(this._changeStateButton_Click);
            // 
            // MockView1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.OrangeRed;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this._changeStateButton);
            this.Controls.Add(this._textLabel);
            this.Name = "MockView1";
            this.Size = new System.Drawing.Size(215, 53);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _textLabel;
        private System.Windows.Forms.Button _changeStateButton;
    }
}
