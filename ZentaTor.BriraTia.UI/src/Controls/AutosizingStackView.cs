/*
 * Stacks child controls vertically by docking each new child to the top. During every layout pass
 * it removes any width limit and hides itself when it has no children, except in the designer.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;


namespace ZentaTor.BriraTia.UI.Controls
{
	public partial class AutosizingStackView : UserControl
	{
		private bool newControlsInsertedAtTop;

		[System.ComponentModel.Description("Determines whether controls added to the autosizing-StackView appear above the existing child controls, or below them")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[DefaultValue(false)]
		public bool NewControlsAppearAtTop 
		{
			get { return newControlsInsertedAtTop; }
			set { newControlsInsertedAtTop = value; }
		}

		protected override void OnControlAdded( ControlEventArgs e )
		{
			SuspendLayout();

			e.Control.Dock = DockStyle.Top;

			if (!newControlsInsertedAtTop)
			{
				// WinForms docks the highest child index first, so a child moved to index 0 is
				// docked last and appears below the others. Without the move, the child stays last
				// in the collection and appears on top.
				Controls.SetChildIndex(e.Control, 0);
			}

			base.OnControlAdded(e);

			ResumeLayout( true );
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			MaximumSize = new Size(0, MaximumSize.Height);
			Visible = DesignMode || Controls.Count != 0;
			
			base.OnLayout(levent);
		}

		public AutosizingStackView()
		{
			InitializeComponent();
		}
	}
}
