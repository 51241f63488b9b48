/*
 * Log categories of the Skype part, numbered from zero as short values.
 */
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Skype {
   [EventLogCategory]
   public enum SkypeLogCategories :short {
      Critical_error = 0,
      Startups_and_teardowns = 1,
      Noncritical_error = 2,
      Debug = 3
   }
}
