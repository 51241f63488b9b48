/*
 * Shows a phone-number entry in a PhoneNumberEntryView and lets the user override the number that
 * is dialled. Two management menu items, edit and reset, are rebuilt after each change, so reset
 * is enabled only while the entry holds an override. Text edits in the view are applied later
 * through BeginInvoke. An empty edit restores the dialable number instead of overriding it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.Contacts;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	class PhoneNumberEntryPresenter : EntryPresenterBase
	{
		private List<MenuItemInformation>							_managementMenuItems;

		/// <summary>
		/// Hides the base Entry with the phone-number type; the cast holds because the constructor
		/// only accepts an IPhoneNumberContactEntry.
		/// </summary>
		public IPhoneNumberContactEntry								Entry			{ get { return (IPhoneNumberContactEntry)base.Entry; } }
		public override List<MenuItemInformation>					ManagementMenuItems			{ get { return _managementMenuItems; } }

		private void _managementMenu_EditPhoneNumberClick(object sender, EventArgs e)
		{
			// Only switches the view to edit mode; the new number is applied when FieldTextEdited
			// fires.
			View.EditMode			= true;
		}

		private void _managementMenu_ResetPhoneNumberClick(object sender, EventArgs e)
		{
			Entry.ClearOverridenPhoneNumber();
			_updateManagementMenuItems();
		}

		private void _updateManagementMenuItems()
		{
			// Cleared and refilled in place, so the list returned by ManagementMenuItems stays the
			// same object for callers holding it.
			_managementMenuItems.Clear();
			_managementMenuItems.Add(new MenuItemInformation(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_EditPhoneNumber"], 
										new EventHandler(_managementMenu_EditPhoneNumberClick), true));
			_managementMenuItems.Add(new MenuItemInformation(LanguageManager.Instance.CurrentLanguage["UI_ContextMenu_ResetPhoneNumber"], 
										new EventHandler(_managementMenu_ResetPhoneNumberClick), 
										Entry.IsOverridden));
		}

		public PhoneNumberEntryPresenter(IPhoneNumberContactEntry AEntry, IPhoneStarHost AModel) : base(AEntry, AModel) 
		{
			_managementMenuItems										= new List<MenuItemInformation>();
			_updateManagementMenuItems();
		}

		protected override UserControl ViewFactoryMethod()
		{
			return new PhoneNumberEntryView();
		}

		public override void UpdateView()
		{
			base.UpdateView();

			string caption			= LanguageManager.Instance.CurrentLanguage[Entry.EntryTitle_LocalizationID];
			View.FieldLabel			= caption;

			View.FieldText			= Entry.DialablePhoneNumber;
			// The hint pairs the caption with the raw number, while the field shows the dialable
			// form.
			View.Hint				= caption + ": " + Entry.RawPhoneNumber;
		}

		new public PhoneNumberEntryView View { get { return (PhoneNumberEntryView)base.View; } }

		private void _view_FieldTextEdited(object AObject, EventArgs e)
		{
			ThreadStart Updater		= delegate()
				{
					try
					{
						if (string.IsNullOrEmpty(View.FieldText))
						{
							// Empty text is not stored as an override; the field is refilled with
							// the current dialable number instead.
							View.FieldText		= Entry.DialablePhoneNumber;
							return;
						}

						Entry.OverrideDialablePhoneNumber(View.FieldText);
						_updateManagementMenuItems();
					}
					catch (Exception ex)
					{
						InTouchApplicationLog.WriteEntry("U2927 - User edit to phone number might not be reflected due to exception:\n" + ex,
							LogDetailLevel.Verbose, InTouchLogCategory.PhoneStar, InTouchEventIdOperation.Dev, System.Diagnostics.EventLogEntryType.Error);
					}
				};

			// Skips the work when the text already equals the dialable number, for example right
			// after the empty-text branch writes it back; otherwise the updater is queued to run
			// after this handler returns.
			if (View.FieldText != Entry.DialablePhoneNumber)
				View.BeginInvoke(Updater);
		}

		public override void CreateView()
		{
			base.CreateView();
			// Hooked after base.CreateView so that View exists; the first UpdateView fill happens
			// before this handler is attached.
			View.FieldTextEdited		+= new EventHandler(_view_FieldTextEdited);
		}

		public override void ReleaseView()
		{
			// View is checked because ReleaseView can run when no view was ever created.
			if (View != null)
				View.FieldTextEdited	-= new EventHandler(_view_FieldTextEdited);
			base.ReleaseView();
		}
	}
}
