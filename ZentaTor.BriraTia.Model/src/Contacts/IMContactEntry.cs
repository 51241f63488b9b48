/*
 * Contact entry for an instant-messaging sign-in name, kept in the inherited Field value and
 * serialized as an XML attribute, with its own localization keys and visitor dispatch.
 */
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class IMContactEntry : SimpleContactEntry, IIMContactEntry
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
			get { return "IMContactEntry_Title"; }
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "IMContactEntry_Description"; }
		}
		#endregion

		#region IIMContactEntry members
		[System.Xml.Serialization.XmlAttribute()]
		public string SigninName
		{
			get { return this.Field; }
			set { this.Field = value; }
		}
		#endregion

		/// <summary>
		/// Identical only to another IMContactEntry, or a subclass of it, that also passes the base
		/// check and has the same sign-in name.
		/// </summary>
		protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
		{
			return
				(AContactEntry is IMContactEntry) &&
				(base.IsIdenticalTo(AContactEntry)) &&
				(((IMContactEntry)AContactEntry).SigninName == this.SigninName);
		}

		/// <summary>
		/// SigninName reads Field, so the hashed text is the field twice; for example "abc" hashes
		/// "abcabc".
		/// </summary>
		protected override int GetContactEntryDetailsHash()
		{
			return (this.Field + this.SigninName).GetHashCode();
		}

		public IMContactEntry(IUnassociatedContact AContact)
			: base(AContact)
		{
		}

		public IMContactEntry(IUnassociatedContact AContact, string SigninName)
			: base(AContact, SigninName)
		{
		}

		internal IMContactEntry()
			: base()
		{
		}
	}
}
