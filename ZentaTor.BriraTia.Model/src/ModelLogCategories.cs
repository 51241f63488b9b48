namespace ZentaTor.BriraTia.Model
{
    /// <summary>
    /// Event log categories of the model assembly; the host sets their log level with the others.
    /// </summary>
    [ZentaTor.BriraTia.LogUtils.EventLogCategoryAttribute]
    public enum ModelLogCategories : short
    {
    }
}
