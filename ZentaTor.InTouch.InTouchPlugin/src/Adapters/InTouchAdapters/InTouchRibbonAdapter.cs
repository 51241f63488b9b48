/*
 * Builds the InTouch ribbon tab and turns the menu events of Add-in Express into one plugin event.
 * The constructor adds each control through the container adapters, which record the child
 * adapters in the order they were added. Each of the five menus has its PopulateMenu wired to its
 * own private handler. That handler wraps the library's arguments in
 * InTouchPopulateRibbonMenuArgs, tagged with that menu's type and the module, and raises this
 * class's single PopulateMenu event. A subscriber can therefore fill every menu from one handler
 * by switching on the type. Unlike the toolbars, the indicators are exposed as adapters, and
 * callers set their image and visibility directly.
 */
using System;
using AddinExpress.MSO;
using ZentaTor.Localization;


namespace ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters
{
    /// <summary>
    /// Builds the tab: one group holding a caption label, a button group of three indicators and a
    /// box of five contact menus.
    /// </summary>
    public class InTouchRibbonAdapter : OutlookRibbonAdapter
    {
        #region Caption

        /// <summary>
        /// Created in the constructor with the localized tab name as its text.
        /// </summary>
        private OutlookRibbonLabelAdapter _Caption;

        public string Caption
        {
            get
            {
                // Until a caller sets Caption, this returns the same localized name used for the
                // tab and the group.
                return _Caption.Text;
            }
            set
            {
                _Caption.Text = value;
            }
        }

        #endregion

        #region Status Indicators (Skype, MSN)

        private OutlookRibbonIndicatorAdapter _SkypeIndicator;

        private OutlookRibbonIndicatorAdapter _MSNIndicator;

        private OutlookRibbonIndicatorAdapter _OutlookPhoneIndicator;

        /// <summary>
        /// Callers work on the adapter itself; all three indicators start hidden and hold the
        /// magenta placeholder until given a real image.
        /// </summary>
        public OutlookRibbonIndicatorAdapter SkypeIndicator
        {
            get
            {
                return _SkypeIndicator;
            }
        }

        public OutlookRibbonIndicatorAdapter MSNIndicator
        {
            get
            {
                return _MSNIndicator;
            }
        }

        public OutlookRibbonIndicatorAdapter OutlookPhoneIndicator
        {
            get
            {
                return _OutlookPhoneIndicator;
            }
        }

        #endregion
        #region Menus

        private OutlookRibbonMenuAdapter _CallMenu;

        private OutlookRibbonMenuAdapter _IMMenu;

        private OutlookRibbonMenuAdapter _EmailMenu;

        private OutlookRibbonMenuAdapter _SMSMenu;

        private OutlookRibbonMenuAdapter _SchedulerMenu;

        /// <summary>
        /// The menus are exposed for text and visibility changes; their items are supplied through
        /// the PopulateMenu event, not through these properties.
        /// </summary>
        public OutlookRibbonMenuAdapter CallMenu
        {
            get
            {
                return _CallMenu;
            }
        }

        public OutlookRibbonMenuAdapter IMMenu
        {
            get
            {
                return _IMMenu;
            }
        }

        public OutlookRibbonMenuAdapter EmailMenu
        {
            get
            {
                return _EmailMenu;
            }
        }

        public OutlookRibbonMenuAdapter SMSMenu
        {
            get
            {
                return _SMSMenu;
            }
        }

        public OutlookRibbonMenuAdapter SchedulerMenu
        {
            get
            {
                return _SchedulerMenu;
            }
        }

        #endregion
        #region Events

        #region Private Event Handlers
        /// <summary>
        /// Each menu has its own handler so that the event args carry the matching MenuType.
        /// </summary>
        private void _handleCallMenuPopulate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            // With no subscriber the library's event is dropped and the menu receives no items.
            if (PopulateMenu != null)
                PopulateMenu(sender, new InTouchPopulateRibbonMenuArgs(_module, e, InTouchPopulateRibbonMenuArgs.MenuTypeEnum.Call));
        }

        private void _handleIMMenuPopulate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            if (PopulateMenu != null)
                PopulateMenu(sender, new InTouchPopulateRibbonMenuArgs(_module, e, InTouchPopulateRibbonMenuArgs.MenuTypeEnum.IM));
        }

        private void _handleEmailMenuPopulate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            if (PopulateMenu != null)
                PopulateMenu(sender, new InTouchPopulateRibbonMenuArgs(_module, e, InTouchPopulateRibbonMenuArgs.MenuTypeEnum.Email));
        }

        private void _handleSMSMenuPopulate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            if (PopulateMenu != null)
                PopulateMenu(sender, new InTouchPopulateRibbonMenuArgs(_module, e, InTouchPopulateRibbonMenuArgs.MenuTypeEnum.SMS));
        }

        private void _handleSchedulerMenuPopulate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            if (PopulateMenu != null)
                PopulateMenu(sender, new InTouchPopulateRibbonMenuArgs(_module, e, InTouchPopulateRibbonMenuArgs.MenuTypeEnum.Scheduler));
        }
        #endregion
        #region InTouchPopulateRibbonMenu Event

        /// <summary>
        /// Raised by all five menu handlers; the MenuType in the args says which menu is opening.
        /// </summary>
        public event EventHandler<InTouchPopulateRibbonMenuArgs> PopulateMenu;

        #endregion
        #endregion
        public InTouchRibbonAdapter(AddinExpress.MSO.ADXAddinModule module)
                : base(module, new ADXRibbonTab(module.GetContainer()))
        {
            // Read once and used three times: tab caption, group text and label text.
            string name = ZentaTor.Localization.LanguageManager.Instance.CurrentLanguage["In_Touch"];

            ADXRibbonTab tab = this.AdaptedObject;

            tab.Caption = name;
            // A fixed suffix keeps the tab Id the same across sessions, unlike the toolbar tags,
            // which change each run.
            tab.Id = "In_TouchRibbonTab_" + "d326fa66b9cf4214b29344be99d10b11";
            // The target ribbons come from a numeric constant cast to ADXRibbons; changing it
            // changes which Outlook ribbons show this tab.
            tab.Ribbons = (ADXRibbons)49L;

            // Only one group is added, so the label, the button group and the box below all sit in
            // it in that order.
            OutlookRibbonGroupAdapter g = this.AddGroup();
            g.Text = name;

            _Caption = g.AddLabel();
            _Caption.Text = name;

            // The button group holds only the three indicators; the label before it and the box
            // after it are separate controls in the group.
            OutlookRibbonButtonGroupAdapter bg = g.AddButtonGroup();

            // A 16x16 solid image gives the indicators something to show before a real status
            // image is set.
            System.Drawing.Bitmap placeholderImage = new System.Drawing.Bitmap(16, 16);
            // Only the Graphics is disposed by the using block; the bitmap is not, because it is
            // passed to the indicators below.
            using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(placeholderImage))
            {
                // With smoothing off and a fill over the whole 16x16 area, each of the 256 pixels
                // gets exactly the same colour.
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                // SourceCopy writes the fill colour as it is, with no blending against the empty
                // bitmap.
                gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                // The three-argument FromArgb gives an opaque colour with red 255, green 0 and
                // blue 255, so no pixel keeps the bitmap's initial transparent value.
                gr.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 0, 255)), new System.Drawing.Rectangle(0, 0, 16, 16));
            }

            _SkypeIndicator = bg.AddIndicator();
            // The same bitmap object is passed to all three indicators.
            _SkypeIndicator.SetImage(placeholderImage);
            // Stays hidden until a caller sets Visible through SkypeIndicator.
            _SkypeIndicator.Visible = false;

            _MSNIndicator = bg.AddIndicator();
            _MSNIndicator.SetImage(placeholderImage);
            _MSNIndicator.Visible = false;

            _OutlookPhoneIndicator = bg.AddIndicator();
            // This one is hidden before its image is set, while the other two get their image
            // first; both end hidden.
            _OutlookPhoneIndicator.Visible = false;
            _OutlookPhoneIndicator.SetImage(placeholderImage);

            // The box holds the five menus in the order they are added: Call, IM, Email, SMS,
            // Scheduler.
            OutlookRibbonBoxAdapter b = g.AddBox();

            _CallMenu = b.AddMenu();
            // Each menu is subscribed to its own handler so that the raised args carry the right
            // type; pairing a menu with another menu's handler would mislabel it.
            _CallMenu.PopulateMenu += new EventHandler<AddinExpress.MSO.ADXRibbonCreateMenuEventArgs>(_handleCallMenuPopulate);

            _IMMenu = b.AddMenu();
            _IMMenu.PopulateMenu += new EventHandler<AddinExpress.MSO.ADXRibbonCreateMenuEventArgs>(_handleIMMenuPopulate);

            _EmailMenu = b.AddMenu();
            _EmailMenu.PopulateMenu += new EventHandler<AddinExpress.MSO.ADXRibbonCreateMenuEventArgs>(_handleEmailMenuPopulate);

            _SMSMenu = b.AddMenu();
            _SMSMenu.PopulateMenu += new EventHandler<AddinExpress.MSO.ADXRibbonCreateMenuEventArgs>(_handleSMSMenuPopulate);
            // SMS starts hidden, as on the toolbars.
            _SMSMenu.Visible = false;

            // Scheduler is the fifth control in the box, so the box's indexer holds entries 0 to
            // 4, with the hidden SMS menu still at 3.
            _SchedulerMenu = b.AddMenu();
            _SchedulerMenu.PopulateMenu += new EventHandler<AddinExpress.MSO.ADXRibbonCreateMenuEventArgs>(_handleSchedulerMenuPopulate);

        }
    }
}
