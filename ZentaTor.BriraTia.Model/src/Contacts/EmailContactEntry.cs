/*
 * Contact entry for an email address. The address is kept in the inherited Field value and
 * serialized as an XML attribute. The entry supplies its own localization keys for title and
 * description, and dispatches itself to the visitor's overload for email entries.
 */
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class EmailContactEntry : SimpleContactEntry, IEmailContactEntry
	{
		#region IAcceptsContactEntryVisitor members
		protected override void AcceptVisitor(IContactEntryVisitor AVisitor)
		{
			AVisitor.Visit(this);
		}
		#endregion

		#region Pseudo-Properties
		public override string EntryTitle_LocalizationID
		{
			get { return "EmailContactEntry_Title"; }
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "EmailContactEntry_Description"; }
		}
		#endregion

		#region IEmailContactEntry members
		[System.Xml.Serialization.XmlAttribute()]
		public string EmailAddress
		{
			get { return this.Field; }
			set { this.Field = value; }
		}
		#endregion

		public EmailContactEntry(IUnassociatedContact AContact)
			:base(AContact)
		{
		}

		public EmailContactEntry(IUnassociatedContact AContact, string AEmailAddress)
			: base(AContact, AEmailAddress)
		{
		}

		internal EmailContactEntry()
			: base()
		{
		}
	}
}
