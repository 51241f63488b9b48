/*
 * Builds the context menu for a missed-call item. The inherited contact entries come first, then a
 * manage group with one command that removes the missed call from the model's missed-call list.
 * Any failure is logged so that it does not escape the menu handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Utils;
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.Localization;
using System.Diagnostics;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public class MissedCallContextMenuPresenter : ContactContextMenuPresenter
    {
        private IMissedCall _missedCall;

        protected override void OnPopulateMenu()
        {
            base.OnPopulateMenu();

            MenuGroup contactGroup = this.Menu.Groups.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_ManageContact"], "manage");
            // The null image makes this a text-only item. Exceptions from Remove are written to
            // the application log as errors at minimal detail under the Calls category.
            contactGroup.Add(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_DeleteMissedCall"], (Image)null, delegate
            {
                try
                {
                    this.Model.MissedCallsProvider.MissedCalls.Remove(this.MissedCall);
                }
                catch(Exception ex)
                {
                     InTouchApplicationLog.WriteEntry(ex.ToString(), LogDetailLevel.Minimal, InTouchLogCategory.Calls, InTouchEventIdOperation.Delete, EventLogEntryType.Error);
                }
            });
        }

        public IMissedCall MissedCall
        {
            get { return this._missedCall; }
        }
        
        /// <summary>
        /// The base constructor runs first. A null missedCall then throws NullReferenceException,
        /// so MissedCall is never null once construction succeeds.
        /// </summary>
        public MissedCallContextMenuPresenter(IPhoneStarHost model, IContact contact, IMissedCall missedCall)
            : base(model, contact)
        {
            if (missedCall == null)
                throw new NullReferenceException("missedCall");

            this._missedCall = missedCall;
        }


    }
}
