/*
 * Gives the LANCTE service a single-pool contact directory with the fixed key "LanCte" and a
 * display name read from the current language under "LANCTE_ContactDirectory_Name".
 */
using ZentaTor.Localization;
using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{
	#region LancteContactDirectory

	public class LancteContactDirectory : SinglePoolContactDirectory
	{
		#region Override Members

		public override string UniqueNonLocalizedName_NoSpaces
		{
			get { return "LanCte"; }
		}

		/// <summary>
		/// Return the display name for the contact directory.
		/// </summary>
		public override string Name
		{
			get
			{
				return LanguageManager.Instance.CurrentLanguage[ "LANCTE_ContactDirectory_Name" ];
			}
		}
        
		#endregion

		#region private variable

		protected ILANCTEService ParentService
		{
			// A direct cast, so a base service that isn't an ILANCTEService throws
			// InvalidCastException here instead of yielding null.
			get { return (ILANCTEService)base.ParentService; }
		}

		#endregion

		#region Construction
		public LancteContactDirectory( ILANCTEService parent_service )
			: base( parent_service )
		{
		}

		#endregion
	}
	#endregion
}
