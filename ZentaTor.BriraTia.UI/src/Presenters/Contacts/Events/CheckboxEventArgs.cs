/*
 * Event data holding one boolean, set once in the constructor and exposed only through the
 * read-only Checked property.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Events
{
    public class CheckboxEventArgs : EventArgs
    {
        public CheckboxEventArgs(bool isChecked)
        {
            _checked = isChecked;
        }

        public bool Checked
        {
            get { return _checked; }
        }

        private bool _checked;
    }
}
