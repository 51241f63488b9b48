/*
 * Dialog that edits a contact's first name, surname and alias. Assigning Contact fills the text
 * boxes and the description from that contact's name. The Rename button copies the trimmed text
 * into a private name object and closes with OK only when that name yields a display name, after
 * which callers read NewName.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
	public partial class RenameContactAssociationForm : Form
	{
		#region Properties
		
		public IContact Contact
		{
			get { return _contact; }
			set
			{
				// The dialog is refreshed only when a different reference is assigned; assigning
				// null stores it but leaves the boxes as they were.
				if ( value != _contact )
				{
					_contact = value;
					_UpdateDialog();
				}
			}
		}

		/// <summary>
		/// Returns the same object the Rename handler writes into, not a copy.
		/// </summary>
		public IName NewName
		{
			get { return _newName; }
		}

		#endregion

		#region Event Handlers

		private void _buttonCancel_Click( object sender, EventArgs e )
		{
			DialogResult = DialogResult.Cancel;
		}

		private void _buttonJoin_Click( object sender, EventArgs e )
		{
			_newName.FirstName = _textBoxFirstName.Text.Trim();
			_newName.Surname = _textBoxLastName.Text.Trim();
			_newName.Alias = _textBoxAlias.Text.Trim();

			// An empty display name keeps the dialog open and moves focus back to the first name
			// box.
			if ( string.IsNullOrEmpty( _newName.DisplayName ) )
			{
				MessageBox.Show(
					LanguageManager.Instance.CurrentLanguage[ "UI_AssociateContactsForm_InvalidName" ],
					LanguageManager.Instance.CurrentLanguage[ "action_description_error" ] );
				_textBoxFirstName.Select();
			}
			else
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void AssociateContactsForm_Load( object sender, EventArgs e )
		{
			_initialiseUIStrings();
		}

		#endregion

		#region Constructors

		public RenameContactAssociationForm()
		{
			InitializeComponent();
			_newName = new Name();
		}

		#endregion

		#region Member Functions

		private void _UpdateDialog()
		{
			if ( _contact != null )
			{
				// The contact's name is copied only while the new name is still empty, so values
				// already present survive a later Contact assignment.
				if ( string.IsNullOrEmpty( _newName.DisplayName ) )
				{
					_newName.AssignFrom( _contact.Name );
				}

				_textBoxFirstName.Text = _newName.FirstName;
				_textBoxLastName.Text = _newName.Surname;
				_textBoxAlias.Text = _newName.Alias;
				this.textBoxDescription.Text = String.Format(
					LanguageManager.Instance.CurrentLanguage[ "UI_RenameContactForm_Explaination" ],
					_contact.Name.DisplayName.Trim() );
			}
		}

		private void _initialiseUIStrings()
		{
			ILanguage lang = LanguageManager.Instance.CurrentLanguage;
			_labelFirstName.Text = lang[ "UI_AssociateContactsForm_LabelFirstNameCaption" ];
			_labelLastName.Text = lang[ "UI_AssociateContactsForm_LabelLastNameCaption" ];
			_labelAlias.Text = lang[ "UI_AssociateContactsForm_LabelAliasCaption" ];
			Text = lang[ "UI_RenameContactForm_FormCaption" ];
			_buttonRename.Text = lang [ "UI_RenameContactForm_RenameButtonCaption" ];
			_buttonCancel.Text = lang [ "UI_CancelButtonCaption" ];
		}

		#endregion

		#region Member Data

		private IContact _contact;
		private Name _newName;

		#endregion
	}
}
