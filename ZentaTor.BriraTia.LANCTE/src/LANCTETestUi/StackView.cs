/*
 * Lays out its child controls as a vertical stack, placing them one below another with a two-pixel
 * gap. The layout is recomputed whenever a child is added or removed, so callers only add or
 * remove controls.
 */
namespace ZentaTor.BriraTia.LANCTE.LANCTETestUi
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    public class StackView : UserControl
    {
        void _arrangeControls()
        {
            SuspendLayout();

            // Children are placed in Controls order at x = 0; two 41-pixel-high children end up at
            // y = 0 and y = 43.
            int y = 0;
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].Location = new Point(0, y);
                y += (Controls[i].Height + 2);
            }
            // Layout is suspended while positions change and resumed with an immediate layout pass
            // afterwards.
            ResumeLayout(true);
        }

        /// <summary>
        /// The base call runs first so the new child is already in Controls when positions are
        /// recomputed.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            _arrangeControls();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            _arrangeControls();
        }

        public StackView()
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
            this.SuspendLayout();
            // 
            // StackView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Name = "StackView";
            this.Size = new System.Drawing.Size(150, 242);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
