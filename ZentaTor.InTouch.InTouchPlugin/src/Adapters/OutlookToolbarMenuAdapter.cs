/*
 * Manages a classic command bar popup whose item list grows and shrinks on demand. CreateMenuItems
 * makes the popup show exactly the requested number of items where it can. Items no longer needed
 * are hidden and parked, and parked items are reused before new buttons are created. Every item's
 * click is funnelled into MenuItemClick with the item adapter as sender. The popup starts
 * temporary, captionless and disabled, and it is enabled only when at least one item is live.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookToolbarMenuAdapter : OutlookToolbarControlAdapter
    {
        /// <summary>
        /// Holds hidden items ready for reuse, with the most recently hidden at the front. Every
        /// button created stays in this list or in the alive list, so the two counts add up to
        /// _createdButtonCount.
        /// </summary>
        private List<OutlookToolbarButtonAdapter> _disposedItems = new List<OutlookToolbarButtonAdapter>();
        private List<OutlookToolbarButtonAdapter> _aliveItems = new List<OutlookToolbarButtonAdapter>();
        /// <summary>
        /// Counts every button ever created and never goes down, since hidden buttons are kept for
        /// reuse.
        /// </summary>
        private int _createdButtonCount = 0;
        private AddinExpress.MSO.ADXCommandBarPopup _popup;
        private AddinExpress.MSO.ADXAddinModule _module;

        internal AddinExpress.MSO.ADXCommandBarPopup AdaptedObject
        {
            get { return _popup; }
        }
        /// <summary>
        /// Reports how many buttons exist in total, live or parked, not how many are currently
        /// shown.
        /// </summary>
        public int MaxItemCount
        {
            get { return _createdButtonCount; }
        }

        public String Text
        {
            get
            {
                return _popup.Caption;
            }
            set
            {
                _popup.Caption = value;
            }
        }

        public String Hint
        {
            get
            {
                return _popup.TooltipText;
            }
            set
            {
                _popup.TooltipText = value;
            }
        }
        
        public Boolean Visible
        {
            get
            {
                return _popup.Visible;
            }
            set
            {
                _popup.Visible = value;
            }
        }
        
        public Boolean Enabled
        {
            get
            {
                return _popup.Enabled;
            }
            set
            {
                _popup.Enabled = value;
            }
        }
        /// <summary>
        /// Forwards the original sender, so handlers receive the clicked item's adapter rather than
        /// this menu.
        /// </summary>
        private void _handleItemClick(object sender, EventArgs e)
        {
            if (MenuItemClick != null)
            {
                MenuItemClick(sender, e);
            }
        }

        public event EventHandler MenuItemClick;

        /// <summary>
        /// Returns the live items after resizing to count. Example: with 3 created, all live, count
        /// 1 gives kills 2, so items 2 then 1 are hidden and parked as [1, 2]. Count 3 then gives
        /// kills -2, so both are taken back from the front in order 1, 2. Count 5 then gives
        /// sleepers 2, capped at the 0 parked, and buttonsToCreate 2, so two new buttons are made.
        /// </summary>
        public OutlookToolbarButtonAdapter[] CreateMenuItems(int count)
        {
            int buttonsToCreate = count - this._createdButtonCount;
            int kills = this._aliveItems.Count - count;
            // If the popup sits on a command bar that is not connected, nothing changes and the
            // current live items are returned.
            AddinExpress.MSO.ADXCommandBar parent = this._popup.ParentObj as AddinExpress.MSO.ADXCommandBar;
            if(parent != null && !parent.IsConnected)
            {
                return this._aliveItems.ToArray();
            }
            // Surplus live items are hidden from the end backwards, so the lowest indexes stay
            // live.
            if (kills>0) { 
                for (int i = this._aliveItems.Count-1; i>=count; i--) {
                    OutlookToolbarButtonAdapter temp = _aliveItems[i];
                    temp.Kill();
                    this._aliveItems.Remove(temp);
                    // Inserting at the front while walking backwards leaves the parked list in
                    // ascending order, so reuse restores the original order.
                    this._disposedItems.Insert(0, temp);
                }
            }
            else
            {
                // A zero or negative kills value means items are missing. Reuse is capped at the
                // number parked, and the remainder is made up by creating new buttons below.
                int sleepers = -kills;
                if(sleepers > this._disposedItems.Count)
                {
                    sleepers = this._disposedItems.Count;
                }
                for (int i = 0; i<sleepers; i++) {
                    OutlookToolbarButtonAdapter temp = this._disposedItems[0];
                    temp.Resurrect();
                    _aliveItems.Add(temp);
                    this._disposedItems.Remove(temp);
                }
            }

            // buttonsToCreate is measured against all buttons ever made, so new buttons appear
            // only once every parked one is already live again.
            if (buttonsToCreate > 0)
            {
                for (int i = 0; i < buttonsToCreate; i++)
                {
                    OutlookToolbarButtonAdapter button = new OutlookToolbarButtonAdapter(this._module, this._popup.Controls);
                    button.Text = "InTouch";
                    this._aliveItems.Add(button);
                    button.Click += this._handleItemClick;
                    this._createdButtonCount++;
                }
            }
            ((AddinExpress.MSO.ADXCommandBarControl)this.AdaptedObject).Enabled = this._aliveItems.Count > 0;
            return this._aliveItems.ToArray();
        }

        public void PurgeItems() {
        }

        /// <summary>
        /// Returns the live list itself, so it reflects later calls to CreateMenuItems.
        /// </summary>
        public IEnumerable<OutlookToolbarButtonAdapter> Items
        {
            get
            {
                return this._aliveItems;
            }
        }
        /// <summary>
        /// Both arguments are required; either being null throws before the popup is built.
        /// </summary>
        public OutlookToolbarMenuAdapter(AddinExpress.MSO.ADXAddinModule module, AddinExpress.MSO.ADXCommandBarControlCollection controls)
        {
            if (module == null || controls == null)
            {
                throw new NullReferenceException();
            }
            this._module = module;
            this._popup = new AddinExpress.MSO.ADXCommandBarPopup(module.GetContainer());
            this._popup.Caption = "";
            // The popup is added to the collection before its tag and Temporary flag are set, and
            // it starts disabled until items exist.
            controls.Add(this._popup);
            this._popup.ControlTag = Guid.NewGuid().ToString();
            this._popup.Temporary = true;
            this._popup.Enabled = false;
        }
    }
}
