using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Lang
{
    /// <summary>
    /// Log subcategories of the CTE code; the log writers take them as InTouchLogCategory.
    /// </summary>
    public enum CTE_Log_Subcategory : short
    {
        CTE_Utilities = InTouchLogCategory.LanCte_service
    }

    /// <summary>
    /// Event codes of the CTE code; the log writers take them as InTouchEventIdOperation.
    /// </summary>
    public enum EventCodes
    {
        GetLocalComputerInfomation = InTouchEventIdOperation.SystemInformation
    }
}
