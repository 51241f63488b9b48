// Stands in for the enumerations of Office's command bar library (office.dll, Microsoft.Office.Core):
// only the values the add-in and the Add-in Express replacement use.
using System;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlEdit = 2,
        msoControlDropdown = 3,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }

    public enum MsoBarPosition
    {
        msoBarTop = 1
    }

    [Flags]
    public enum MsoBarProtection
    {
        msoBarNoProtection = 0,
        msoBarNoCustomize = 1
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum MsoButtonState
    {
        msoButtonUp = 0,
        msoButtonDown = -1
    }

    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
}
