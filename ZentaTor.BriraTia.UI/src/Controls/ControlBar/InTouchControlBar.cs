/*
 * A fixed 210×20 bar with four 16×16 presence pictures and three 18×18 buttons. The seven hint
 * properties read and write tooltips through one shared ToolTip. The four image properties pass
 * straight through to the picture boxes. Each button click is turned into a single ButtonClick
 * event that carries a ButtonEnum value naming the button. The constructor has to run
 * InitializeComponent before anything touches the buttons, because that is where they are created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.Localization;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;

namespace ZentaTor.BriraTia.UI.Controls.ControlBar
{
    public partial class InTouchControlBar : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised only when someone has subscribed. The sender is the bar itself, not the Button,
        /// so handlers must use the event args to tell the buttons apart.
        /// </summary>
        public event EventHandler<ButtonClickEventArgs> ButtonClick;
        private ILanguage _lang = LanguageManager.Instance.CurrentLanguage;
        /// <summary>
        /// One ToolTip instance serves every hint property. A getter returns an empty string for a
        /// control whose hint was never set.
        /// </summary>
        private ToolTip _toolTip = new ToolTip();

        public string AboutHint
        {
            get { return _toolTip.GetToolTip(btnAbout); }
            set { _toolTip.SetToolTip(btnAbout, value); }
        }

        public string HelpHint
        {
            get { return _toolTip.GetToolTip(btnHelp); }
            set { _toolTip.SetToolTip(btnHelp, value); }
        }

        /// <summary>
        /// The designer creates btnWizard disabled and hidden, so this hint shows only after other
        /// code makes the button visible and enabled.
        /// </summary>
        public string WizardHint
        {
            get { return _toolTip.GetToolTip(btnWizard); }
            set { _toolTip.SetToolTip(btnWizard, value); }
        }

        public string SkypeHint
        {
            get { return _toolTip.GetToolTip(imgSkypePresence); }
            set { _toolTip.SetToolTip(imgSkypePresence, value); }
        }

        public string MSNHint
        {
            get { return _toolTip.GetToolTip(imgMSNPresence); }
            set { _toolTip.SetToolTip(imgMSNPresence, value); }
        }

        public string OutlookHint
        {
            get { return _toolTip.GetToolTip(imgOutlookPresence); }
            set { _toolTip.SetToolTip(imgOutlookPresence, value); }
        }

        public string TelephonyHint
        {
            get { return _toolTip.GetToolTip(imgTelephonyPresence); }
            set { _toolTip.SetToolTip(imgTelephonyPresence, value); }
        }

        #region Presence property

        /// <summary>
        /// Setting null clears the picture. Images are not scaled: the boxes are fixed at 16×16,
        /// and only the telephony and Outlook boxes center their image.
        /// </summary>
        public Image SkypeImage
        {
            get { return imgSkypePresence.Image; }
            set { imgSkypePresence.Image = value; }
        }

        public Image MSNImage
        {
            get { return imgMSNPresence.Image; }
            set { imgMSNPresence.Image = value; }
        }

        public Image OutlookImage
        {
            get { return imgOutlookPresence.Image; }
            set { imgOutlookPresence.Image = value; }
        }

        public Image TelephonyImage
        {
            get { return imgTelephonyPresence.Image; }
            set { imgTelephonyPresence.Image = value; }
        }

        #endregion

        public InTouchControlBar()
        {
            InitializeComponent();
            // Must come after InitializeComponent, since btnHelp, btnAbout and btnWizard are null
            // until then.
            _initialiseButtonImages();
        }

        #region ButtonClick event handler

        private void _initialiseButtonImages()
        {
            btnHelp.Image = InTouchImageMapResources.helpButton;
            btnAbout.Image = InTouchImageMapResources.aboutButton;
            btnWizard.Image = InTouchImageMapResources.wizardButton;
        }

        private void btnWizard_Click(object sender, EventArgs e)
        {
            // The null check makes a click with no subscribers do nothing instead of throwing.
            if (ButtonClick != null)
                ButtonClick(this, new ButtonClickEventArgs(ButtonEnum.btnWizard));
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            if (ButtonClick != null)
                ButtonClick(this, new ButtonClickEventArgs(ButtonEnum.btnHelp));
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            if (ButtonClick != null)
                ButtonClick(this, new ButtonClickEventArgs(ButtonEnum.btnAbout));
        }

        #endregion
    }
}
