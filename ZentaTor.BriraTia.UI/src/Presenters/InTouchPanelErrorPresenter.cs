using System;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.UI.Controls.Decorators;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.UI.Controls.VirtualGridView;

namespace ZentaTor.BriraTia.UI.Presenters
{
    /// <summary>
    /// Presenter for the "Prime Contacts" panel, which displays an error
    /// if the LANCTE service is unavailable.
    /// </summary>
    public class InTouchPanelErrorPresenter
    {
        #region Variables

        /// <summary>
        /// Localized language strings.
        /// </summary>
        private ILanguage _lang;

        /// <summary>
        /// The host application.
        /// </summary>
        private IPhoneStarHost _model;

        /// <summary>
        /// The presenter's decorator: it adds/removes
        /// the error view, or the virtual grid view.
        /// </summary>
        private PrimeContactsDecorator _decorator;

        /// <summary>
        /// The virtual view that must be shown when the LANCTE
        /// service is available.
        /// </summary>
        private VirtualGridView _virtualGrid;

        /// <summary>
        /// The last LANCTE service error, displayed when the LANCTE
        /// service is unavailable.
        /// </summary>
        private LancteServiceError _lastLANCTEError;

        /// <summary>
        /// Dependency node based service error.
        /// </summary>
        private DependencyNodeError _lastDependencyNodeError;

        /// <summary>
        /// True if the service is not available.
        /// </summary>
        private bool _lastLANCTEErrorValid;

        /// <summary>
        /// True once the service has been fully initialized.
        /// </summary>
        private bool _loaded;

        #endregion

        #region Private methods

        /// <summary>
        /// Show the virtual grid view.
        /// </summary>
        private void _showGrid()
        {
            // Clearing every stored error makes later language changes redraw the grid instead of
            // an old error.
            _lastLANCTEError = LancteServiceError.NoError;
            _lastLANCTEErrorValid = false;
            _lastDependencyNodeError = null;
            _decorator.Controls.Clear();
            //Resources are supposed to exist!!
            _decorator.Text = _lang["InTouchPanel_Title_PrimeContacts"];
            _decorator.Controls.Add(_virtualGrid);
            _decorator.Invalidate();
        }

        /// <summary>
        /// Show the error view.
        /// </summary>
        private void _showErrorMessage(LancteServiceError error)
        {
            _decorator.Controls.Clear();
            string message = string.Empty;

            // Error values with no case here leave the message empty.
            switch (error)
            {
                case LancteServiceError.BcmConnectionFailure:
                    message = _lang["InTouchPlugin_Panel_ConnectionLost"];
                    break;
                case LancteServiceError.CteApiCorrupted:
                    message = _lang["InTouchPlugin_Panel_LANCTEError"];
                    break;
                case LancteServiceError.NoError:
                    message = _lang["InTouchPlugin_Panel_Disabled"];
                    break;
                case LancteServiceError.NoConfiguredLines:
                    message = _lang["Lancte_No_Configured_Lines"];
                    break;
                case LancteServiceError.NoPermissionsForAvailableDevices:
                    message = _lang["Lancte_No_Available_Configured_Lines"];
                    break;
                case LancteServiceError.NoLicence:
                    message = _lang["InTouchPlugin_Panel_NoLicence"];
                    break;
            }

            ErrorView error_view = new ErrorView();
            error_view.Text = message;

            _decorator.Text = _lang["InTouchPlugin_Title_Error"];
            _decorator.Controls.Add(error_view);
        }

        /// <summary>
        /// Show the error view.
        /// </summary>
        private void _showErrorMessage(DependencyNodeError error)
        {
            _decorator.Controls.Clear();
            string message = string.Empty;

            // Only these classes have a message; any other class shows an empty error view.
            switch (error.ErrorClass)
            {
                case ServiceErrorClassification.NoLicence:
                    message = _lang["InTouchPlugin_Panel_NoLicence"];
                    break;

                case ServiceErrorClassification.UnhandledException:
                    message = _lang["InTouchPlugin_Panel_Critical"];
                    break;
            }

            ErrorView error_view = new ErrorView();
            error_view.Text = message;

            _decorator.Text = _lang["InTouchPlugin_Title_Error"];
            _decorator.Controls.Add(error_view);
        }

        /// <summary>
        /// Show the "Connecting..." view.
        /// </summary>
        private void _showLoading()
        {
            _decorator.Controls.Clear();

            ErrorView error_view = new ErrorView();
            error_view.Text = _lang["InTouchPlugin_Panel_Connecting"];

            _decorator.Text = _lang["InTouchPanel_Title_PrimeContacts"];
            _decorator.Controls.Add(error_view);
        }
        #endregion

        #region Event handling methods
        private void _handleLanguageChanged(ILanguageManager sender, LanguageId old_lang, LanguageId new_lang)
        {
            _lang = LanguageManager.Instance.CurrentLanguage;

            // The checks follow the priority in which state is stored: a LANCTE error first, then
            // a dependency error, then loaded, then loading. The error fields are only reset by
            // _showGrid.
            if (_lastLANCTEErrorValid)
            {
                _showErrorMessage(_lastLANCTEError);
            }
            else if (_lastDependencyNodeError != null)
            {
                _showErrorMessage(_lastDependencyNodeError);
            }
            else if (_loaded)
            {
                _showGrid();
            }
            else
            {
                _showLoading();
            }

        }




        /// <summary>
        /// Update the view when the LANCTE service changes availability.
        /// </summary>
        private void _handleServiceInitializationActivity(object sender, InitializationActivityEventArgs e)
        {
            // Activity from nodes of any other service type is ignored.
            if (e.AffectedNode.Application.ServiceType == ZentaTor.BriraTia.Model.Services.ServiceType.LANCTE)
            {
                switch (e.AffectedNode.CurrentState)
                {
                    case ServiceInitializationState.Online:
                        _showGrid();
                        // This is set only after _showGrid has run, so a language change made
                        // after this point redraws the grid.
                        _loaded = true;
                        break;

                    default:
                        {
                            DependencyNodeError error = e.AffectedNode.ErrorStack.GetTop() as DependencyNodeError;
                            if (error != null)
                            {

                                // A node error classed NoError means the failure detail is held by
                                // the LANCTE service itself, so its last initialisation error is
                                // shown. This assumes the node's service is an ILANCTEService, or
                                // the cast throws.
                                if (error.ErrorClass == ServiceErrorClassification.ServiceOffline)
                                {
                                    _showErrorMessage(
                                        ((ILANCTEService)e.AffectedNode.Application.Service).LastInitializationError
                                        );
                                    _lastLANCTEError = ((ILANCTEService)e.AffectedNode.Application.Service).LastInitializationError;
                                    _lastLANCTEErrorValid = true;

                                }
                                else
                                {
                                    _showErrorMessage(error);
                                    _lastDependencyNodeError = error;
                                }
                            }
                            else
                            {
                                // With no error on the stack and the node not yet initialised, the
                                // panel shows Connecting.
                                _showLoading();
                            }
                        }
                        break;
                }// end switch

            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Disconnect this Presenter. This is good housekeeping,
        /// to be called when the presenter is no longer need and
        /// it should be consumed by the Garbage Collection.
        /// </summary>
        public void UnInitialize()
        {
            LanguageManager.Instance.LanguageChanged -= _handleLanguageChanged;
            _model.InitializationActivity -= _handleServiceInitializationActivity;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="InTouchPanelErrorPresenter"/>
        /// </summary>
        public InTouchPanelErrorPresenter(IPhoneStarHost model, VirtualGridView virtual_grid,
            PrimeContactsDecorator decorator)
        {
            // Validate the parameters
            if (model == null || virtual_grid == null || decorator == null)
                throw new ArgumentNullException();

            _lang = LanguageManager.Instance.CurrentLanguage;
            LanguageManager.Instance.LanguageChanged += _handleLanguageChanged;

            _model = model;

            model.InitializationActivity += _handleServiceInitializationActivity;

            _decorator = decorator;
            _virtualGrid = virtual_grid;

            // Runs the handler once against the root node so the panel reflects the current state.
            // It only changes the view if the root node's service type is Telephony.
            _handleServiceInitializationActivity(model, new InitializationActivityEventArgs(model.RootNode));
        }
        #endregion
    }
}
