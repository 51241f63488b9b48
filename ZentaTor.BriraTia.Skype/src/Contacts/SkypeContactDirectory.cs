using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.Skype.Contacts
{
	/// <summary>
	/// Contact directory for the Skype service, holding one shared pool of contacts.
	/// </summary>
	public class SkypeContactDirectory : SinglePoolContactDirectory
	{
		public override string UniqueNonLocalizedName_NoSpaces
		{
			get { return "Skype"; }
		}

		public override string Name
		{
			get { return LanguageManager.Instance.CurrentLanguage["Skype_ContactDirectory_Name"]; }
		}

		public SkypeContactDirectory(ISkypeService parent_service)
			: base(parent_service)
		{
		}
	}
}
