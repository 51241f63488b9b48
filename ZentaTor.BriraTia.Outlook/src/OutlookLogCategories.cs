namespace ZentaTor.BriraTia.Outlook{
	using ZentaTor.BriraTia.LogUtils;
	
	[EventLogCategory]
	public enum OutlookLogCategories : short{
		/// <summary>
		/// Zero marks critical errors; the later categories take consecutive values from it, so
		/// reordering changes the logged numbers.
		/// </summary>
		Critical_error = 0,
		Startups_and_teardowns,
		Noncritical_error,
		Debug,
		// Subject areas, numbered after the severities.
		ContactManagement,
		MessageStoreManagement,
		OutlookGeneral,
		Feature,
		// Other names the files use for the severities.
		CAT_ERROR = Critical_error, CAT_ERROR_TOLERABLE = Noncritical_error, CAT_INTERNAL = Debug
		
	}
}
