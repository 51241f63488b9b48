/*
 * A ribbon button whose text lives only in its SuperTip. Setting text leaves the caption
 * untouched, and reading text returns the SuperTip. Clicks, image, visibility and enabled state
 * all come from the ribbon button adapter.
 */
using System;
using AddinExpress.MSO;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    public class OutlookRibbonIndicatorAdapter : OutlookRibbonButtonAdapter
    {
        protected override String GetText()
        {
            return _button.SuperTip;
        }
        protected override void SetText(String value)
        {
            _button.SuperTip = value;
        }

        public OutlookRibbonIndicatorAdapter(ADXAddinModule module)
            : base(module)
        {
        }
    }
}
