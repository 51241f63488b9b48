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
		Debug
		
	}
}
