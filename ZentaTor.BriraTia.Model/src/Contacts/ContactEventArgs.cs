/*
 * Event data carrying one contact, fixed at construction and exposed read-only.
 */
using System;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class ContactEventArgs : EventArgs
	{
		private IContact _Contact;

		public ContactEventArgs(IContact AContact)
			: base()
		{
			_Contact = AContact;
		}

		public IContact Contact
		{
			get { return _Contact; }
		}
	}
}
