/*
 * Event-log categories for MSN entries, stored as short values from 0 to 3.
 */
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.MSN {
   [EventLogCategory]
   public enum MSNLogCategories :short {
      Critical_error = 0,
      Startups_and_teardowns = 1,
      Noncritical_error = 2,
      Debug = 3
   }
}
