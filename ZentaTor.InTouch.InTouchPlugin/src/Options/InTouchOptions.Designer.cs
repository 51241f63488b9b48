using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Utils = ZentaTor.BriraTia.Utils;
using Microsoft.Win32;
using ZentaTor.BriraTia;
using ZentaTor.BriraTia.LogUtils;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.ComponentModel;

namespace ZentaTor.InTouch.InTouchPlugin.Options
{
	[ProgId("OutlookConfigPages.PropertyPage1"), Guid("8C500A41-E9B0-46E9-B1DF-16E87AFE2B3A")]
	public class InTouchOptions : ADXOlPropertyPage
	{
		#region Private and ilnernal Variables

		private bool _suspend;
		internal ComboBox cbxExtension;
		internal Label lblExtension;
		internal Label lblSMSUser;
		internal MaskedTextBox txtSMSPassword;
		internal TextBox txtSMSUsername;
		internal Button btnSMSAdvanced;
		internal Label lblSMSPass;
		internal Panel pnlHTTPSMS;
		internal Panel pnlLANCTE;
		internal Label lblHTTPSMSDesc;
		internal Label lblLANCTEDesc;
		internal Label lblLANCTEOpts;
		internal Label lblHTTPSMSOpts;
		private PictureBox iconHTTPSMS;
		private PictureBox iconLANCTE;
		internal Line lneLANCTE;
		internal Line lneHTTPSMS;
		internal Line lneLang;
		internal Label lblGeneralOpts;
		internal Panel pnlLanguage;
		internal Label lblLang;
		internal ComboBox cbxLang;
		internal TextBox txtReplyEmail;
		internal Label lblReplyEmail;
		internal Label lblReplyMobile;
		internal TextBox txtReplyMobile;
		internal Label lblVMNumber;
        internal BriraTia.UI.Controls.PhoneNumberTextBox txtVMNumber;
		internal Button btnForwardTargets;
		internal RadioButton rbMobile;
		internal RadioButton rbEmail;
		internal Label lblReplyTo;
        internal CheckBox chkExtended;
        internal Line lneIntraCompany;
        internal Label lblIntraCompanyOpts;
        internal Panel pnlIntraCompany;
        internal BriraTia.UI.Controls.PhoneNumberTextBox txtIntraCompanyPrefix;
        internal CheckBox chkEnableIntraCompanyDialling;
        internal Label lblIntraCompanyNumberLength;
        internal Label lblIntraCompanyPrefix;
        internal NumericUpDown numIntraCompanyNumberLength;
        internal ErrorProvider intraCompanyPrefixErrorProvider;
        internal ErrorProvider intraCompanyLengthErrorProvider;
        private IContainer components;
		#endregion

		#region ComboBoxValue handling for Change Events
		private string _cbxLangValue;
		private int _numIntraCompanyLengthValue;
        private string _txtIntraCompanyPrefixValue;
		private string cbxLangValue
		{
			set
			{
				if(value != _cbxLangValue)
				{
					_cbxLangValue = cbxLang.Text;
					_RaiseStatusChange();
				}
			}
		}
		private int numIntraCompanyLengthValue
        {
		    set
			{
                if (value != _numIntraCompanyLengthValue)
				{
                    _numIntraCompanyLengthValue = (int)numIntraCompanyNumberLength.Value;
					_RaiseStatusChange();
				}
			}
        }
        private string txtIntraCompanyPrefixValue
		{
			set
			{                
                if (value != _txtIntraCompanyPrefixValue)
			    {
                    _txtIntraCompanyPrefixValue = txtIntraCompanyPrefix.Text;
				    _RaiseStatusChange();
			    }
		    }
		}
		#endregion

		#region Private methods

		//social things might be necessary later
		private void chkLANCTE_CheckedChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void chkSkype_CheckedChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void chkMSN_CheckedChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void cbxExtensions_SelectedIndexChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void _TextBoxTextChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}
        
     	private void cbxLang_SelectedIndexChanged(object sender, EventArgs e)
		{            
			if(_suspend)
			{
				_cbxLangValue = cbxLang.Text;
			}
			else
			{
				cbxLangValue = cbxLang.Text;
			}
		}

		private void txtReplyEmail_TextChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void txtReplyMobile_TextChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void txtVMNumber_TextChanged(object sender, EventArgs e)
		{	
			_RaiseStatusChange();
		}

		private void _RaiseStatusChange()
		{
			if(!_suspend)
			{
				this.OnStatusChange();
			}
		}

		private void _CheckedChangedHandler(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

		private void _ExtendedLoggingChanged(object sender, EventArgs e)
		{
			_RaiseStatusChange();
		}

        private void txtIntraCompanyPrefix_TextChanged(object sender, EventArgs e)
		{
			if(_suspend)
			{
                _txtIntraCompanyPrefixValue = txtIntraCompanyPrefix.Text;
			}
            else
			{             
                txtIntraCompanyPrefixValue = txtIntraCompanyPrefix.Text;              
			}
		}

	    private void numIntraCompanyNumberLength_ValueChanged(object sender, EventArgs e)
        {
			if(_suspend)
			{
                _numIntraCompanyLengthValue = (int)numIntraCompanyNumberLength.Value;
			}
			else
			{
			    //We need these lines to make the CheckBox update the registry
			    this.ActiveControl=chkExtended;
			    this.ActiveControl=numIntraCompanyNumberLength;

				numIntraCompanyLengthValue = (int)numIntraCompanyNumberLength.Value;     
			}
		}

        private void chkEnableIntraCompanyDialling_CheckedChanged(object sender, EventArgs e)
        {
             _RaiseStatusChange();
        }

	    internal bool Suspend
        {
            set { _suspend = (value); }
            get { return _suspend; }
        }
		#endregion

		#region Field clearing and enabling/disabling handling

	    private void _TextBoxOnEnter(object sender, EventArgs e)
		{
			// HACK: just select the whole text in the textbox when 
			// the user focuses it. Much easier than prepending a "+"
			// to the phone number without using a masked textbox.
		    var box = sender as TextBox;
		    if (box != null) box.SelectAll();

		    var maskedTextBox = sender as MaskedTextBox;
		    if (maskedTextBox != null) maskedTextBox.SelectAll();
		}

		#endregion

        #region UserControl Events
        //Dirty-hack for Vista OS
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                if (VisualStyleInformation.IsSupportedByOS == true && VisualStyleInformation.IsEnabledByUser == true)
                {
                    if (Application.VisualStyleState != System.Windows.Forms.VisualStyles.VisualStyleState.NoneEnabled)
                    {
                        try
                        {
                            Graphics g = e.Graphics;
                            Rectangle rect = new Rectangle(this.Top, this.Left, this.Width, this.Height + 34);
                            VisualStyleRenderer vsr = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                            vsr.DrawBackground(g, rect);
                        }
                        catch (InvalidOperationException ioe)
                        {                           
                            ioe.ToString();
                            base.OnPaintBackground(e);
                        }
                    }
                    else
                    {
                        base.OnPaintBackground(e);
                    }
                }
                else
                {
                    base.OnPaintBackground(e);
                }
            }
            catch (Exception ex)
            {
                InTouchApplicationLog.WriteEntry("Unhandled Exception in InTouchOptions: \n" + ex, LogDetailLevel.Minimal, InTouchLogCategory.EventSink, InTouchEventIdOperation.StartUp, EventLogEntryType.Error);
            }
        }
        #endregion

		#region Form Designer generated code

		public InTouchOptions()
		{
			InitializeComponent();

			InTouchSystemPresenter.Instance.PropertyPageCreated(this);
		}

		// NOTE: The following procedure is required by the Win Form Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		/// 
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InTouchOptions));
			this.lneLANCTE = new ZentaTor.InTouch.InTouchPlugin.Options.Line();
			this.lblLANCTEOpts = new System.Windows.Forms.Label();
			this.lneHTTPSMS = new ZentaTor.InTouch.InTouchPlugin.Options.Line();
			this.lblHTTPSMSOpts = new System.Windows.Forms.Label();
			this.lneLang = new ZentaTor.InTouch.InTouchPlugin.Options.Line();
			this.lblGeneralOpts = new System.Windows.Forms.Label();
            this.lneIntraCompany = new ZentaTor.InTouch.InTouchPlugin.Options.Line();
            this.lblIntraCompanyOpts = new System.Windows.Forms.Label();
			this.cbxExtension = new System.Windows.Forms.ComboBox();
			this.lblExtension = new System.Windows.Forms.Label();
			this.txtSMSUsername = new System.Windows.Forms.TextBox();
			this.txtSMSPassword = new System.Windows.Forms.MaskedTextBox();
			this.lblSMSUser = new System.Windows.Forms.Label();
			this.lblSMSPass = new System.Windows.Forms.Label();
			this.btnSMSAdvanced = new System.Windows.Forms.Button();
			System.Windows.Forms.Panel pnlHTTPSMSHeader = new System.Windows.Forms.Panel();
			this.pnlHTTPSMS = new System.Windows.Forms.Panel();
			this.lblReplyTo = new System.Windows.Forms.Label();
			this.rbMobile = new System.Windows.Forms.RadioButton();
			this.rbEmail = new System.Windows.Forms.RadioButton();
			this.lblReplyMobile = new System.Windows.Forms.Label();
			this.txtReplyMobile = new System.Windows.Forms.TextBox();
			this.lblReplyEmail = new System.Windows.Forms.Label();
			this.txtReplyEmail = new System.Windows.Forms.TextBox();
			this.iconHTTPSMS = new System.Windows.Forms.PictureBox();
			this.lblHTTPSMSDesc = new System.Windows.Forms.Label();
			System.Windows.Forms.Panel pnlLANCTEHeader = new System.Windows.Forms.Panel();
			this.pnlLANCTE = new System.Windows.Forms.Panel();
			this.txtVMNumber = new ZentaTor.BriraTia.UI.Controls.PhoneNumberTextBox();
			this.btnForwardTargets = new System.Windows.Forms.Button();
			this.lblVMNumber = new System.Windows.Forms.Label();
			this.iconLANCTE = new System.Windows.Forms.PictureBox();
			this.lblLANCTEDesc = new System.Windows.Forms.Label();
			System.Windows.Forms.Panel pnlLanguageHeader = new System.Windows.Forms.Panel();
			this.pnlLanguage = new System.Windows.Forms.Panel();
			this.chkExtended = new System.Windows.Forms.CheckBox();
			this.cbxLang = new System.Windows.Forms.ComboBox();
			this.lblLang = new System.Windows.Forms.Label();
            System.Windows.Forms.Panel pnlIntraCompanyHeader = new System.Windows.Forms.Panel();
            this.pnlIntraCompany = new System.Windows.Forms.Panel();
            this.chkEnableIntraCompanyDialling = new System.Windows.Forms.CheckBox();
            this.numIntraCompanyNumberLength = new System.Windows.Forms.NumericUpDown();
            this.txtIntraCompanyPrefix = new ZentaTor.BriraTia.UI.Controls.PhoneNumberTextBox();
            this.lblIntraCompanyPrefix = new System.Windows.Forms.Label();
            this.lblIntraCompanyNumberLength = new System.Windows.Forms.Label();
            this.intraCompanyPrefixErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.intraCompanyLengthErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
		    pnlLANCTEHeader.SuspendLayout();
			pnlHTTPSMSHeader.SuspendLayout();
			pnlLanguageHeader.SuspendLayout();
            pnlIntraCompanyHeader.SuspendLayout();
			this.pnlHTTPSMS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.iconHTTPSMS)).BeginInit();
			this.pnlLANCTE.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.iconLANCTE)).BeginInit();
			this.pnlLanguage.SuspendLayout();
            this.pnlIntraCompany.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numIntraCompanyNumberLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.intraCompanyPrefixErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.intraCompanyLengthErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlLANCTEHeader
			// 
			pnlLANCTEHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			pnlLANCTEHeader.Controls.Add(this.lneLANCTE);
			pnlLANCTEHeader.Controls.Add(this.lblLANCTEOpts);
			pnlLANCTEHeader.Location = new System.Drawing.Point(10, 50);
			pnlLANCTEHeader.Name = "pnlLANCTEHeader";
			pnlLANCTEHeader.Size = new System.Drawing.Size(389, 17);
			pnlLANCTEHeader.TabIndex = 19;
			// 
			// lneLANCTE
			// 
			this.lneLANCTE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lneLANCTE.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.lneLANCTE.Location = new System.Drawing.Point(47, 6);
			this.lneLANCTE.MaximumSize = new System.Drawing.Size(1000, 1);
			this.lneLANCTE.MinimumSize = new System.Drawing.Size(10, 1);
			this.lneLANCTE.Name = "lneLANCTE";
			this.lneLANCTE.Size = new System.Drawing.Size(338, 1);
			this.lneLANCTE.TabIndex = 17;
			this.lneLANCTE.TabStop = false;
			// 
			// lblLANCTEOpts
			// 
			this.lblLANCTEOpts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblLANCTEOpts.AutoSize = true;
			this.lblLANCTEOpts.Location = new System.Drawing.Point(-2, 1);
			this.lblLANCTEOpts.Name = "lblLANCTEOpts";
			this.lblLANCTEOpts.Size = new System.Drawing.Size(49, 13);
			this.lblLANCTEOpts.TabIndex = 16;
			this.lblLANCTEOpts.Text = "LANCTE";
			// 
			// pnlHTTPSMSHeader
			// 
			pnlHTTPSMSHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			pnlHTTPSMSHeader.Controls.Add(this.lneHTTPSMS);
			pnlHTTPSMSHeader.Controls.Add(this.lblHTTPSMSOpts);
			pnlHTTPSMSHeader.Location = new System.Drawing.Point(10, 287);
			pnlHTTPSMSHeader.Name = "pnlHTTPSMSHeader";
			pnlHTTPSMSHeader.Size = new System.Drawing.Size(389, 17);
			pnlHTTPSMSHeader.TabIndex = 20;
			pnlHTTPSMSHeader.Visible = false;
			// 
			// lneHTTPSMS
			// 
			this.lneHTTPSMS.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lneHTTPSMS.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.lneHTTPSMS.Location = new System.Drawing.Point(62, 6);
			this.lneHTTPSMS.MaximumSize = new System.Drawing.Size(1000, 1);
			this.lneHTTPSMS.MinimumSize = new System.Drawing.Size(10, 1);
			this.lneHTTPSMS.Name = "lneHTTPSMS";
			this.lneHTTPSMS.Size = new System.Drawing.Size(323, 1);
			this.lneHTTPSMS.TabIndex = 17;
			this.lneHTTPSMS.TabStop = false;
			// 
			// lblHTTPSMSOpts
			// 
			this.lblHTTPSMSOpts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblHTTPSMSOpts.AutoSize = true;
			this.lblHTTPSMSOpts.Location = new System.Drawing.Point(-2, 1);
			this.lblHTTPSMSOpts.Name = "lblHTTPSMSOpts";
			this.lblHTTPSMSOpts.Size = new System.Drawing.Size(62, 13);
			this.lblHTTPSMSOpts.TabIndex = 16;
			this.lblHTTPSMSOpts.Text = "HTTP SMS";
			// 
			// pnlLanguageHeader
			// 
			pnlLanguageHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			pnlLanguageHeader.Controls.Add(this.lneLang);
			pnlLanguageHeader.Controls.Add(this.lblGeneralOpts);
			pnlLanguageHeader.Location = new System.Drawing.Point(10, 3);
			pnlLanguageHeader.Name = "pnlLanguageHeader";
			pnlLanguageHeader.Size = new System.Drawing.Size(389, 18);
			pnlLanguageHeader.TabIndex = 21;
			// 
			// lneLang
			// 
			this.lneLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lneLang.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.lneLang.Location = new System.Drawing.Point(46, 7);
			this.lneLang.MaximumSize = new System.Drawing.Size(1000, 1);
			this.lneLang.MinimumSize = new System.Drawing.Size(10, 1);
			this.lneLang.Name = "lneLang";
			this.lneLang.Size = new System.Drawing.Size(339, 1);
			this.lneLang.TabIndex = 17;
			this.lneLang.TabStop = false;
			// 
			// lblGeneralOpts
			// 
			this.lblGeneralOpts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGeneralOpts.AutoSize = true;
			this.lblGeneralOpts.Location = new System.Drawing.Point(-2, 2);
			this.lblGeneralOpts.Name = "lblGeneralOpts";
			this.lblGeneralOpts.Size = new System.Drawing.Size(44, 13);
			this.lblGeneralOpts.TabIndex = 16;
			this.lblGeneralOpts.Text = "General";
			// 
            // pnlIntraCompanyHeader
            // 
            pnlIntraCompanyHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            pnlIntraCompanyHeader.Controls.Add(this.lneIntraCompany);
            pnlIntraCompanyHeader.Controls.Add(this.lblIntraCompanyOpts);
            pnlIntraCompanyHeader.Location = new System.Drawing.Point(10, 171);
            pnlIntraCompanyHeader.Name = "panel1";
            pnlIntraCompanyHeader.Size = new System.Drawing.Size(389, 17);
            pnlIntraCompanyHeader.TabIndex = 24;
            // 
            // lneIntraCompany
            // 
            this.lneIntraCompany.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lneIntraCompany.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lneIntraCompany.Location = new System.Drawing.Point(110, 6);
            this.lneIntraCompany.MaximumSize = new System.Drawing.Size(1000, 1);
            this.lneIntraCompany.MinimumSize = new System.Drawing.Size(10, 1);
            this.lneIntraCompany.Name = "lneIntraCompany";
            this.lneIntraCompany.Size = new System.Drawing.Size(275, 1);
            this.lneIntraCompany.TabIndex = 17;
            this.lneIntraCompany.TabStop = false;
            // 
            // lblIntraCompanyOpts
            // 
            this.lblIntraCompanyOpts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblIntraCompanyOpts.AutoSize = true;
            this.lblIntraCompanyOpts.Location = new System.Drawing.Point(-2, 1);
            this.lblIntraCompanyOpts.Name = "lblIntraCompanyOpts";
            this.lblIntraCompanyOpts.Size = new System.Drawing.Size(110, 13);
            this.lblIntraCompanyOpts.TabIndex = 16;
            this.lblIntraCompanyOpts.Text = "Intra-Company dialling";
            // 
			// cbxExtension
			// 
			this.cbxExtension.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxExtension.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxExtension.Enabled = false;
			this.cbxExtension.FormattingEnabled = true;
			this.cbxExtension.Location = new System.Drawing.Point(262, 20);
			this.cbxExtension.Name = "cbxExtension";
			this.cbxExtension.Size = new System.Drawing.Size(106, 21);
			this.cbxExtension.TabIndex = 0;
			this.cbxExtension.SelectedIndexChanged += new System.EventHandler(this.cbxExtensions_SelectedIndexChanged);
			// 
			// lblExtension
			// 
			this.lblExtension.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblExtension.Location = new System.Drawing.Point(46, 23);
			this.lblExtension.Name = "lblExtension";
			this.lblExtension.Size = new System.Drawing.Size(210, 13);
			this.lblExtension.TabIndex = 1;
			this.lblExtension.Text = "Extension:";
			this.lblExtension.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtSMSUsername
			// 
			this.txtSMSUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtSMSUsername.Location = new System.Drawing.Point(264, 21);
			this.txtSMSUsername.Name = "txtSMSUsername";
			this.txtSMSUsername.Size = new System.Drawing.Size(120, 20);
			this.txtSMSUsername.TabIndex = 0;
			this.txtSMSUsername.TextChanged += new System.EventHandler(this._TextBoxTextChanged);
			// 
			// txtSMSPassword
			// 
			this.txtSMSPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtSMSPassword.Location = new System.Drawing.Point(264, 47);
			this.txtSMSPassword.Name = "txtSMSPassword";
			this.txtSMSPassword.Size = new System.Drawing.Size(120, 20);
			this.txtSMSPassword.TabIndex = 1;
			this.txtSMSPassword.UseSystemPasswordChar = true;
			this.txtSMSPassword.Enter += new System.EventHandler(this._TextBoxOnEnter);
			this.txtSMSPassword.TextChanged += new System.EventHandler(this._TextBoxTextChanged);
			// 
			// lblSMSUser
			// 
			this.lblSMSUser.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblSMSUser.Location = new System.Drawing.Point(43, 24);
			this.lblSMSUser.Name = "lblSMSUser";
			this.lblSMSUser.Size = new System.Drawing.Size(215, 13);
			this.lblSMSUser.TabIndex = 2;
			this.lblSMSUser.Text = "Username:";
			this.lblSMSUser.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblSMSPass
			// 
			this.lblSMSPass.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblSMSPass.Location = new System.Drawing.Point(43, 50);
			this.lblSMSPass.Name = "lblSMSPass";
			this.lblSMSPass.Size = new System.Drawing.Size(215, 13);
			this.lblSMSPass.TabIndex = 3;
			this.lblSMSPass.Text = "Password:";
			this.lblSMSPass.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnSMSAdvanced
			// 
			this.btnSMSAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSMSAdvanced.Enabled = false;
			this.btnSMSAdvanced.Location = new System.Drawing.Point(232, 143);
			this.btnSMSAdvanced.Name = "btnSMSAdvanced";
			this.btnSMSAdvanced.Size = new System.Drawing.Size(121, 23);
			this.btnSMSAdvanced.TabIndex = 4;
			this.btnSMSAdvanced.Text = "Advanced Options";
			this.btnSMSAdvanced.UseVisualStyleBackColor = true;
			// 
			// pnlHTTPSMS
			// 
			this.pnlHTTPSMS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlHTTPSMS.Controls.Add(this.lblReplyTo);
			this.pnlHTTPSMS.Controls.Add(this.rbMobile);
			this.pnlHTTPSMS.Controls.Add(this.rbEmail);
			this.pnlHTTPSMS.Controls.Add(this.lblReplyMobile);
			this.pnlHTTPSMS.Controls.Add(this.txtReplyMobile);
			this.pnlHTTPSMS.Controls.Add(this.lblReplyEmail);
			this.pnlHTTPSMS.Controls.Add(this.txtReplyEmail);
			this.pnlHTTPSMS.Controls.Add(this.iconHTTPSMS);
			this.pnlHTTPSMS.Controls.Add(this.lblHTTPSMSDesc);
			this.pnlHTTPSMS.Controls.Add(this.txtSMSUsername);
			this.pnlHTTPSMS.Controls.Add(this.btnSMSAdvanced);
			this.pnlHTTPSMS.Controls.Add(this.txtSMSPassword);
			this.pnlHTTPSMS.Controls.Add(this.lblSMSPass);
			this.pnlHTTPSMS.Controls.Add(this.lblSMSUser);
			this.pnlHTTPSMS.Location = new System.Drawing.Point(10, 304);
			this.pnlHTTPSMS.Name = "pnlHTTPSMS";
			this.pnlHTTPSMS.Size = new System.Drawing.Size(389, 172);
			this.pnlHTTPSMS.TabIndex = 3;
			this.pnlHTTPSMS.Visible = false;
			// 
			// lblReplyTo
			// 
			this.lblReplyTo.AutoSize = true;
			this.lblReplyTo.Location = new System.Drawing.Point(203, 123);
			this.lblReplyTo.Name = "lblReplyTo";
			this.lblReplyTo.Size = new System.Drawing.Size(53, 13);
			this.lblReplyTo.TabIndex = 30;
			this.lblReplyTo.Text = "Reply To:";
			// 
			// rbMobile
			// 
			this.rbMobile.AutoSize = true;
			this.rbMobile.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.rbMobile.Location = new System.Drawing.Point(262, 121);
			this.rbMobile.Name = "rbMobile";
			this.rbMobile.Size = new System.Drawing.Size(56, 17);
			this.rbMobile.TabIndex = 29;
			this.rbMobile.TabStop = true;
			this.rbMobile.Text = "Mobile";
			this.rbMobile.UseVisualStyleBackColor = true;
			this.rbMobile.CheckedChanged += new System.EventHandler(this._CheckedChangedHandler);
			// 
			// rbEmail
			// 
			this.rbEmail.AutoSize = true;
			this.rbEmail.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.rbEmail.Location = new System.Drawing.Point(331, 121);
			this.rbEmail.Name = "rbEmail";
			this.rbEmail.Size = new System.Drawing.Size(50, 17);
			this.rbEmail.TabIndex = 28;
			this.rbEmail.TabStop = true;
			this.rbEmail.Text = "Email";
			this.rbEmail.UseVisualStyleBackColor = true;
			// 
			// lblReplyMobile
			// 
			this.lblReplyMobile.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblReplyMobile.Location = new System.Drawing.Point(43, 101);
			this.lblReplyMobile.Name = "lblReplyMobile";
			this.lblReplyMobile.Size = new System.Drawing.Size(215, 13);
			this.lblReplyMobile.TabIndex = 27;
			this.lblReplyMobile.Text = "Reply Mobile:";
			this.lblReplyMobile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtReplyMobile
			// 
			this.txtReplyMobile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtReplyMobile.Location = new System.Drawing.Point(264, 98);
			this.txtReplyMobile.Name = "txtReplyMobile";
			this.txtReplyMobile.Size = new System.Drawing.Size(120, 20);
			this.txtReplyMobile.TabIndex = 26;
			this.txtReplyMobile.TextChanged += new System.EventHandler(this.txtReplyMobile_TextChanged);
			// 
			// lblReplyEmail
			// 
			this.lblReplyEmail.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblReplyEmail.Location = new System.Drawing.Point(43, 76);
			this.lblReplyEmail.Name = "lblReplyEmail";
			this.lblReplyEmail.Size = new System.Drawing.Size(215, 13);
			this.lblReplyEmail.TabIndex = 25;
			this.lblReplyEmail.Text = "Reply Email:";
			this.lblReplyEmail.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtReplyEmail
			// 
			this.txtReplyEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtReplyEmail.Location = new System.Drawing.Point(264, 73);
			this.txtReplyEmail.Name = "txtReplyEmail";
			this.txtReplyEmail.Size = new System.Drawing.Size(120, 20);
			this.txtReplyEmail.TabIndex = 24;
			this.txtReplyEmail.TextChanged += new System.EventHandler(this.txtReplyEmail_TextChanged);
			// 
			// iconHTTPSMS
			// 
			this.iconHTTPSMS.Image = ((System.Drawing.Image)(resources.GetObject("iconHTTPSMS.Image")));
			this.iconHTTPSMS.Location = new System.Drawing.Point(3, 1);
			this.iconHTTPSMS.Name = "iconHTTPSMS";
			this.iconHTTPSMS.Size = new System.Drawing.Size(32, 32);
			this.iconHTTPSMS.TabIndex = 23;
			this.iconHTTPSMS.TabStop = false;
			// 
			// lblHTTPSMSDesc
			// 
			this.lblHTTPSMSDesc.AutoSize = true;
			this.lblHTTPSMSDesc.Location = new System.Drawing.Point(72, 3);
			this.lblHTTPSMSDesc.Name = "lblHTTPSMSDesc";
			this.lblHTTPSMSDesc.Size = new System.Drawing.Size(188, 13);
			this.lblHTTPSMSDesc.TabIndex = 5;
			this.lblHTTPSMSDesc.Text = "Set the options for HTTP SMS service";
			// 
			// pnlLANCTE
			// 
			this.pnlLANCTE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlLANCTE.Controls.Add(this.cbxExtension);
			this.pnlLANCTE.Controls.Add(this.txtVMNumber);
			this.pnlLANCTE.Controls.Add(this.btnForwardTargets);
			this.pnlLANCTE.Controls.Add(this.lblVMNumber);
			this.pnlLANCTE.Controls.Add(this.iconLANCTE);
			this.pnlLANCTE.Controls.Add(this.lblLANCTEDesc);
			this.pnlLANCTE.Controls.Add(this.lblExtension);
			this.pnlLANCTE.Location = new System.Drawing.Point(10, 66);
			this.pnlLANCTE.Name = "pnlLANCTE";
			this.pnlLANCTE.Size = new System.Drawing.Size(389, 99);
			this.pnlLANCTE.TabIndex = 1;
			// 
			// txtVMNumber
			// 
            this.txtVMNumber.AllowNonNumerics = false;
            this.txtVMNumber.AllowSpaces = false;
			this.txtVMNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));            
            this.txtVMNumber.DisplayedInOutlookMainWindow = false;
			this.txtVMNumber.Location = new System.Drawing.Point(262, 47);
			this.txtVMNumber.Name = "txtVMNumber";
			this.txtVMNumber.Size = new System.Drawing.Size(106, 20);
			this.txtVMNumber.TabIndex = 1;
			this.txtVMNumber.TextChanged += new System.EventHandler(this.txtVMNumber_TextChanged);
			// 
			// btnForwardTargets
			// 
			this.btnForwardTargets.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnForwardTargets.Location = new System.Drawing.Point(230, 73);
			this.btnForwardTargets.Name = "btnForwardTargets";
			this.btnForwardTargets.Size = new System.Drawing.Size(138, 23);
			this.btnForwardTargets.TabIndex = 2;
			this.btnForwardTargets.Text = "Set Forward Targets";
			this.btnForwardTargets.UseVisualStyleBackColor = true;
			// 
			// lblVMNumber
			// 
			this.lblVMNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblVMNumber.Location = new System.Drawing.Point(46, 50);
			this.lblVMNumber.Name = "lblVMNumber";
			this.lblVMNumber.Size = new System.Drawing.Size(210, 13);
			this.lblVMNumber.TabIndex = 24;
			this.lblVMNumber.Text = "Voicemail Number:";
			this.lblVMNumber.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// iconLANCTE
			// 
			this.iconLANCTE.Image = ((System.Drawing.Image)(resources.GetObject("iconLANCTE.Image")));
			this.iconLANCTE.Location = new System.Drawing.Point(3, 1);
			this.iconLANCTE.Name = "iconLANCTE";
			this.iconLANCTE.Size = new System.Drawing.Size(32, 32);
			this.iconLANCTE.TabIndex = 22;
			this.iconLANCTE.TabStop = false;
			// 
			// lblLANCTEDesc
			// 
			this.lblLANCTEDesc.AutoSize = true;
			this.lblLANCTEDesc.Location = new System.Drawing.Point(72, 3);
			this.lblLANCTEDesc.Name = "lblLANCTEDesc";
			this.lblLANCTEDesc.Size = new System.Drawing.Size(193, 13);
			this.lblLANCTEDesc.TabIndex = 2;
			this.lblLANCTEDesc.Text = "Set the options for the LANCTE service";
			// 
			// pnlLanguage
			// 
			this.pnlLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlLanguage.Controls.Add(this.chkExtended);
			this.pnlLanguage.Controls.Add(this.cbxLang);
			this.pnlLanguage.Controls.Add(this.lblLang);
			this.pnlLanguage.Location = new System.Drawing.Point(10, 21);
			this.pnlLanguage.Name = "pnlLanguage";
			this.pnlLanguage.Size = new System.Drawing.Size(389, 29);
			this.pnlLanguage.TabIndex = 0;
			// 
			// chkExtended
			// 
			this.chkExtended.AutoSize = true;
			this.chkExtended.Location = new System.Drawing.Point(3, 6);
			this.chkExtended.Name = "chkExtended";
			this.chkExtended.Size = new System.Drawing.Size(112, 17);
			this.chkExtended.TabIndex = 0;
			this.chkExtended.Text = "Extended Logging";
			this.chkExtended.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkExtended.UseVisualStyleBackColor = true;
			this.chkExtended.CheckedChanged += new System.EventHandler(this._ExtendedLoggingChanged);
			// 
			// cbxLang
			// 
			this.cbxLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxLang.FormattingEnabled = true;
			this.cbxLang.Location = new System.Drawing.Point(230, 4);
			this.cbxLang.Name = "cbxLang";
			this.cbxLang.Size = new System.Drawing.Size(138, 21);
			this.cbxLang.TabIndex = 1;
			this.cbxLang.SelectedIndexChanged += new System.EventHandler(this.cbxLang_SelectedIndexChanged);
			// 
			// lblLang
			// 
			this.lblLang.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblLang.Location = new System.Drawing.Point(42, 7);
			this.lblLang.Name = "lblLang";
			this.lblLang.Size = new System.Drawing.Size(184, 13);
			this.lblLang.TabIndex = 1;
			this.lblLang.Text = "Language:";
			this.lblLang.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
            // pnlIntraCompany
            // 
            this.pnlIntraCompany.Controls.Add(this.chkEnableIntraCompanyDialling);
            this.pnlIntraCompany.Controls.Add(this.numIntraCompanyNumberLength);
            this.pnlIntraCompany.Controls.Add(this.txtIntraCompanyPrefix);
            this.pnlIntraCompany.Controls.Add(this.lblIntraCompanyPrefix);
            this.pnlIntraCompany.Controls.Add(this.lblIntraCompanyNumberLength);
            this.pnlIntraCompany.Location = new System.Drawing.Point(10, 188);
            this.pnlIntraCompany.Name = "pnlIntraCompany";
            this.pnlIntraCompany.Size = new System.Drawing.Size(389, 99);
            this.pnlIntraCompany.TabIndex = 2;
            // 
            // chkEnableIntraCompanyDialling
            // 
            this.chkEnableIntraCompanyDialling.AutoSize = true;
            this.chkEnableIntraCompanyDialling.Location = new System.Drawing.Point(3, 6);
            this.chkEnableIntraCompanyDialling.Name = "chkEnableIntraCompanyDialling";
            this.chkEnableIntraCompanyDialling.Size = new System.Drawing.Size(167, 17);
            this.chkEnableIntraCompanyDialling.TabIndex = 0;
            this.chkEnableIntraCompanyDialling.Text = "Enable Intra-Company Dialling";
            this.chkEnableIntraCompanyDialling.UseVisualStyleBackColor = true;
            this.chkEnableIntraCompanyDialling.CheckedChanged += new System.EventHandler(this.chkEnableIntraCompanyDialling_CheckedChanged);
            // 
            // numIntraCompanyNumberLength
            // 
            this.numIntraCompanyNumberLength.Enabled = false;
            this.numIntraCompanyNumberLength.Location = new System.Drawing.Point(262, 34);
            this.numIntraCompanyNumberLength.Maximum = new decimal(new int[] {
            14,
            0,
            0,
            0});
            this.numIntraCompanyNumberLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numIntraCompanyNumberLength.Name = "numIntraCompanyNumberLength";
            this.numIntraCompanyNumberLength.Size = new System.Drawing.Size(106, 20);
            this.numIntraCompanyNumberLength.TabIndex = 1;
            this.numIntraCompanyNumberLength.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numIntraCompanyNumberLength.ValueChanged += new System.EventHandler(this.numIntraCompanyNumberLength_ValueChanged);
            // 
            // txtIntraCompanyPrefix
            // 
            this.txtIntraCompanyPrefix.AllowNonNumerics = false;
            this.txtIntraCompanyPrefix.AllowSpaces = false;
            this.txtIntraCompanyPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtIntraCompanyPrefix.DisplayedInOutlookMainWindow = false;
            this.txtIntraCompanyPrefix.Enabled = false;
            this.txtIntraCompanyPrefix.Location = new System.Drawing.Point(262, 59);
            this.txtIntraCompanyPrefix.Name = "txtIntraCompanyPrefix";
            this.txtIntraCompanyPrefix.Size = new System.Drawing.Size(106, 20);
            this.txtIntraCompanyPrefix.TabIndex = 2;
            this.txtIntraCompanyPrefix.TextChanged += new System.EventHandler(this.txtIntraCompanyPrefix_TextChanged);
            // 
            // lblIntraCompanyPrefix
            // 
            this.lblIntraCompanyPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblIntraCompanyPrefix.Location = new System.Drawing.Point(14, 62);
            this.lblIntraCompanyPrefix.Name = "lblIntraCompanyPrefix";
            this.lblIntraCompanyPrefix.Size = new System.Drawing.Size(242, 17);
            this.lblIntraCompanyPrefix.TabIndex = 0;
            this.lblIntraCompanyPrefix.Text = "Intra-Company dialling prefix:";
            this.lblIntraCompanyPrefix.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblIntraCompanyNumberLength
            // 
            this.lblIntraCompanyNumberLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblIntraCompanyNumberLength.Location = new System.Drawing.Point(17, 36);
            this.lblIntraCompanyNumberLength.Name = "lblIntraCompanyNumberLength";
            this.lblIntraCompanyNumberLength.Size = new System.Drawing.Size(239, 18);
            this.lblIntraCompanyNumberLength.TabIndex = 0;
            this.lblIntraCompanyNumberLength.Text = "Intra-Company number length:";
            this.lblIntraCompanyNumberLength.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // intraCompanyPrefixErrorProvider
            // 
            this.intraCompanyPrefixErrorProvider.ContainerControl = this;
            // 
            // intraCompanyLengthErrorProvider
            // 
            this.intraCompanyLengthErrorProvider.ContainerControl = this;
            // 
			// InTouchOptions
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.pnlLanguage);
			this.Controls.Add(this.pnlLANCTE);
            this.Controls.Add(this.pnlIntraCompany);
            this.Controls.Add(pnlIntraCompanyHeader);
			this.Controls.Add(pnlLanguageHeader);
			this.Controls.Add(pnlHTTPSMSHeader);
			this.Controls.Add(pnlLANCTEHeader);
			this.Controls.Add(this.pnlHTTPSMS);
			this.Name = "InTouchOptions";
			this.Size = new System.Drawing.Size(413, 358);
			pnlLANCTEHeader.ResumeLayout(false);
			pnlLANCTEHeader.PerformLayout();
			pnlHTTPSMSHeader.ResumeLayout(false);
			pnlHTTPSMSHeader.PerformLayout();
			pnlLanguageHeader.ResumeLayout(false);
			pnlLanguageHeader.PerformLayout();
            pnlIntraCompanyHeader.ResumeLayout(false);
            pnlIntraCompanyHeader.PerformLayout();
            this.pnlHTTPSMS.ResumeLayout(false);
			this.pnlHTTPSMS.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.iconHTTPSMS)).EndInit();
			this.pnlLANCTE.ResumeLayout(false);
			this.pnlLANCTE.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.iconLANCTE)).EndInit();
			this.pnlLanguage.ResumeLayout(false);
			this.pnlLanguage.PerformLayout();
            this.pnlIntraCompany.ResumeLayout(false);
            this.pnlIntraCompany.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numIntraCompanyNumberLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.intraCompanyPrefixErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.intraCompanyLengthErrorProvider)).EndInit();
			this.ResumeLayout(false);
        }

	    /// <summary>
        /// Clean up any resources being used. Is also used to remove PropertyPage from <see cref="InTouchSystemPresenter"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            try
            {
                InTouchSystemPresenter.Instance.PropertyPageDisposed();
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fix me, please: "+ex);
            }
        }

        #endregion

	}
}
