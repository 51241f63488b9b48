/*
 * Binds the shared contact toolbar logic to an Outlook inspector window by supplying that window's
 * command bars, and releases the inspector when disposed.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;

using ZentaTor.BriraTia.Host;

using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public class InspectorToolbarPresenter : ToolbarPresenterBase, IDisposable
    {
        #region Addin Object Cleanup
        private Outlook.Inspector _inspector;

        protected override Office.CommandBars OnGetCommandBars()
        {
            return _inspector.CommandBars;
        }

        public InspectorToolbarPresenter(IPhoneStarHost model, InTouchInspectorToolbarAdapter toolbar_adapter, Outlook.Inspector inspector)
            : base(model, toolbar_adapter)
        {
            // Stored before DoContactChanged because that refresh calls OnGetCommandBars, which
            // reads this field.
            _inspector = inspector;

            DoContactChanged();
        }

        /// <summary>
        /// Detaches the base class handlers, then releases the inspector COM object and clears the
        /// field.
        /// </summary>
        public void Dispose()
        {
            UnhookBaseHandlers();
            if (_inspector != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(_inspector)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_inspector);

                _inspector = null;
            }
        }
        #endregion
    }
}
