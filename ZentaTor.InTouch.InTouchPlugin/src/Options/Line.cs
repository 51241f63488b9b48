/*
 * A one-pixel-high user control filled with the system's dark control colour, drawn as a thin
 * horizontal rule; its minimum and maximum sizes pin the height at 1 and keep the width between 10
 * and 1000.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZentaTor.InTouch.InTouchPlugin.Options
{
    public class Line : UserControl
    {
        private System.ComponentModel.IContainer components;

        public Line()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Line
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.MaximumSize = new System.Drawing.Size(1000, 1);
            this.MinimumSize = new System.Drawing.Size(10, 1);
            this.Name = "Line";
            this.Size = new System.Drawing.Size(150, 1);
            this.ResumeLayout(false);

        }


        #endregion

    }
}
