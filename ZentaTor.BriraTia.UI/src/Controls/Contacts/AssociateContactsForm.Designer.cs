namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
	partial class AssociateContactsForm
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this._textBoxFirstName = new System.Windows.Forms.TextBox();
			this._labelFirstName = new System.Windows.Forms.Label();
			this._labelLastName = new System.Windows.Forms.Label();
			this._labelAlias = new System.Windows.Forms.Label();
			this._textBoxLastName = new System.Windows.Forms.TextBox();
			this._textBoxAlias = new System.Windows.Forms.TextBox();
			this._buttonJoin = new System.Windows.Forms.Button();
			this._buttonCancel = new System.Windows.Forms.Button();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this._checkBoxPrime = new System.Windows.Forms.CheckBox();
			this._labelPrime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _textBoxFirstName
			// 
			this._textBoxFirstName.Location = new System.Drawing.Point(162, 90);
			this._textBoxFirstName.Name = "_textBoxFirstName";
			this._textBoxFirstName.Size = new System.Drawing.Size(125, 20);
			this._textBoxFirstName.TabIndex = 0;
			// 
			// _labelFirstName
			// 
			this._labelFirstName.Location = new System.Drawing.Point(12, 93);
			this._labelFirstName.Name = "_labelFirstName";
			this._labelFirstName.Size = new System.Drawing.Size(144, 17);
			this._labelFirstName.TabIndex = 1;
			this._labelFirstName.Text = "First name:";
			this._labelFirstName.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _labelLastName
			// 
			this._labelLastName.Location = new System.Drawing.Point(12, 119);
			this._labelLastName.Name = "_labelLastName";
			this._labelLastName.Size = new System.Drawing.Size(144, 17);
			this._labelLastName.TabIndex = 3;
			this._labelLastName.Text = "Last name:";
			this._labelLastName.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _labelAlias
			// 
			this._labelAlias.Location = new System.Drawing.Point(12, 145);
			this._labelAlias.Name = "_labelAlias";
			this._labelAlias.Size = new System.Drawing.Size(144, 17);
			this._labelAlias.TabIndex = 4;
			this._labelAlias.Text = "Alias:";
			this._labelAlias.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _textBoxLastName
			// 
			this._textBoxLastName.Location = new System.Drawing.Point(162, 116);
			this._textBoxLastName.Name = "_textBoxLastName";
			this._textBoxLastName.Size = new System.Drawing.Size(125, 20);
			this._textBoxLastName.TabIndex = 1;
			// 
			// _textBoxAlias
			// 
			this._textBoxAlias.Location = new System.Drawing.Point(162, 142);
			this._textBoxAlias.Name = "_textBoxAlias";
			this._textBoxAlias.Size = new System.Drawing.Size(125, 20);
			this._textBoxAlias.TabIndex = 2;
			// 
			// _buttonJoin
			// 
			this._buttonJoin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonJoin.Location = new System.Drawing.Point(212, 211);
			this._buttonJoin.Name = "_buttonJoin";
			this._buttonJoin.Size = new System.Drawing.Size(75, 23);
			this._buttonJoin.TabIndex = 3;
			this._buttonJoin.Text = "Join";
			this._buttonJoin.UseVisualStyleBackColor = true;
			this._buttonJoin.Click += new System.EventHandler(this._buttonJoin_Click);
			// 
			// _buttonCancel
			// 
			this._buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._buttonCancel.Location = new System.Drawing.Point(302, 211);
			this._buttonCancel.Name = "_buttonCancel";
			this._buttonCancel.Size = new System.Drawing.Size(75, 23);
			this._buttonCancel.TabIndex = 4;
			this._buttonCancel.Text = "Cancel";
			this._buttonCancel.UseVisualStyleBackColor = true;
			this._buttonCancel.Click += new System.EventHandler(this._buttonCancel_Click);
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.BackColor = System.Drawing.SystemColors.Control;
			this.textBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxDescription.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBoxDescription.Location = new System.Drawing.Point(12, 6);
			this.textBoxDescription.Multiline = true;
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.ReadOnly = true;
			this.textBoxDescription.Size = new System.Drawing.Size(365, 78);
			this.textBoxDescription.TabIndex = 9;
			this.textBoxDescription.TabStop = false;
			this.textBoxDescription.Text = "If both of these contacts are for the same person, you can join them together.";
			// 
			// _checkBoxPrime
			// 
			this._checkBoxPrime.AutoSize = true;
			this._checkBoxPrime.Checked = true;
			this._checkBoxPrime.CheckState = System.Windows.Forms.CheckState.Checked;
			this._checkBoxPrime.Location = new System.Drawing.Point(162, 168);
			this._checkBoxPrime.Name = "_checkBoxPrime";
			this._checkBoxPrime.Size = new System.Drawing.Size(15, 14);
			this._checkBoxPrime.TabIndex = 10;
			this._checkBoxPrime.UseVisualStyleBackColor = true;
			// 
			// _labelPrime
			// 
			this._labelPrime.Location = new System.Drawing.Point(12, 168);
			this._labelPrime.Name = "_labelPrime";
			this._labelPrime.Size = new System.Drawing.Size(144, 14);
			this._labelPrime.TabIndex = 11;
			this._labelPrime.Text = "Prime Contact:";
			this._labelPrime.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// AssociateContactsForm
			// 
			this.AcceptButton = this._buttonJoin;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._buttonCancel;
			this.ClientSize = new System.Drawing.Size(385, 242);
			this.ControlBox = false;
			this.Controls.Add(this._labelPrime);
			this.Controls.Add(this._checkBoxPrime);
			this.Controls.Add(this._buttonCancel);
			this.Controls.Add(this._buttonJoin);
			this.Controls.Add(this._textBoxAlias);
			this.Controls.Add(this._textBoxLastName);
			this.Controls.Add(this._labelAlias);
			this.Controls.Add(this._labelLastName);
			this.Controls.Add(this._labelFirstName);
			this.Controls.Add(this._textBoxFirstName);
			this.Controls.Add(this.textBoxDescription);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "AssociateContactsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Associate contacts";
			this.Load += new System.EventHandler(this.AssociateContactsForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox _textBoxFirstName;
		private System.Windows.Forms.Label _labelFirstName;
		private System.Windows.Forms.Label _labelLastName;
		private System.Windows.Forms.Label _labelAlias;
		private System.Windows.Forms.TextBox _textBoxLastName;
		private System.Windows.Forms.TextBox _textBoxAlias;
		private System.Windows.Forms.Button _buttonJoin;
		private System.Windows.Forms.Button _buttonCancel;
		private System.Windows.Forms.TextBox textBoxDescription;
		private System.Windows.Forms.CheckBox _checkBoxPrime;
		private System.Windows.Forms.Label _labelPrime;
	}
}
