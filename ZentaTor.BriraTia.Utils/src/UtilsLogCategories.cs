/*
 * Event log categories for this library, numbered from 0 in declaration order.
 */
namespace ZentaTor.BriraTia.Utils
{
    [ZentaTor.BriraTia.LogUtils.EventLogCategoryAttribute]
    public enum UtilsLogCategories : short
    {
        Critical_error,     // 0
        Startups_and_teardowns, // 1
        Noncritical_error,      // 2

   }
}
