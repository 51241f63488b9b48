// Stands in for Add-in Express's ADXOlPropertyPage (AddinExpress.MSO): a page the add-in adds to
// Outlook's Options dialog. The page calls OnStatusChange when edited; the Outlook stand-in enables
// its Apply button on StatusChange and calls ApplyChanges, which raises Apply.
using System;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public class ADXOlPropertyPage : UserControl
    {
        public event EventHandler Apply;

        public event EventHandler StatusChange;

        /// <summary>True from the page's first change until ApplyChanges.</summary>
        public bool Dirty { get; private set; }

        public virtual void OnStatusChange()
        {
            Dirty = true;
            if (StatusChange != null)
            {
                StatusChange(this, EventArgs.Empty);
            }
        }

        public void ApplyChanges()
        {
            if (Apply != null)
            {
                Apply(this, EventArgs.Empty);
            }
            Dirty = false;
        }
    }
}
