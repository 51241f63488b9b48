namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    partial class ExpandableContactView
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
        this.SuspendLayout();
        // 
        // ExpandableContactView
        // 
        this.BackColor = System.Drawing.Color.White;
        this.MinimumSize = new System.Drawing.Size(210, 20);
        this.Name = "ExpandableContactView";
        this.Size = new System.Drawing.Size(210, 20);
        this.Text = "Caption Text";
        this.MouseLeave += new System.EventHandler(this.ExpandableContactView_MouseLeave);
        this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ExpandableContactView_MouseMove);
        this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExpandableContactView_MouseDown);
        this.ResumeLayout(false);
        }

        #endregion
    }
}
