/*
 * Builds the add-in's Outlook Explorer command bar and exposes its parts to callers: a caption,
 * three status indicators, five contact menus, and the forwarding and do-not-disturb controls. The
 * constructor creates every control once through the generic toolbar base. The base keeps the
 * controls in its ordered list and routes every click into its single ToolbarButtonClick event.
 * After construction, callers only change existing controls: caption text, indicator images and
 * tooltips, menu items through the menu properties, and Purge to empty the menus.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using ZentaTor.Localization;


namespace ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters
{
    /// <summary>
    /// Every field below is assigned once in the constructor, and no member checks its field for
    /// null, so each member relies on the constructor having created that control.
    /// </summary>
    public class InTouchExplorerToolbarAdapter : OutlookToolbarAdapter<AddinExpress.MSO.ADXOlExplorerCommandBar>, IInTouchToolbarExtension, IInTouchToolbar
    {
        #region IInTouchToolbarExtension Members
        #region Caption

        /// <summary>
        /// A disabled button used only to show text, so the bar shows a title that cannot be
        /// clicked.
        /// </summary>
        private OutlookToolbarButtonAdapter _captionButton;

        public string Caption
        {
            get
            {
                return _captionButton.Text;
            }
            set
            {
                _captionButton.Text = value;
            }
        }

        #endregion
        #region Skype indicator
        private OutlookToolbarIndicatorAdapter _skypeIndicator;

        /// <summary>
        /// A null image clears the indicator and hides it, and any non-null image makes it visible.
        /// The MSN and outlook-phone setters below follow the same rule.
        /// </summary>
        public void SetSkypeImage(System.Drawing.Image image)
        {
            _skypeIndicator.SetImage(image);
            _skypeIndicator.Visible = (image != null);
        }

        public void SetSkypeHint(string hint)
        {
            _skypeIndicator.ToolTip = hint;
        }
        #endregion
        #region MSN indicator
        private OutlookToolbarIndicatorAdapter _msnIndicator;

        public void SetMSNImage(System.Drawing.Image image)
        {
            _msnIndicator.SetImage(image);
            _msnIndicator.Visible = (image != null);
        }

        public void SetMSNHint(string hint)
        {
            _msnIndicator.ToolTip = hint;
        }
        #endregion
        #region InTouch indicator
        private OutlookToolbarIndicatorAdapter _outlookPhoneIndicator;

        public void SetOutlookPhoneImage(System.Drawing.Image image)
        {
            _outlookPhoneIndicator.SetImage(image);
            _outlookPhoneIndicator.Visible = (image != null);
        }

        public void SetOutlookPhoneHint(string hint)
        {
            _outlookPhoneIndicator.ToolTip = hint;
        }
        #endregion
        #region CallMenu
        /// <summary>
        /// Menus are handed out as adapters, so callers add and remove items on them directly.
        /// </summary>
        private OutlookToolbarMenuAdapter _callMenu;

        public OutlookToolbarMenuAdapter CallMenu
        {
            get
            {
                return _callMenu;
            }
        }
        #endregion
        #region IM Menu
        private OutlookToolbarMenuAdapter _imMenu;

        public OutlookToolbarMenuAdapter IMMenu
        {
            get
            {
                return _imMenu;
            }
        }
        #endregion
        #region Email Menu
        private OutlookToolbarMenuAdapter _emailMenu;

        public OutlookToolbarMenuAdapter EmailMenu
        {
            get
            {
                return _emailMenu;
            }
        }
        #endregion
        #region SMS Menu
        private OutlookToolbarMenuAdapter _smsMenu;

        public OutlookToolbarMenuAdapter SMSMenu
        {
            get
            {
                return _smsMenu;
            }
        }
        #endregion
        #region Scheduler Menu
        private OutlookToolbarMenuAdapter _scheduleMenu;

        public OutlookToolbarMenuAdapter SchedulerMenu
        {
            get
            {
                return _scheduleMenu;
            }
        }
        #endregion
        #region ForwardToVoicemail

        private OutlookToolbarButtonAdapter _fwdvmButton;

        public OutlookToolbarButtonAdapter ForwardToVoicemailButton
        {
            get
            {
                return _fwdvmButton;
            }
        }

        #endregion
        #region ForwardToOther

        private OutlookToolbarMenuAdapter _fwdotherMenu;

        public OutlookToolbarMenuAdapter ForwardToOtherMenu
        {
            get
            {
                return _fwdotherMenu;
            }
        }

        #endregion
        #region ClearForward

        private OutlookToolbarButtonAdapter _clearfwdButton;

        public OutlookToolbarButtonAdapter ClearForwardButton
        {
            get
            {
                return _clearfwdButton;
            }
        }

        #endregion
        #region DoNotDisturb

        private OutlookToolbarButtonAdapter _dndButton;

        public OutlookToolbarButtonAdapter DoNotDisturbButton
        {
            get
            {
                return _dndButton;
            }
        }

        #endregion

        /// <summary>
        /// Empties only the call, IM, email, SMS and scheduler menus. ForwardToOtherMenu keeps its
        /// items, and no button is touched.
        /// </summary>
        public void Purge()
        {
            _callMenu.PurgeItems();
            _imMenu.PurgeItems();
            _emailMenu.PurgeItems();
            _smsMenu.PurgeItems();
            _scheduleMenu.PurgeItems();
        }
        #endregion

        /// <summary>
        /// The base constructor creates the command bar in the module's container, stores it as
        /// AdaptedObject and hides it. The settings below configure that same bar before any
        /// control is added.
        /// </summary>
        public InTouchExplorerToolbarAdapter(AddinExpress.MSO.ADXAddinModule module)
            : base(module, new AddinExpress.MSO.ADXOlExplorerCommandBar(module.GetContainer()))
        {
            // adjust Explorer toolbar

            LanguageManager lm = LanguageManager.Instance;

            AddinExpress.MSO.ADXOlExplorerCommandBar t = this.AdaptedObject;

            // The bar's name is the current language's In_Touch string at the time of
            // construction.
            t.CommandBarName = lm.CurrentLanguage["In_Touch"];
            // A fresh GUID tag gives each instance its own tag, so two of these toolbars never
            // share one.
            t.CommandBarTag = Guid.NewGuid().ToString();
            t.ItemTypes = (AddinExpress.MSO.ADXOlExplorerItemTypes)7;
            t.Temporary = true;
            t.UpdateCounter = 12;   // update every 12 Outlook activities
            t.Visible = false;

            // The order of these Add calls sets the base's control list: caption at index 0,
            // indicators at 1 to 3, the five menus at 4 to 8, then the voicemail button at 9, the
            // forward-to-other menu at 10, clear-forward at 11 and do-not-disturb at 12. The base
            // creates controls only while IsConnected is false; otherwise each Add returns null.
            _captionButton = this.AddButton();
            _captionButton.Enabled = false;

            _skypeIndicator = this.AddIndicator();
            _skypeIndicator.Visible = false;    // disable skype/msn indicators until needed

            _msnIndicator = this.AddIndicator();
            _msnIndicator.Visible = false;

            _outlookPhoneIndicator = this.AddIndicator();
            _outlookPhoneIndicator.Visible = false;

            _callMenu = this.AddMenu();

            _imMenu = this.AddMenu();

            _emailMenu = this.AddMenu();

            _smsMenu = this.AddMenu();
            // Only the SMS menu is created hidden, and it stays hidden until a caller sets
            // SMSMenu.Visible.
            _smsMenu.Visible = false;

            _scheduleMenu = this.AddMenu();
            _fwdvmButton = this.AddButton();
            _fwdotherMenu = this.AddMenu();
            _clearfwdButton = this.AddButton();
            _dndButton = this.AddButton();

        }
    }
}
