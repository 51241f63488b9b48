/*
 * Shows an about dialog whose texts are replaced at construction by strings from the current
 * language. The product line is filled from the version of a plugin assembly beside this one, or
 * from the configured version if that assembly cannot be read. The OK button closes the dialog,
 * and the Diagnostics button raises SpawnDiagnostics for whatever code subscribed.
 */
using System;
using System.Windows.Forms;
using ZentaTor.BriraTia.Conf;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    //---------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------
    #region Class AboutInTouch
    /// <summary>
    /// Summary description for AboutInTouch.
    /// </summary>
    public class AboutInTouch : Form
    {
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Raised with this dialog as sender and EventArgs.Empty. The dialog opens nothing itself,
        /// so the subscriber decides what a diagnostics request does.
        /// </summary>
        public event EventHandler SpawnDiagnostics;
        #region Required designer variable.

        /// <summary>
        /// InitializeComponent here never assigns this field, so Dispose skips it while it stays
        /// null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Constructor

        public AboutInTouch()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must follow InitializeComponent so the controls exist. The designer texts are
            // replaced here; _lang is already set by its field initializer.
            _initialiseUIStrings();
        }

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on explicit disposal; on the finalizer path
            // only the base cleanup runs.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        //-----------------------------------------------------------------------------------------
        //---------------------------------------------------------------------------------------------
        #region Windows Form Designer generated code

        private Button btnDiag;
        private Label txtProduct;
        private Label txtMainCopy;
        private Label txtAdditionalCopy;
        private Label txtWarning;
        private TextBox txtLicence;
        private Label txtTrademark;
        private PictureBox imgAboutLogo;

        /// <summary>
        /// Most texts set here are defaults that _initialiseUIStrings overwrites right after. The
        /// warning text comes from the form's resources and the logo from the project Resources.
        /// Layout is suspended so the controls are added without repeated relayout.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutInTouch));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDiag = new System.Windows.Forms.Button();
            this.txtProduct = new System.Windows.Forms.Label();
            this.txtMainCopy = new System.Windows.Forms.Label();
            this.txtAdditionalCopy = new System.Windows.Forms.Label();
            this.txtWarning = new System.Windows.Forms.Label();
            this.txtLicence = new System.Windows.Forms.TextBox();
            this.txtTrademark = new System.Windows.Forms.Label();
            this.imgAboutLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.imgAboutLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(522, 336);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(86, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDiag
            // 
            this.btnDiag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDiag.Location = new System.Drawing.Point(522, 365);
            this.btnDiag.Name = "btnDiag";
            this.btnDiag.Size = new System.Drawing.Size(86, 23);
            this.btnDiag.TabIndex = 1;
            this.btnDiag.Text = "Diagnostics";
            this.btnDiag.UseVisualStyleBackColor = true;
            this.btnDiag.Click += new System.EventHandler(this.btnDiag_Click);
            // 
            // txtProduct
            // 
            this.txtProduct.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProduct.AutoSize = true;
            this.txtProduct.Location = new System.Drawing.Point(195, 12);
            this.txtProduct.Name = "txtProduct";
            this.txtProduct.Size = new System.Drawing.Size(147, 13);
            this.txtProduct.TabIndex = 2;
            this.txtProduct.Text = "<Company> InTouch (<VERSION>)";
            // 
            // txtMainCopy
            // 
            this.txtMainCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMainCopy.AutoSize = true;
            this.txtMainCopy.Location = new System.Drawing.Point(195, 32);
            this.txtMainCopy.Name = "txtMainCopy";
            this.txtMainCopy.Size = new System.Drawing.Size(128, 13);
            this.txtMainCopy.TabIndex = 3;
            this.txtMainCopy.Text = "© 2009 ZentaTor Pty. Ltd.";
            // 
            // txtAdditionalCopy
            // 
            this.txtAdditionalCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAdditionalCopy.Location = new System.Drawing.Point(195, 49);
            this.txtAdditionalCopy.Name = "txtAdditionalCopy";
            this.txtAdditionalCopy.Size = new System.Drawing.Size(413, 48);
            this.txtAdditionalCopy.TabIndex = 4;
            this.txtAdditionalCopy.Text = "Portions ©....";
            // 
            // txtWarning
            // 
            this.txtWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtWarning.Location = new System.Drawing.Point(12, 329);
            this.txtWarning.Name = "txtWarning";
            this.txtWarning.Size = new System.Drawing.Size(504, 59);
            this.txtWarning.TabIndex = 5;
            this.txtWarning.Text = resources.GetString("txtWarning.Text");
            this.txtWarning.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtLicence
            // 
            this.txtLicence.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right))));
            this.txtLicence.BackColor = System.Drawing.SystemColors.Control;
            this.txtLicence.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtLicence.Location = new System.Drawing.Point(195, 123);
            this.txtLicence.Multiline = true;
            this.txtLicence.Name = "txtLicence";
            this.txtLicence.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLicence.Size = new System.Drawing.Size(413, 203);
            this.txtLicence.TabIndex = 6;
            // 
            // txtTrademark
            // 
            this.txtTrademark.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTrademark.AutoSize = true;
            this.txtTrademark.Location = new System.Drawing.Point(192, 103);
            this.txtTrademark.Name = "txtTrademark";
            this.txtTrademark.Size = new System.Drawing.Size(35, 13);
            this.txtTrademark.TabIndex = 7;
            this.txtTrademark.Text = "label1";
            // 
            // imgAboutLogo
            // 
            this.imgAboutLogo.Location = new System.Drawing.Point(12, 12);
            this.imgAboutLogo.Name = "imgAboutLogo";
            this.imgAboutLogo.Size = new System.Drawing.Size(164, 314);
            this.imgAboutLogo.TabIndex = 8;
            this.imgAboutLogo.TabStop = false;
            this.imgAboutLogo.Image = Resources.InTouchAboutLogo;
            // 
            // AboutInTouch
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(620, 400);
            this.Controls.Add(this.imgAboutLogo);
            this.Controls.Add(this.txtTrademark);
            this.Controls.Add(this.txtLicence);
            this.Controls.Add(this.txtWarning);
            this.Controls.Add(this.txtAdditionalCopy);
            this.Controls.Add(this.txtMainCopy);
            this.Controls.Add(this.txtProduct);
            this.Controls.Add(this.btnDiag);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutInTouch";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About InTouch";
            this.Load += new System.EventHandler(this.AboutInTouch_Load);
            ((System.ComponentModel.ISupportInitialize)(this.imgAboutLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private string _resolveRealCodeBase()
        {
            string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            path = path.Replace(@"file:///", "");
            int index = path.LastIndexOf('/');
            path = path.Substring(0, index);
            path = path.Replace("/", @"\");
            return path;
        }




        //-----------------------------------------------------------------------------------------
        #region Control events

        private void AboutInTouch_Load(object sender, System.EventArgs e)
        {
        }

        //-----------------------------------------------------------------------------------------
        private void _initialiseUIStrings()
        {
            // The cast is outside the try, so a failed cast is not covered by the version fallback
            // below.
            VersionSection config = (VersionSection)PhoneStarConfiguration.Instance;

            try
            {
                // Reflection-only loading reads the plugin's version metadata without running its
                // code. The plugin is expected beside this assembly.
                System.Reflection.Assembly inTouchAsm = System.Reflection.Assembly
                    .ReflectionOnlyLoadFrom(_resolveRealCodeBase() + @"\InTouchPlugin.dll");

                // The name's Version is the assembly's metadata version, placed into the format
                // string by its ToString form.
                System.Reflection.AssemblyName asmName = inTouchAsm.GetName();
                // The localized format string receives the version as {0}.
                txtProduct.Text = string.Format(_lang["UI_AboutDialog_ProductString"], asmName.Version);
            }
            catch (Exception ex)
            {
                ex.ToString();
                // On any load failure, the version comes from configuration instead.
                txtProduct.Text = string.Format(_lang["UI_AboutDialog_ProductString"], config.Version);
            }

            // Each remaining text is looked up by key in _lang.
            txtAdditionalCopy.Text = _lang["UI_AboutDialog_FurtherCopyright"];
            txtTrademark.Text = _lang["UI_AboutDialog_Trademark"];
            txtLicence.Text = _lang["UI_AboutDialog_ZentaTorLicence"];
            // A blank line separates the product licence from the further licences.
            txtLicence.Text += "\r\n\r\n" + _lang["UI_AboutDialog_FurtherLicences"];

            txtWarning.Text = _lang["UI_AboutDialog_CopyrightWarning"];

            // Only the caption changes; the button keeps its Cancel result and its roles as accept
            // and cancel button.
            btnOK.Text = _lang["UI_OKButtonCaption"];
            btnDiag.Text = _lang["UI_AboutDialogDiagnosticsCaption"];

            // The window title reuses the About button hint text, so both show the same
            // translation.
            Text = _lang["UI_ControlBarAboutButtonHint"];
        }
        //-----------------------------------------------------------------------------------------


        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // btnOK also has DialogResult Cancel and is the CancelButton, so Esc and OK both close
            // the dialog with Cancel.
            Close();
        }

        private void btnDiag_Click(object sender, EventArgs e)
        {
            // With no subscriber the Diagnostics button does nothing.
            if (SpawnDiagnostics != null)
            {
                // Subscribers run synchronously on the UI thread before the click handler returns.
                SpawnDiagnostics(this, EventArgs.Empty);
            }
        }


        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private data
        //-----------------------------------------------------------------------------------------
        private Localization.ILanguage _lang = Localization.LanguageManager.Instance.CurrentLanguage;
        #endregion Private data
    }
    #endregion Class AboutInTouch
}
