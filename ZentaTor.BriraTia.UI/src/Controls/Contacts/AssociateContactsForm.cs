/*
 * Dialog for joining a drop-target contact and a dragged-source contact under one name, with a
 * choice of whether the association is prime. Setting either contact refreshes the fields. Join
 * copies the trimmed fields into NewName and closes with OK only if they give a non-empty display
 * name. Captions are localized when the form loads.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
	public partial class AssociateContactsForm : Form
	{
		#region Private Members
		private IContact _dropTarget;
		private IContact _draggedSource;
		private Name _newName;

		/// <summary>
		/// Does nothing until both contacts are set, so the two setters can run in either order.
		/// The pending name is seeded from the target, or from the source if the target's display
		/// name is blank. Seeding happens only while the pending name is still empty, so later
		/// contact changes keep a name already chosen.
		/// </summary>
		private void _UpdateDialog()
		{
			if (_dropTarget != null && _draggedSource != null)
			{
				// Use the new joint name by default, else use the target's name, else the source's
				if (string.IsNullOrEmpty(_newName.DisplayName))
				{
					if (!string.IsNullOrEmpty(_dropTarget.Name.DisplayName))
					{
						_newName.AssignFrom(_dropTarget.Name);
					}
					else
					{
						_newName.AssignFrom(_draggedSource.Name);
					}
				}

				_textBoxFirstName.Text = _newName.FirstName;
				_textBoxLastName.Text = _newName.Surname;
				_textBoxAlias.Text = _newName.Alias;
				textBoxDescription.Text =
					string.Format(LanguageManager.Instance.CurrentLanguage["UI_AssociateContactsForm_Explaination"],
						_dropTarget.Name.DisplayName.Trim(),
						_draggedSource.Name.DisplayName.Trim());
			}
		}

		private void _initialiseUIStrings()
		{
			ILanguage lang = LanguageManager.Instance.CurrentLanguage;

			_labelFirstName.Text = lang["UI_AssociateContactsForm_LabelFirstNameCaption"];
			_labelLastName.Text = lang["UI_AssociateContactsForm_LabelLastNameCaption"];
			_labelAlias.Text = lang["UI_AssociateContactsForm_LabelAliasCaption"];
			_labelPrime.Text = lang["UI_AssociateContactsForm_LabelPrimeCaption"];
			this.Text = lang["UI_AssociateContactsForm_FormCaption"];
			_buttonJoin.Text = lang["UI_AssociateContactsForm_JoinButtonCaption"];
			_buttonCancel.Text = lang["UI_CancelButtonCaption"];
		}
		#endregion

		public IContact DropTarget
		{
			get { return _dropTarget; }
			set
			{
				// Assigning the same contact again skips the refresh.
				if (value != _dropTarget)
				{
					_dropTarget = value;
					_UpdateDialog();
				}
			}
		}

		public IContact DraggedSource
		{
			get { return _draggedSource; }
			set
			{
				if (value != _draggedSource)
				{
					_draggedSource = value;
					_UpdateDialog();
				}
			}
		}

		public IName NewName
		{
			get { return _newName; }
		}

		public bool AssociationShouldBePrime
		{
			get { return _checkBoxPrime.Checked; }
			set { _checkBoxPrime.Checked = value; }
		}
	
		public AssociateContactsForm()
		{
			InitializeComponent();

			_newName = new Name();
		}

		private void _buttonCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void _buttonJoin_Click(object sender, EventArgs e)
		{
			_newName.FirstName = _textBoxFirstName.Text.Trim();
			_newName.Surname = _textBoxLastName.Text.Trim();
			_newName.Alias = _textBoxAlias.Text.Trim();

			// A name that is blank after trimming keeps the dialog open and returns focus to the
			// first-name box instead of setting a result.
			if (string.IsNullOrEmpty(_newName.DisplayName))
			{
				MessageBox.Show(LanguageManager.Instance.CurrentLanguage["UI_AssociateContactsForm_InvalidName"]);
				_textBoxFirstName.Select();
			}
			else
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private void AssociateContactsForm_Load(object sender, EventArgs e)
		{
			_initialiseUIStrings();
		}
	}
}
