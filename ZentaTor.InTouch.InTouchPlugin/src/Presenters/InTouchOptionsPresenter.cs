/*
 * Binds the InTouch options page to the shared PhoneStar configuration. The presenter fills the
 * page's controls from the LANCTE, HTTP SMS, language and dialing rules sections and from the
 * registry, and writes them back when the page raises Apply. Service state arrives through the
 * host's initialization events. While the page is visible, the LANCTE device list event also
 * arrives and keeps the extension combo in step with the devices authorized for this user. Forward
 * targets are edited in a working dictionary that only Reset creates, so Reset must run before
 * Apply or the forward targets button use it. Dispose removes the Apply, visibility, device,
 * language and host subscriptions.
 */
using System;

using ZentaTor.Localization;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Utils.Passwords;
using ZentaTor.BriraTia.Conf;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Outlook.Contacts;
using ZentaTor.BriraTia.Outlook.Contacts.Types;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Dialogs;

using ZentaTor.InTouch.InTouchPlugin.Options;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters
{
	/// <summary>
	/// Acts as the presenter for the InTouch Options Page Control.
	/// </summary>
	internal class InTouchOptionsPresenter
	{
		private InTouchOptions _options;
		/// <summary>
		/// Holds the language ids in the same order as the items of cbxLang, so a combo index maps
		/// directly to a language id when Apply runs.
		/// </summary>
		private List<LanguageId> _languages = new List<LanguageId>();
		/// <summary>
		/// Last non-empty password typed into the SMS password box; stays null until one is typed,
		/// and Apply only re-encrypts and stores it when it is non-null.
		/// </summary>
		private string _password;
		/// <summary>
		/// Working copy of the forward targets, edited through the dialog and copied into
		/// configuration on Apply; it is created only in Reset.
		/// </summary>
		private Dictionary<string, string> _forwardTargets;
		/// <summary>
		/// Extensions of the BCM devices authorized for this user, rebuilt by _updateExtensionList.
		/// </summary>
		private List<string> _extensions = new List<string>();
		private IPhoneStarHost _host;

		/// <summary>
		/// All four sections are cast from the same configuration instance, so one Save call writes
		/// every section changed here.
		/// </summary>
		private LANCTESection _lancteSection = (LANCTESection)PhoneStarConfiguration.Instance;
		private HttpSMSSection _httpSection = (HttpSMSSection)PhoneStarConfiguration.Instance;
		private LanguageSection _langSection = (LanguageSection)PhoneStarConfiguration.Instance;
		private DialingRulesSection _dialingSection = (DialingRulesSection)PhoneStarConfiguration.Instance;

		private ILanguage _lang = LanguageManager.Instance.CurrentLanguage;

		private ILANCTEService _lancteService;
		private IOutlookService _outlookService;

		/// <summary>
		/// Set while the BCM device list handler is attached, so that repeated visibility changes
		/// do not subscribe it twice.
		/// </summary>
		private bool _hooked;

		#region Event Handlers.
		private void options_Apply(object sender, EventArgs e)
		{
			// Runs first so that a password still sitting in the text box is captured into
			// _password before it is saved.
			_clearPasswordField();

			// Itercompany Dialing Options
			_dialingSection.IntraBCMLength = (short)_options.numIntraCompanyNumberLength.Value;
			_dialingSection.IntraBCMPrefix = _options.txtIntraCompanyPrefix.Text;
			// The rules are stored as enabled only when the box is checked, the prefix is
			// non-empty and the length passes the switch check; with any one failing they are
			// saved as disabled.
			_dialingSection.IntraBCMDialingRulesEnabled = ((_options.chkEnableIntraCompanyDialling.Checked) &&
																											(_intraCompanyPrefix_IsValid()) &&
																											(_intraCompanyNumberLength_IsValid()));

			// Language Options.
			_langSection.ActiveLanguage = _languages[_options.cbxLang.SelectedIndex];

			// Password.
			if (_password != null) { _httpSection.Password = PasswordManager.Instance.Encrypt(_password); }

			// Forward targets.
			_lancteSection.ForwardTargets.Clear();
			// The configured targets are cleared first, so targets removed in the dialog disappear
			// from configuration as well.
			foreach (KeyValuePair<string, string> pair in _forwardTargets)
			{
				_lancteSection.ForwardTargets.Add(pair.Key, pair.Value);
			}
			// Voicemail number. 
			_lancteSection.VoicemailNumber = _options.txtVMNumber.Text;

			// Extension.
			_lancteSection.Extensions.Clear();
			// Only the extension shown in the combo is kept; any other configured extensions are
			// dropped.
			_lancteSection.Extensions.Add(_options.cbxExtension.Text);

			// The logging level below goes to the registry instead of the configuration, so it is
			// written after Save and does not depend on it.
			PhoneStarConfiguration.Instance.Save();

			// Logging level
			string keyPath = @"HKEY_CURRENT_USER\SOFTWARE\Minotra\InTouch";
			if (_options.chkExtended.Checked)
			{
				// Stores the enum name as a string; _populateOptionsPage compares against the same
				// name when reading it back.
				Microsoft.Win32.Registry.SetValue(keyPath,
																				"Logging level",
																				LogDetailLevel.High.ToString());
			}
			else
			{
				Microsoft.Win32.Registry.SetValue(keyPath,
																				"Logging level",
																				LogDetailLevel.Normal.ToString());
			}
		}

		private void _chkEnableIntraCompanyChanged(object sender, EventArgs e)
		{
			if (_options.chkEnableIntraCompanyDialling.Checked)
			{
				_options.txtIntraCompanyPrefix.Enabled = true;
				_options.numIntraCompanyNumberLength.Enabled = true;
			}
			else
			{
				_options.txtIntraCompanyPrefix.Enabled = false;
				_options.numIntraCompanyNumberLength.Enabled = false;
			}
			try
			{
				// Moves focus through the prefix and length fields and back to the checkbox, so
				// leaving each field can raise its Validating handler and refresh its error icon;
				// any exception from the focus changes is ignored.
				_options.ActiveControl = _options.txtIntraCompanyPrefix;
				_options.ActiveControl = _options.numIntraCompanyNumberLength;
				_options.ActiveControl = _options.chkEnableIntraCompanyDialling;
			}
			catch
			{ }

		}

		private bool _intraCompanyPrefix_IsValid()
		{
			bool retval = true;
			if (string.IsNullOrEmpty(_options.txtIntraCompanyPrefix.Text))
				retval = false;
			return retval;
		}

		private bool _intraCompanyNumberLength_IsValid()
		{
			bool retval = true;
			LancteService lanctesvc = _lancteService as LancteService;
			if (lanctesvc != null && lanctesvc.SwitchInfo != null)
			{
				// The length must exceed the switch's directory number length: with a DnLength of
				// 4, a value of 4 fails and 5 passes. Without a LancteService or switch
				// information, any length is accepted.
				if (_options.numIntraCompanyNumberLength.Value <= (decimal)lanctesvc.SwitchInfo.DnLength)
					retval = false;
			}
			return retval;
		}

		private void _intraCompanyPrefix_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool success = true;
			// When intra-company dialing is off, success stays true and any earlier error icon is
			// cleared.
			if (_options.chkEnableIntraCompanyDialling.Checked)
			{
				success = _intraCompanyPrefix_IsValid();
			}

			// Neither validator sets e.Cancel, so focus can still leave a failing field; the error
			// provider only shows a message.
			if (success)
				_options.intraCompanyPrefixErrorProvider.SetError(_options.txtIntraCompanyPrefix, "");
			else
			{
				_options.intraCompanyPrefixErrorProvider.SetError(_options.txtIntraCompanyPrefix, LanguageManager.Instance.CurrentLanguage["Options_EmptyIntraCompanyPrefix"]);
			}
		}

		private void _numIntraCompanyNumberLength_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int minLength = 0;
			bool success = true;
			if (_options.chkEnableIntraCompanyDialling.Checked)
			{
				success = _intraCompanyNumberLength_IsValid();
			}

			if (success)
				_options.intraCompanyLengthErrorProvider.SetError(_options.numIntraCompanyNumberLength, "");
			else
			{
				LancteService lanctesvc = _lancteService as LancteService;
				if (lanctesvc != null && lanctesvc.SwitchInfo != null)
				{
					// Reaching this branch means the length check failed, which only happens when
					// switch information exists, so the message carries the real DnLength.
					minLength = lanctesvc.SwitchInfo.DnLength;
				}
				_options.intraCompanyLengthErrorProvider.SetError(_options.numIntraCompanyNumberLength, String.Format(LanguageManager.Instance.CurrentLanguage["Options_IntraCompanyLengthTooShort"], minLength));
			}
		}

		private void _clearPasswordField()
		{
			// An empty box leaves the previously captured password in place, so clearing the box
			// does not erase the stored password.
			if (!String.IsNullOrEmpty(_options.txtSMSPassword.Text))
			{
				_password = _options.txtSMSPassword.Text;
			}

			// Set the text boxes for the password.
			_options.txtSMSPassword.Text = String.Empty;
		}

		// The BCM is offline, so disable the extension combo, VM number, and Forward targets.
		private void _disableOptions()
		{
			_options.cbxExtension.Enabled = false;
			_options.txtVMNumber.Enabled = false;
			_options.btnForwardTargets.Enabled = false;
		}

		// Re-enable options after the BCM has come back online.
		private void _enableOptions()
		{
			_options.cbxExtension.Enabled = true;
			_options.txtVMNumber.Enabled = true;
			_options.btnForwardTargets.Enabled = true;
		}

		private void _updateExtensionsCombo()
		{
			// Skipped while the page is hidden; _options_VisibleChanged rebuilds the list when the
			// page is shown again.
			if (_options.Visible)
			{
				_options.Suspend = true;
				_options.cbxExtension.Items.Clear();

				// Add all the available extensions.
				foreach (string extension in _extensions)
				{
					_options.cbxExtension.Items.Add(extension);

					// Make sure the correct extension is selected.
					if (_lancteSection.Extensions.Contains(extension))
					{
						// Selects the combo item that matches a configured extension; the index in
						// _extensions equals the item index because items are added in the same
						// order.
						_options.cbxExtension.SelectedIndex = _extensions.IndexOf(extension);
					}
				}

				if (_extensions.Count > 0)
				{
					_enableOptions();
				}
				else
				{
					// With no authorized devices, the configured extensions are shown read-only
					// and the first one is selected, so Apply still writes back a configured
					// extension.
					_disableOptions();
					// if (we don't have valid extension list)
					//		use extension list from conf
					//		choose first valid extension
					if (_lancteSection.Extensions.Count > 0)
					{
						_options.cbxExtension.Items.Clear();
						foreach (string extension in _lancteSection.Extensions)
						{
							_options.cbxExtension.Items.Add(extension);
						}
						if (_options.cbxExtension.Items.Count > 0)
						{
							_options.cbxExtension.SelectedIndex = 0;
						}
					}
				}
				_options.Suspend = false;
			}
		}

		private void _updateLanguageCombo()
		{
			_options.Suspend = true;
			_options.cbxLang.Items.Clear();
			_languages.Clear();
			_languages.AddRange(_langSection.Languages);

			int i = 0;
			foreach (LanguageId languageId in _languages)
			{
				string language = _langSection.GetReadableLanguageName(languageId);
				// Falls back to the language id's own text when the section has no readable name
				// for it.
				_options.cbxLang.Items.Add((language != null) ? language : languageId.ToString());
				if (languageId == _lang.LanguageId)
				{
					_options.cbxLang.SelectedIndex = i;
				}
				i++;
			}
			_options.Suspend = true;
		}
		
		private void _DevicesChangedHandler(object sender, EventArgs e)
		{
			_updateExtensionList();
		}
		// Create a list of valid extensions.
		private void _updateExtensionList()
		{
			if (_lancteService != null)
			{
				_extensions.Clear();
				// Only devices authorized for this user contribute an extension.
				foreach (BcmDevice device in _lancteService.BcmDevices)
				{
					if (device.AuthorizedForThisUser)
					{
						_extensions.Add(device.Extension);
					}
				}

				// Update the combo box with the new extensions.
				_updateExtensionsCombo();
			}
		}

		// Event handler for setting all the checkbox and combobox options.
		private void _options_VisibleChanged(object sender, EventArgs e)
		{
			// populate option items when the control is visible to user
			if (_options.Visible)
			{
				// make sure we have all the bcms from lancte service
				_updateExtensionList();
				// The device list handler is attached only while the page is visible and detached
				// when it is hidden.
				_hookEvents();
				// re-enable events
				_options.Suspend = false;
			}
			else
			{
				// suspend updating events as the control is not visible.
				_options.Suspend = true;
				// we don't need to listen for lancte events now. so unhook them
				_unhookEvents();
			}
		}

		private void _LanguageChangedHandler(ILanguageManager sender,
																					LanguageId old_lang,
																					LanguageId new_lang)
		{
			// Reloads the current language before reapplying every caption, since
			// _initialiseUIStrings reads from _lang.
			_lang = LanguageManager.Instance.CurrentLanguage;
			_initialiseUIStrings();
		}

		private void _handleLancteServiceStateChange(ILANCTEService service)
		{
			// The service reference is stored even when it is not yet available, so later calls
			// can reach it.
			_lancteService = service;
			if (service.Status == ServiceAvailabilityStatus.Available)
			{
				// Refreshes the combo from the current _extensions without re-reading the device
				// list.
				_updateExtensionsCombo();
			}
		}

		private void _handleOutlookServiceStateChange(IOutlookService service)
		{
			_outlookService = service;
			if (service.Status == ServiceAvailabilityStatus.Available)
			{
				// try to populate the SMS Reply Email and Mobile from current user
				OutlookIntermediateContact user;
				_outlookService.GetCurrentUser(out user);
				if (user != null)
				{
					// The reply mobile is prefilled only when both the configured value and the
					// text box are empty and the current user has at least one SMS number.
					if (String.IsNullOrEmpty(_httpSection.ReplySMS) &&
							string.IsNullOrEmpty(_options.txtReplyMobile.Text) && 
							(user.SMSPhoneNumbers.Count > 0))
					{
						_options.txtReplyMobile.Text = user.SMSPhoneNumbers[OutlookSMSType.MOBILE_TELEPHONE_NUMBER];
					}
					if (String.IsNullOrEmpty(_httpSection.ReplyEmail) && 
							string.IsNullOrEmpty(_options.txtReplyEmail.Text) &&
							(user.EmailAddresses.Count > 0))
					{
						_options.txtReplyEmail.Text = user.EmailAddresses[OutlookEmailType.Email1];
					}
				}
			}
		}

		private void _handleInitializationProgress(object sender, InitializationActivityEventArgs e)
		{
			// A node's service is checked against both interfaces and passed to whichever handler
			// matches.
			ILANCTEService lanctesvc = e.AffectedNode.Application.Service as ILANCTEService;
			IOutlookService outlooksvc = e.AffectedNode.Application.Service as IOutlookService;

			if (lanctesvc != null)
				_handleLancteServiceStateChange(lanctesvc);
			if (outlooksvc != null)
				_handleOutlookServiceStateChange(outlooksvc);
		}
	
		#endregion

		#region Private Methods.
		private void _initialiseUIStrings()
		{
			_options.Suspend = true;
			_options.lblHTTPSMSDesc.Text = _lang["InTouchPlugin_OptsHttpSMSDesc"];
			_options.lblLANCTEDesc.Text = _lang["InTouchPlugin_OptsLANCTEDesc"];
			_options.lblLANCTEOpts.Text = _lang["InTouchPlugin_OptsLANCTECaption"];
			_options.lblHTTPSMSOpts.Text = _lang["InTouchPlugin_OptsHTTPSMSCaption"];
			_options.lblIntraCompanyOpts.Text = _lang["InTouchPlugin_OptsIntraCompanyCaption"];
			_options.lblGeneralOpts.Text = _lang["InTouchPlugin_OptsGeneralCaption"];
			_options.lblVMNumber.Text = _lang["UI_OptsVMNumberCaption"];
			_options.lblExtension.Text = _lang["InTouchPlugin_OptsExtensionCaption"];
			_options.lblIntraCompanyNumberLength.Text = _lang["InTouchPlugin_OptsIntraCompanyNumberLengthCaption"];
			_options.lblIntraCompanyPrefix.Text = _lang["InTouchPlugin_OptsIntraCompanyPrefixCaption"];
			_options.btnSMSAdvanced.Text = _lang["InTouchPlugin_OptsAdvancedOptionsCaption"];
			_options.btnForwardTargets.Text = _lang["InTouchPlugin_OptsForwardTargetsCaption"];
			_options.lblSMSUser.Text = _lang["InTouchPlugin_OptsUsernameCaption"];
			_options.lblSMSPass.Text = _lang["InTouchPlugin_OptsPasswordCaption"];
			_options.lblReplyEmail.Text = _lang["InTouchPlugin_OptsSMSReplyEmailCaption"];
			_options.lblReplyMobile.Text = _lang["InTouchPlugin_OptsSMSReplyMobileCaption"];
			_options.lblReplyTo.Text = _lang["InTouchPlugin_OptsSMSReplyToCaption"];
			_options.rbEmail.Text = _lang["InTouchPlugin_OptsSMSReplyEmail"];
			_options.rbMobile.Text = _lang["InTouchPlugin_OptsSMSReplyMobile"];
			_options.lblLang.Text = _lang["InTouchPlugin_OptsLanguageCaption"];
			_options.chkExtended.Text = _lang["InTouchPlugin_OptsExtendedLoggingCaption"];
			_options.chkEnableIntraCompanyDialling.Text = _lang["InTouchPlugin_OptsEnableIntraCompanyDialling"];

			_options.lneLANCTE.Width = (385 - _options.lblLANCTEOpts.Width);
			_options.lneHTTPSMS.Width = (385 - _options.lblHTTPSMSOpts.Width);
			_options.lneLang.Width = (385 - _options.lblGeneralOpts.Width);
			_options.lneIntraCompany.Width = (385 - _options.lblIntraCompanyOpts.Width);

			_options.lneLANCTE.Location = new System.Drawing.Point((385 - _options.lneLANCTE.Width), _options.lneLANCTE.Location.Y);
			_options.lneHTTPSMS.Location = new System.Drawing.Point((385 - _options.lneHTTPSMS.Width), _options.lneHTTPSMS.Location.Y);
			_options.lneLang.Location = new System.Drawing.Point((385 - _options.lneLang.Width), _options.lneLang.Location.Y);
			_options.lneIntraCompany.Location = new System.Drawing.Point((385 - _options.lneIntraCompany.Width), _options.lneIntraCompany.Location.Y);

			_options.Invalidate();
			_options.Suspend = false;
		}

		private void _populateOptionsPage()
		{
			_options.Suspend = true;
			// Set the Voicemail number
			_options.txtVMNumber.Text = _lancteSection.VoicemailNumber;

			// Extension.
			// initial values should be added to the combo first before selecting one. Otherwise it doesn't work
			_options.intraCompanyPrefixErrorProvider.SetError(_options.txtIntraCompanyPrefix, "");
			// Clamps the stored length into the control's range, because assigning a NumericUpDown
			// value outside Minimum and Maximum throws.
			if (_dialingSection.IntraBCMLength < _options.numIntraCompanyNumberLength.Minimum)
			{
				_options.numIntraCompanyNumberLength.Value = _options.numIntraCompanyNumberLength.Minimum;
			}
			else if (_dialingSection.IntraBCMLength > _options.numIntraCompanyNumberLength.Maximum)
			{
				_options.numIntraCompanyNumberLength.Value = _options.numIntraCompanyNumberLength.Maximum;
			}
			else
			{
				_options.numIntraCompanyNumberLength.Value = (decimal)_dialingSection.IntraBCMLength;
			}
			_options.txtIntraCompanyPrefix.Text = _dialingSection.IntraBCMPrefix;
			_options.chkEnableIntraCompanyDialling.Checked = _dialingSection.IntraBCMDialingRulesEnabled;

			// Extended logging
			string keyPath = @"HKEY_CURRENT_USER\SOFTWARE\Minotra\InTouch";
			// A missing value reads as Normal, so extended logging shows unchecked by default; a
			// non-string value leaves the checkbox unchanged.
			object levelObj = Microsoft.Win32.Registry.GetValue(keyPath,
																													"Logging level",
																													LogDetailLevel.Normal.ToString());
			if (levelObj is string)
			{
				_options.chkExtended.Checked =
					(((string)levelObj) == LogDetailLevel.High.ToString());
			}
			_options.Suspend = false;
		}

		private void _updateReplyTo()
		{
		}
		#endregion

		public InTouchOptionsPresenter(InTouchOptions options, IPhoneStarHost host)
		{
			_options = options;
			// The page's own events are wired before the host subscription, so the handlers are in
			// place before any service or visibility event arrives.
			_options.Apply += new EventHandler(options_Apply);
			_options.VisibleChanged += new EventHandler(_options_VisibleChanged);
			_options.btnSMSAdvanced.Click += new EventHandler(btnSMSAdvanced_Click);
			_options.btnForwardTargets.Click += new EventHandler(btnForwardTargets_Click);
			_options.rbEmail.CheckedChanged += new EventHandler(_radioButtonChanged);
			_options.rbMobile.CheckedChanged += new EventHandler(_radioButtonChanged);
			_options.chkEnableIntraCompanyDialling.CheckedChanged += new EventHandler(_chkEnableIntraCompanyChanged);
			_options.txtIntraCompanyPrefix.Validating += new System.ComponentModel.CancelEventHandler(_intraCompanyPrefix_Validating);
			_options.numIntraCompanyNumberLength.Validating += new System.ComponentModel.CancelEventHandler(_numIntraCompanyNumberLength_Validating);
			_host = host;
			_host.InitializationActivity += new EventHandler<InitializationActivityEventArgs>(_handleInitializationProgress);

			if (_lancteService == null)
			{
				// Takes the first host service that implements ILANCTEService.
				foreach (IThirdPartyService tps in _host.Services)
				{
					ILANCTEService lanctesvc = tps as ILANCTEService;
					if (lanctesvc != null)
					{
						_lancteService = lanctesvc;
						break;
					}
				}
			}
			LancteService lanctesrv = _lancteService as LancteService;
			if ((lanctesrv != null) && (lanctesrv.SwitchInfo != null))
			{
				// A DnLength + 1 outside the control's range throws and is ignored.
				try { _options.numIntraCompanyNumberLength.Value = lanctesrv.SwitchInfo.DnLength + 1; }
				catch { }
			}

			// Labels are set first; then stored values, the language list and the extension list
			// are loaded.
			_initialiseUIStrings();
			_populateOptionsPage();
			_updateLanguageCombo();
			_updateReplyTo();
			_updateExtensionList();

			LanguageManager.Instance.LanguageChanged += new LanguageManagerEventHandler(_LanguageChangedHandler);
		}

        public void Dispose()
        {
            // A newly created delegate can be used to unsubscribe, because removal matches
            // delegates by target and method.
            _options.Apply -= new EventHandler(options_Apply);
            _options.VisibleChanged -= new EventHandler(_options_VisibleChanged);
            _unhookEvents();

            LanguageManager.Instance.LanguageChanged -= new LanguageManagerEventHandler(_LanguageChangedHandler);
            if (_host != null)
            {
                _host.InitializationActivity -= new EventHandler<InitializationActivityEventArgs>(this._handleInitializationProgress);
            }
        }

		public void Reset()
		{
			_initialiseUIStrings();
			_populateOptionsPage();
			_updateLanguageCombo();
			_updateReplyTo();
			_updateExtensionList();
			// Reuses the existing dictionary when there is one, so its contents are refreshed from
			// configuration in place.
			if (_forwardTargets != null)
			{
				_forwardTargets.Clear();
				foreach (KeyValuePair<string, string> pair in _lancteSection.ForwardTargets)
				{
					_forwardTargets.Add(pair.Key, pair.Value);
				}
			}
			else
				_forwardTargets = new Dictionary<string, string>(_lancteSection.ForwardTargets);
		}

		/// <summary>
		/// Equal when both dictionaries have the same count and every key of original is in target
		/// with an equal value. A key whose value in target is null or empty counts as a
		/// difference, even when original holds the same empty value.
		/// </summary>
		private bool _dictionariesIdentical(Dictionary<string, string> original, Dictionary<string, string> target)
		{
			bool isIdentical = true;

			if (original.Count != target.Count)
			{
				isIdentical = false;
			}
			else
			{
				SortedDictionary<string, string> sortedOriginal = new SortedDictionary<string, string>(original);
				SortedDictionary<string, string> sortedTarget = new SortedDictionary<string, string>(target);
				foreach (KeyValuePair<string, string> pair in sortedOriginal)
				{
					if (sortedTarget.ContainsKey(pair.Key) == false)
					{
						isIdentical = false;
						break;
					}
					else
					{
						string s = "";

						sortedTarget.TryGetValue(pair.Key, out s);
						if (String.IsNullOrEmpty(s) || (s != pair.Value))
						{
							isIdentical = false;
							break;
						}
					}
				}
			}
			return isIdentical;
		}

		#region ucOptions Events
		private void btnSMSAdvanced_Click(object sender, EventArgs e)
		{
		}

		private void btnForwardTargets_Click(object sender, EventArgs e)
		{
			// The dialog receives the section and the working copy, and its result is read back
			// only when it closes with OK.
			ForwardTargetsDialog forwardTargets = new ForwardTargetsDialog(_lancteSection,
																																			_forwardTargets);
			forwardTargets.ShowDialog();
			if (forwardTargets.DialogResult == DialogResult.OK)
			{
				_forwardTargets.Clear();
				foreach (KeyValuePair<string, string> pair in forwardTargets.ForwardTargets)
				{
					_forwardTargets.Add(pair.Key, pair.Value);
				}
				// Notifies the page of a change only when the edited targets differ from the saved
				// configuration.
				if (!_dictionariesIdentical(_forwardTargets, _lancteSection.ForwardTargets))
					_options.OnStatusChange();
			}
		}

		private void _hookEvents()
		{
			// Needs a known service, and skips subscribing when the handler is already attached.
			if ((_lancteService != null) && (!_hooked))
			{
				_lancteService.BcmDeviceListChanged += new EventHandler<BcmDeviceEventArgs>(_DevicesChangedHandler);
				_hooked = true;
			}
		}

		private void _unhookEvents()
		{
			// Detaches whenever a service is known, whatever the state of _hooked, and leaves
			// _hooked false so the next show reattaches.
			if (_lancteService != null)
			{
				_lancteService.BcmDeviceListChanged -= new EventHandler<BcmDeviceEventArgs>(_DevicesChangedHandler);
				_hooked = false;
			}
		}

		#endregion

		private void _radioButtonChanged(object sender, EventArgs e)
		{
		}

	}
}
