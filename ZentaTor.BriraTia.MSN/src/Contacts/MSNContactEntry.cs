/*
 * Represents an MSN sign-in name as a contact entry. The sign-in name is stored in the inherited
 * Field, and visitors are dispatched to the MSN assembly visitor. Two entries are identical only
 * if both the type check and the base comparison agree.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.MSN.Contacts
{
	public class MSNContactEntry : SimpleContactEntry, IMSNContactEntry
	{
		/// <summary>
		/// The visitor's MSNAssemblyVisitor must be the MSN visitor type, or the cast throws.
		/// </summary>
		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			((Patterns.IMSNAssembly_ContactEntryVisitor)AVisitor.MSNAssemblyVisitor).Visit(this);
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "MSN_MSNContactEntry_Description"; }
		}

		public override string EntryTitle_LocalizationID
		{
			get { return "MSN_MSNContactEntry_Title"; }
		}

		#region IMSNContactEntry Members

		public string SigninName
		{
			get { return Field; }
			set { Field = value; }
		}

		#endregion

		/// <summary>
		/// Any other entry type holding the same value never counts as identical.
		/// </summary>
		protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
		{
			return AContactEntry is MSNContactEntry &&
				base.IsIdenticalTo(AContactEntry);
		}

		public MSNContactEntry(IUnassociatedContact AContact, string SigninName)
			: base(AContact, SigninName)
		{
		}

		public MSNContactEntry()
		{
		}
	}
}
