/*
 * Couples a ribbon presenter and a toolbar presenter for one Outlook inspector window and passes
 * each call on to them. Contact updates go to both, toolbar button clicks go to the toolbar side,
 * and ribbon menu population goes to the ribbon side. Disposing this object disposes both.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.Localization;
using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public class InspectorPresenter : IDisposable
    {
        private InspectorRibbonPresenter _ribbonPresenter;
        private InspectorToolbarPresenter _toolbarPresenter;

        /// <summary>
        /// Reads true only when both parts are visible; setting it assigns the same value to both.
        /// </summary>
        private Boolean Visible
        {
            get
            {
                return this._ribbonPresenter.Visible && this._toolbarPresenter.Visible;
            }
            set
            {
                this._ribbonPresenter.Visible = this._toolbarPresenter.Visible = value;
            }
        }

        /// <summary>
        /// Shows the same contact, or null, in both parts, ribbon first.
        /// </summary>
        public void Update(IContact contact)
        {
            this._ribbonPresenter.Update(contact);
            this._toolbarPresenter.Update(contact);
        }

        public void HandleButtonClick(OutlookToolbarButtonAdapter button)
        {
            this._toolbarPresenter.HandleButtonClick(button);

        }

        public void UpdateRibbonMenu(OutlookRibbonMenuAdapter sender, InTouchPopulateRibbonMenuArgs e)
        {
            this._ribbonPresenter.UpdateRibbonMenu(sender,e);
        }


        /// <summary>
        /// All four arguments are required. A null throws before either presenter is created, and
        /// the same inspector is handed to both presenters.
        /// </summary>
        public InspectorPresenter(IPhoneStarHost model, Outlook.Inspector inspector, InTouchRibbonAdapter inspector_ribbon_adapter , InTouchInspectorToolbarAdapter inspector_toolbar_adapter)
        {
            if (model == null || inspector == null || inspector_ribbon_adapter == null || inspector_toolbar_adapter == null)
            {
                throw new NullReferenceException();
            }

            this._ribbonPresenter = new InspectorRibbonPresenter(model, inspector, inspector_ribbon_adapter);
            this._toolbarPresenter = new InspectorToolbarPresenter(model, inspector_toolbar_adapter,inspector);


        }

        /// <summary>
        /// The ribbon presenter is disposed first, and it releases the inspector wrapper when that
        /// is a COM object. The toolbar presenter is disposed afterwards and holds the same
        /// inspector reference.
        /// </summary>
        public void Dispose()
        {
            _ribbonPresenter.Dispose();
            _toolbarPresenter.Dispose();
        }
    }
}
