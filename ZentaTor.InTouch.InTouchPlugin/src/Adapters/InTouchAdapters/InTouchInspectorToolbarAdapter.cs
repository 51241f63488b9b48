/*
 * Builds the inspector-window toolbar. The constructor sets up a temporary command bar, then adds
 * a caption, three status indicators and five contact menus through the base AddButton,
 * AddIndicator and AddMenu calls, and keeps each adapter in a field. The public members pass
 * caption text, images, hints and menu access on to those stored adapters. The fields are set only
 * in the constructor, and the Add calls return null if the bar is already connected, so any later
 * member call on such a field would throw NullReferenceException.
 */
using System;
using ZentaTor.Localization;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;


namespace ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters
{
    /// <summary>
    /// Inspector toolbar: the same caption, indicators and contact menus as the explorer bar,
    /// without the forwarding and do-not-disturb controls.
    /// </summary>
    public class InTouchInspectorToolbarAdapter : OutlookToolbarAdapter<AddinExpress.MSO.ADXOlInspectorCommandBar>, IInTouchToolbar
    {
        #region IInTouchToolbar Members

        #region Caption

        private OutlookToolbarButtonAdapter _captionButton;

        public string Caption
        {
            get
            {
                // Reads the text of the disabled caption button, which only sets when the
                // constructor ran before the bar was connected.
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

        public void SetSkypeImage(System.Drawing.Image image)
        {
            _skypeIndicator.SetImage(image);
            // A null image hides the indicator.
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
            // Same rule as the Skype indicator: any non-null image shows the indicator and null
            // hides it.
            _msnIndicator.Visible = (image != null);
        }

        public void SetMSNHint(string hint)
        {
            // Only the tooltip changes and visibility stays as it is, so a hint set on a hidden
            // indicator shows only after an image is given.
            _msnIndicator.ToolTip = hint;
        }
        #endregion
        #region Outlook Phone indicator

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
        #region Call Menu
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

        public void Purge()
        {
            // Every menu field is dereferenced in turn, so a menu left null by the constructor
            // makes Purge throw at that menu and the ones after it stay unpurged.
            _callMenu.PurgeItems();
            _imMenu.PurgeItems();
            _emailMenu.PurgeItems();
            _smsMenu.PurgeItems();
            _scheduleMenu.PurgeItems();
        }

        #endregion

        public InTouchInspectorToolbarAdapter(AddinExpress.MSO.ADXAddinModule module)
            : base(module, new AddinExpress.MSO.ADXOlInspectorCommandBar(module.GetContainer()))
        {
            AddinExpress.MSO.ADXOlInspectorCommandBar t = this.AdaptedObject;

            // As on the explorer bar, these settings precede the Add calls, which return null once
            // the bar is connected.
            t.CommandBarName = LanguageManager.Instance.CurrentLanguage["In_Touch"];
            // A fresh tag each run avoids matching a bar from a previous session.
            t.CommandBarTag = Guid.NewGuid().ToString();
            // The item types come from a numeric constant cast to the inspector flags enum, a
            // different value from the explorer bar's.
            t.ItemTypes = (AddinExpress.MSO.ADXOlInspectorItemTypes)642L;
            t.Temporary = true;
            t.UpdateCounter = 12;   // update every 12 Outlook activities
            // The base constructor has already hidden the bar through its Visible wrapper; this
            // sets the same flag directly on the bar before any control exists.
            t.Visible = false;

            // The order of the Add calls sets the order of the controls on the bar and their
            // indexes.
            _captionButton = this.AddButton();
            // Disabled so the caption shows as a label rather than as a clickable button.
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
            // SMS is the only menu created hidden; a caller must set Visible to show it.
            _smsMenu.Visible = false;

            // The scheduler menu is the ninth control, so the base indexer reaches it at 8:
            // caption 0, indicators 1 to 3, menus 4 to 8.
            _scheduleMenu = this.AddMenu();
        }

    }
}
