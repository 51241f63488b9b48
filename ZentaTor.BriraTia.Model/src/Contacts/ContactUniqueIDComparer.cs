/*
 * Orders contacts by UniqueIdentifier with culture-sensitive string CompareTo; a null argument
 * throws ArgumentException instead of being ordered.
 */
using System;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.Model.Contacts
{
	internal class ContactUniqueIDComparer : IComparer<ContactBase>
	{
		#region IComparer<ContactBase> members
		int IComparer<ContactBase>.Compare(ContactBase a, ContactBase b)
		{
			if ((a != null) && (b != null))
				return a.UniqueIdentifier.CompareTo(b.UniqueIdentifier);
			else
				throw new ArgumentException();
		}
		#endregion
	}
}
