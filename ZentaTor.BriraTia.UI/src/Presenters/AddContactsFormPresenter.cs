using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.VirtualGridView;
using ZentaTor.BriraTia.UI.Dialogs;
using ZentaTor.BriraTia.UI.Presenters.Contacts;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;
using ZentaTor.BriraTia.UI.Presenters.Search;

namespace ZentaTor.BriraTia.UI.Presenters
{
    /// <summary>
    /// Drives AddContactsForm: the user picks one of the services' contact directories, searches
    /// it, and ticks the contacts that should appear in the panel. A tick includes the contact in
    /// the directory (which makes it a prime contact), clearing it excludes it; each change is
    /// saved at once.
    /// </summary>
    public class AddContactsFormPresenter : IDisposable
    {
        private IPhoneStarHost _model;
        private AddContactsForm _form;
        private DelayedSearchTextBoxEvent _searchEvent;
        private ContactDirectoryBase _directory;
        private VirtualGridViewSource _rows = new VirtualGridViewSource();

        /// <summary>
        /// Directory index of each row in _rows, in the same order. Directories may answer out of
        /// order, so each row goes in at the place its index gives.
        /// </summary>
        private List<int> _rowIndices = new List<int>();

        /// <summary>
        /// Shows the form, or brings it to the front when it is already open.
        /// </summary>
        public void ShowAddContactsForm()
        {
            if (_form != null)
            {
                _form.Activate();
                return;
            }

            _form = new AddContactsForm();
            _form.InitialiseUIStrings();
            _form.ContactDirectoryGrid.Source = _rows;

            foreach (IContactProvider provider in _model.RootContactProvider.ChildProviders)
            {
                foreach (ContactDirectoryBase directory in provider.ContactDirectories.OfType<ContactDirectoryBase>())
                {
                    _form.DirectoryDropDown.Items.Add(new DirectoryItem(directory));
                }
            }
            _form.DirectoryDropDown.SelectedIndexChanged += _handleDirectorySelected;
            _form.NewContactClick += _handleNewContactClick;
            _form.FormClosed += _handleFormClosed;
            _searchEvent = new DelayedSearchTextBoxEvent(_form.SearchTextBox.TextBox);
            _searchEvent.TextChanged += _handleSearchTextChanged;

            _form.NewContactButtonEnabled = false;
            if (_form.DirectoryDropDown.Items.Count > 0)
            {
                _form.DirectoryDropDown.SelectedIndex = 0;
            }
            _form.Show();
        }

        private void _handleDirectorySelected(object sender, EventArgs e)
        {
            DirectoryItem item = _form.DirectoryDropDown.SelectedItem as DirectoryItem;
            _selectDirectory(item == null ? null : item.Directory);
        }

        private void _selectDirectory(ContactDirectoryBase directory)
        {
            if (_directory != null)
            {
                _directory.Changed -= _handleDirectoryChanged;
                _directory.GetContactAt_Response -= _handleContactResponse;
            }
            _directory = directory;
            _form.NewContactButtonEnabled = _directory != null && _directory.CreatesContacts;
            if (_directory != null)
            {
                _directory.Changed += _handleDirectoryChanged;
                _directory.GetContactAt_Response += _handleContactResponse;
                string search_term = _form.SearchTextBox.Text.Trim();
                // A directory with the same term already set starts no search, so the rows are
                // requested here in any case.
                _directory.SearchTerm = search_term.Length > 0 ? search_term : null;
            }
            _reload();
        }

        private void _handleSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_directory != null)
            {
                // The directory reports Changed once it has applied the term, and the rows are
                // requested again then.
                string search_term = e.NewText.Trim();
                _directory.SearchTerm = search_term.Length > 0 ? search_term : null;
            }
        }

        private void _handleDirectoryChanged(object sender, EventArgs e)
        {
            // Directories may report from a worker thread.
            if (_form != null && _form.InvokeRequired)
            {
                _form.BeginInvoke(new EventHandler(_handleDirectoryChanged), sender, e);
                return;
            }
            if (_form != null && sender == _directory)
            {
                _reload();
            }
        }

        /// <summary>
        /// Empties the list and asks the directory for all the contacts of its current search; they
        /// arrive through GetContactAt_Response.
        /// </summary>
        private void _reload()
        {
            _rows.Clear();
            _rowIndices.Clear();
            if (_directory != null && _directory.Count > 0)
            {
                _directory.GetContactsAt(0, _directory.Count);
            }
        }

        private void _handleContactResponse(object sender, GetContactResponseArgs e)
        {
            if (_form != null && _form.InvokeRequired)
            {
                _form.BeginInvoke(new EventHandler<GetContactResponseArgs>(_handleContactResponse), sender, e);
                return;
            }
            // Answers to an older search, or to another directory, are dropped, as are repeats.
            if (_form == null || e.Directory != _directory || e.Contact == null ||
                (e.SearchTerm ?? "") != (_directory.SearchTerm ?? ""))
            {
                return;
            }
            int position = _rowIndices.BinarySearch(e.Index);
            if (position >= 0)
            {
                return;
            }
            position = ~position;
            _rowIndices.Insert(position, e.Index);
            _rows.Insert(position, _createRow(_directory, e.Contact));
        }

        private CheckableContactPresenter _createRow(ContactDirectoryBase directory, IContact contact)
        {
            CheckableContactPresenter row = new CheckableContactPresenter(contact, _model);
            // The tick lives only in the pooled view, so it is set from the directory each time the
            // row comes into sight.
            row.AfterViewMadeVisible += delegate(object sender, EventArgs e)
            {
                row.Checked = directory.IsIncluded(contact);
            };
            row.CheckedChanged += delegate(object sender, CheckboxEventArgs e)
            {
                if (e.Checked && !directory.IsIncluded(contact))
                {
                    directory.Include(contact);
                    directory.SaveIncludedContacts();
                }
                else if (!e.Checked && directory.IsIncluded(contact))
                {
                    directory.Exclude(contact);
                    directory.SaveIncludedContacts();
                }
            };
            return row;
        }

        private void _handleNewContactClick(object sender, EventArgs e)
        {
            if (_directory != null)
            {
                _directory.CreateContact();
            }
        }

        private void _handleFormClosed(object sender, FormClosedEventArgs e)
        {
            if (_directory != null)
            {
                _directory.Changed -= _handleDirectoryChanged;
                _directory.GetContactAt_Response -= _handleContactResponse;
                _directory = null;
            }
            _searchEvent.TextChanged -= _handleSearchTextChanged;
            _searchEvent = null;
            _rows.Clear();
            _rowIndices.Clear();
            // Closing a modeless form disposes it.
            _form = null;
        }

        /// <summary>
        /// Drop-down entry showing a directory by its name.
        /// </summary>
        private class DirectoryItem
        {
            public readonly ContactDirectoryBase Directory;

            public DirectoryItem(ContactDirectoryBase directory)
            {
                Directory = directory;
            }

            public override string ToString()
            {
                return Directory.Name;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_form != null)
            {
                _form.Close();
            }
        }

        #endregion

        public AddContactsFormPresenter(IPhoneStarHost model)
        {
            _model = model;
        }
    }
}
