/*
 * Holds one grouped context menu shared by every presenter, set up once with 16x16 group images
 * and a table of localisation keys for service type captions. ShowMenu closes and empties that
 * menu, lets the subclass repopulate it through OnPopulateMenu, then shows it at the given point.
 * Each instance keeps its host and contact, and the constructor subscribes to the contact's
 * Changed event so subclasses can react through OnContactUpdated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Controls.ContextMenu;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Contacts;
using System.Drawing;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public abstract class ContextMenuPresenterBase
    {
        #region --Fields(Private)--
        /// <summary>
        /// Static, so every presenter draws into the same menu; showing the menu for one contact
        /// replaces what another contact's presenter put there.
        /// </summary>
        private static GroupedContextMenu _ctxMenu;
        private IPhoneStarHost _model;
        private IContact _contact;
        /// <summary>
        /// Maps a service type to the key used to fetch its caption from the current language.
        /// </summary>
        private static Dictionary<ServiceType, string> _serviceTypeToLocalisationKey;
        #endregion

        #region --Constructors
        static ContextMenuPresenterBase()
        {
            _serviceTypeToLocalisationKey = new Dictionary<ServiceType, string>();
            _ctxMenu = new GroupedContextMenu();
            _ctxMenu.ImageList = new ImageList();
            _ctxMenu.ImageList.ImageSize = new Size(16, 16);
            _ctxMenu.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            // Images are keyed by the ServiceType name so that groups created with that name as
            // key can find them; LANCTE reuses the telephony image.
            _ctxMenu.ImageList.Images.Add(ServiceType.Outlook.ToString(), Resources.Outlook);
            _ctxMenu.ImageList.Images.Add(ServiceType.MSN.ToString(), Resources.MSN);
            _ctxMenu.ImageList.Images.Add(ServiceType.Skype.ToString(), Resources.Skype);
            _ctxMenu.ImageList.Images.Add(ServiceType.SMS.ToString(), Resources.SMS);
            _ctxMenu.ImageList.Images.Add(ServiceType.LANCTE.ToString(), Resources.Telephony);
            _ctxMenu.ImageList.Images.Add("manage" ,Resources.Manage);
            _ctxMenu.GroupImageAlign = eGroupImageAlign.Normal;
            // Only the horizontal padding changes; the vertical value is kept.
            _ctxMenu.GroupImagePadding = new Point(2, _ctxMenu.GroupImagePadding.Y);
            _initServiceTypeToLocalisationKeyDict();
        }

        #endregion

        #region --EventHandlers--

        private void _handleContactChanged(object sender, EventArgs e)
        {
            OnContactUpdated();
        }


        #endregion

        #region --Properties--

        protected GroupedContextMenu Menu
        {
            get
            {        
                return _ctxMenu; 
            }
        }

        protected virtual void OnContactUpdated()
        {
        }

        protected IPhoneStarHost Model
        {
            get
            {
                return _model;
            }
        }

        public IContact Contact
        {
            get
            {
                return _contact;
            }
        }

        #endregion

        #region --Procedures(Protected)--
        /// <summary>
        /// Throws KeyNotFoundException for a service type not registered in
        /// _initServiceTypeToLocalisationKeyDict. The caption follows whatever language is current
        /// at call time.
        /// </summary>
        protected static string _getLocalisedServiceType(ServiceType type)
        {
            return Localization.LanguageManager.Instance.CurrentLanguage[_serviceTypeToLocalisationKey[type]];
        }

        /// <summary>
        /// Five service types get keys; any other type cannot be captioned.
        /// </summary>
        private static void _initServiceTypeToLocalisationKeyDict()
        {
            _serviceTypeToLocalisationKey.Add(ServiceType.LANCTE, "InTouchPlugin_OptsLANCTECaption");
            _serviceTypeToLocalisationKey.Add(ServiceType.Skype, "UI_CallViewSkypeButton");
            _serviceTypeToLocalisationKey.Add(ServiceType.MSN, "UI_CallViewMSNButton");
            _serviceTypeToLocalisationKey.Add(ServiceType.Outlook, "Outlook_ServiceFriendlyName");
            _serviceTypeToLocalisationKey.Add(ServiceType.SMS, "UI_SMSCaption");
        }

        protected virtual void OnPopulateMenu()
        {
            
        }
        #endregion

        #region --Procedures(Public)--
        /// <summary>
        /// The menu is closed and its groups cleared before OnPopulateMenu, so each showing starts
        /// empty even if another presenter filled it last. Exceptions are logged and nothing is
        /// reported to the user.
        /// </summary>
        public void ShowMenu(Control control, Point cursor_location)
        {
            try
            {
                _ctxMenu.Close();
                _ctxMenu.Groups.Clear();
                OnPopulateMenu();
                _ctxMenu.ShowMenu(control, cursor_location.X, cursor_location.Y);
            }
            catch (Exception ex)
            {
                LogUtils.InTouchApplicationLog.WriteEntry(ex.ToString(), LogUtils.LogDetailLevel.Low, LogUtils.InTouchLogCategory.UIFramework, LogUtils.InTouchEventIdOperation.ExceptionError, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Subclasses release whatever per-showing state they hold.
        /// </summary>
        public abstract void CloseMenu();

        #endregion

        #region --Constructors
        public ContextMenuPresenterBase(IPhoneStarHost model, IContact contact)
        {
            _model = model;
            _contact = contact;
            // Contact changes reach OnContactUpdated, which does nothing unless a subclass
            // overrides it. The contact must not be null here.
            _contact.Changed += _handleContactChanged;
        }
        #endregion
    }
}
