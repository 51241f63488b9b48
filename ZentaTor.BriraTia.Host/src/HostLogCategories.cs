/*
 * Event log categories for host messages, stored as 16-bit values.
 */
using System;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Host
{
	[EventLogCategory]
	public enum HostLogCategories : Int16
	{
		ServiceInitializationError = 0,
		Trace = 1,
		HostConstruction = 2,
		MainThread = 3,
		Startup = 4
	}
}
