using System;

namespace ZentaTor.BriraTia.UI.Presenters
{
    /// <summary>
    /// What PromptForExtensionPresenter knows before it asks for an extension.
    /// </summary>
    [Flags]
    public enum PromptForExtensionFlags
    {
        None = 0,
        OutlookCurrentUserAvailable = 1,
        LanCteExtensionAvailable = 2
    }
}
