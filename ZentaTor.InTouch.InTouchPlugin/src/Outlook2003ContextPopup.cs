using Office = Microsoft.Office.Core;

namespace ZentaTor.InTouch.InTouchPlugin
{
    /// <summary>
    /// Outlook 2003 raises no item context menu event: the popup listens to its window's command
    /// bars, which update when the "Context Menu" bar is about to show.
    /// </summary>
    partial class Outlook2003ContextPopup
    {
        public Outlook2003ContextPopup(Office.CommandBars ACommandBars)
        {
            _rootCommandBars = ACommandBars;
            _rootCommandBars.OnUpdate += _CommandBars_OnUpdateHandler;
        }

        public void Dispose()
        {
            if (_rootCommandBars != null)
            {
                _rootCommandBars.OnUpdate -= _CommandBars_OnUpdateHandler;
                _rootCommandBars = null;
            }
        }
    }
}
