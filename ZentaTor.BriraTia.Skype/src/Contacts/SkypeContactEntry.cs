/*
 * Contact entry holding a Skype sign-in name. SkypeContactProvider creates one for each client
 * contact, and the IM facility claims it through ISkypeContactEntry.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Skype.Contacts
{
	/// <summary>
	/// Contact entry holding the Skype sign-in name, stored in the base class Field.
	/// </summary>
	public class SkypeContactEntry : SimpleContactEntry, ISkypeContactEntry
	{
		/// <summary>
		/// Casts the visitor's Skype-assembly part to the Skype visitor and calls the overload for
		/// this type.
		/// </summary>
		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.ISkypeAssembly_ContactEntryVisitor)AVisitor.SkypeAssemblyVisitor).Visit(this);
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "Skype_SkypeContactEntry_Description"; }
		}

		public override string EntryTitle_LocalizationID
		{
			get { return "Skype_SkypeContactEntry_Title"; }
		}

		public string SigninName
		{
			get { return Field; }
			set { Field = value; }
		}

		/// <summary>
		/// A match needs both entries to be SkypeContactEntry and the base comparison to agree.
		/// </summary>
		protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
		{
			return AContactEntry is SkypeContactEntry &&
				base.IsIdenticalTo(AContactEntry);
		}

		public SkypeContactEntry(IUnassociatedContact AContact, string SigninName)
			: base(AContact, SigninName)
		{
		}

		/// <summary>
		/// Parameterless form for the serializer, which the provider registers this type with.
		/// </summary>
		public SkypeContactEntry()
		{
		}
	}
}
