/*
 * Names the single MSN contact pool. It gives a fixed, space-free key for internal use and a
 * display name looked up in the current language, and exposes the parent service as IMSNService.
 */
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.MSN.Contacts
{
	public class MsnContactDirectory : SinglePoolContactDirectory
	{
		#region IContactDirectory Members

		public override string UniqueNonLocalizedName_NoSpaces
		{
			get { return "MSN"; }
		}

		public override string Name 
		{ 
			get { return LanguageManager.Instance.CurrentLanguage["MSN_ContactDirectory_Name"]; }
		}

		#endregion

		protected IMSNService ParentService
		{
			// A direct cast, so a non-MSN base service throws here rather than yielding null.
			get { return (IMSNService)base.ParentService; }
		}

		public MsnContactDirectory(IMSNService parent_service)
			: base(parent_service)
		{
		}
	}
}
