/*
 * Phone-number contact entry for text messaging; it changes only the title and description
 * localization keys, and takes all number handling from PhoneNumberContactEntry.
 */
using ZentaTor.BriraTia.Model.Error;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class SMSContactEntry : PhoneNumberContactEntry, ISMSContactEntry
	{
		#region Pseudo-Properties
		public override string EntryTitle_LocalizationID
		{
			get { return "SMSContactEntry_Title"; }
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "SMSContactEntry_Description"; }
		}
		#endregion

		public SMSContactEntry(IUnassociatedContact AContact)
			:base(AContact)
		{
		}

		public SMSContactEntry(IUnassociatedContact AContact, string APhoneNumber)
			: base(AContact, APhoneNumber)
		{
		}

		internal SMSContactEntry()
			: base()
		{
		}
	}
}
