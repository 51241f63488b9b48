/*
 * Provides a modal single-line text prompt: the static Show method creates the dialog, blocks
 * until it closes, then hands back the typed text and whether OK was pressed.
 */
namespace ZentaTor.BriraTia.LANCTE.LANCTETestUi
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    public class InputBox : Form
    {
        /// <summary>
        /// Starts as Cancel and only the OK button changes it, so closing with Cancel, Escape or
        /// the window's close box all report Cancel.
        /// </summary>
        DialogResult _dialogResult = DialogResult.Cancel;
        void _okButton_Click(object sender, EventArgs e)
        {
            _dialogResult = DialogResult.OK;
            Close();
        }

        void _cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The returned result is this form's own field, not the value ShowDialog gives back. The
        /// text box is read after the dialog closes; a form shown with ShowDialog is hidden, not
        /// disposed, on close, so its controls can still be read.
        /// </summary>
        public static DialogResult Show(out string entered_text)
        {
            InputBox dlg = new InputBox();
            dlg.ShowDialog();
            entered_text = dlg._dialogText.Text;
            return dlg._dialogResult;
        }

        protected InputBox()
        {
            InitializeComponent();
        }

        private System.ComponentModel.IContainer components;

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
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._dialogText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            this._okButton.Location = new System.Drawing.Point(83, 103);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 0;
            this._okButton.Text = "Ok";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(164, 103);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 0;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _dialogText
            // 
            this._dialogText.Location = new System.Drawing.Point(34, 49);
            this._dialogText.Name = "_dialogText";
            this._dialogText.Size = new System.Drawing.Size(273, 20);
            this._dialogText.TabIndex = 1;
            // 
            // InputBox
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(343, 137);
            this.Controls.Add(this._dialogText);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Name = "InputBox";
            this.Text = "InputBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Button _okButton;
        private Button _cancelButton;
        private TextBox _dialogText;

        #endregion
    }
}
