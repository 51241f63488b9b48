namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
	partial class RenameContactAssociationForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._textBoxFirstName = new System.Windows.Forms.TextBox();
			this._labelFirstName = new System.Windows.Forms.Label();
			this._labelLastName = new System.Windows.Forms.Label();
			this._labelAlias = new System.Windows.Forms.Label();
			this._textBoxLastName = new System.Windows.Forms.TextBox();
			this._textBoxAlias = new System.Windows.Forms.TextBox();
			this._buttonRename = new System.Windows.Forms.Button();
			this._buttonCancel = new System.Windows.Forms.Button();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _textBoxFirstName
			// 
			this._textBoxFirstName.Location = new System.Drawing.Point( 162, 64 );
			this._textBoxFirstName.Name = "_textBoxFirstName";
			this._textBoxFirstName.Size = new System.Drawing.Size( 125, 20 );
			this._textBoxFirstName.TabIndex = 0;
			// 
			// _labelFirstName
			// 
			this._labelFirstName.AutoSize = true;
			this._labelFirstName.Location = new System.Drawing.Point( 86, 67 );
			this._labelFirstName.Name = "_labelFirstName";
			this._labelFirstName.Size = new System.Drawing.Size( 58, 13 );
			this._labelFirstName.TabIndex = 1;
			this._labelFirstName.Text = "First name:";
			// 
			// _labelLastName
			// 
			this._labelLastName.AutoSize = true;
			this._labelLastName.Location = new System.Drawing.Point( 86, 93 );
			this._labelLastName.Name = "_labelLastName";
			this._labelLastName.Size = new System.Drawing.Size( 59, 13 );
			this._labelLastName.TabIndex = 3;
			this._labelLastName.Text = "Last name:";
			// 
			// _labelAlias
			// 
			this._labelAlias.AutoSize = true;
			this._labelAlias.Location = new System.Drawing.Point( 86, 119 );
			this._labelAlias.Name = "_labelAlias";
			this._labelAlias.Size = new System.Drawing.Size( 32, 13 );
			this._labelAlias.TabIndex = 4;
			this._labelAlias.Text = "Alias:";
			// 
			// _textBoxLastName
			// 
			this._textBoxLastName.Location = new System.Drawing.Point( 162, 90 );
			this._textBoxLastName.Name = "_textBoxLastName";
			this._textBoxLastName.Size = new System.Drawing.Size( 125, 20 );
			this._textBoxLastName.TabIndex = 1;
			// 
			// _textBoxAlias
			// 
			this._textBoxAlias.Location = new System.Drawing.Point( 162, 116 );
			this._textBoxAlias.Name = "_textBoxAlias";
			this._textBoxAlias.Size = new System.Drawing.Size( 125, 20 );
			this._textBoxAlias.TabIndex = 2;
			// 
			// _buttonRename
			// 
			this._buttonRename.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this._buttonRename.Location = new System.Drawing.Point( 212, 172 );
			this._buttonRename.Name = "_buttonRename";
			this._buttonRename.Size = new System.Drawing.Size( 75, 23 );
			this._buttonRename.TabIndex = 3;
			this._buttonRename.Text = "Rename";
			this._buttonRename.UseVisualStyleBackColor = true;
			this._buttonRename.Click += new System.EventHandler( this._buttonJoin_Click );
			// 
			// _buttonCancel
			// 
			this._buttonCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._buttonCancel.Location = new System.Drawing.Point( 302, 172 );
			this._buttonCancel.Name = "_buttonCancel";
			this._buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this._buttonCancel.TabIndex = 4;
			this._buttonCancel.Text = "Cancel";
			this._buttonCancel.UseVisualStyleBackColor = true;
			this._buttonCancel.Click += new System.EventHandler( this._buttonCancel_Click );
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.BackColor = System.Drawing.SystemColors.Control;
			this.textBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxDescription.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBoxDescription.Location = new System.Drawing.Point( 12, 12 );
			this.textBoxDescription.Multiline = true;
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.ReadOnly = true;
			this.textBoxDescription.Size = new System.Drawing.Size( 365, 46 );
			this.textBoxDescription.TabIndex = 9;
			this.textBoxDescription.TabStop = false;
			this.textBoxDescription.Text = "Specify the name of the contact \"{0}\". If you wish the contact to displayed under" +
				" a nickname then enter an alias as well.\r\n";
			// 
			// RenameContactAssociationForm
			// 
			this.AcceptButton = this._buttonRename;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._buttonCancel;
			this.ClientSize = new System.Drawing.Size( 389, 206 );
			this.ControlBox = false;
			this.Controls.Add( this._buttonCancel );
			this.Controls.Add( this._buttonRename );
			this.Controls.Add( this._textBoxAlias );
			this.Controls.Add( this._textBoxLastName );
			this.Controls.Add( this._labelAlias );
			this.Controls.Add( this._labelLastName );
			this.Controls.Add( this._labelFirstName );
			this.Controls.Add( this._textBoxFirstName );
			this.Controls.Add( this.textBoxDescription );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "RenameContactAssociationForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Rename this amalgamation of contacts";
			this.Load += new System.EventHandler( this.AssociateContactsForm_Load );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TextBox _textBoxFirstName;
		private System.Windows.Forms.Label _labelFirstName;
		private System.Windows.Forms.Label _labelLastName;
		private System.Windows.Forms.Label _labelAlias;
		private System.Windows.Forms.TextBox _textBoxLastName;
		private System.Windows.Forms.TextBox _textBoxAlias;
		private System.Windows.Forms.Button _buttonRename;
		private System.Windows.Forms.Button _buttonCancel;
		private System.Windows.Forms.TextBox textBoxDescription;
	}
}
