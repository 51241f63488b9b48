/*
 * A UserControl that switches on DoubleBuffered after its designer setup. VirtualGridView uses it
 * as the canvas, so views it repositions on every scroll redraw without flicker.
 */
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Controls.VirtualGridView
{
    public class DoubleBufferedControl : UserControl
    {
        private System.ComponentModel.IContainer components;

        public DoubleBufferedControl()
        {
            InitializeComponent();
            // Set after InitializeComponent so the designer's setup cannot leave it off.
            DoubleBuffered = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
