namespace ZentaTor.BriraTia.UI.Forms
{
	partial class SlidingNotificationForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnClose = new System.Windows.Forms.Button();
			this._timeoutTimer = new System.Windows.Forms.Timer( this.components );
			this._animTimer = new System.Windows.Forms.Timer( this.components );
			this._fadeTimer = new System.Windows.Forms.Timer( this.components );
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnClose.FlatAppearance.BorderSize = 0;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Location = new System.Drawing.Point( 218, 6 );
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size( 16, 16 );
			this.btnClose.TabIndex = 0;
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler( this.btnClose_Click );
			// 
			// SlidingNotificationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size( 240, 110 );
			this.ControlBox = false;
			this.Controls.Add( this.btnClose );
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SlidingNotificationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Slider";
			this.MouseClick += new System.Windows.Forms.MouseEventHandler( this.Slider_MouseClick );
			this.ResumeLayout( false );

			this._animTimer.Tick += new System.EventHandler( this._animTimer_Tick );
			this._animTimer.Interval = 10;
		}

		#endregion

		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Timer _timeoutTimer;
		private System.Windows.Forms.Timer _animTimer;
		private System.Windows.Forms.Timer _fadeTimer;

	}
}
