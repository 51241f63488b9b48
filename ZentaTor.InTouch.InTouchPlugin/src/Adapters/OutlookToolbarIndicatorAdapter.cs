/*
 * A toolbar button for status display: it is built like any toolbar button adapter and then
 * switched to icon-only style. A later SetImage call resets the style, to icon-and-caption for an
 * image or caption-only for null.
 */
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookToolbarIndicatorAdapter : OutlookToolbarButtonAdapter
    {
        public OutlookToolbarIndicatorAdapter(AddinExpress.MSO.ADXAddinModule module, AddinExpress.MSO.ADXBaseControlCollection controls)
            : base(module, controls)
        {
            AdaptedObject.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
        }
    }
}
