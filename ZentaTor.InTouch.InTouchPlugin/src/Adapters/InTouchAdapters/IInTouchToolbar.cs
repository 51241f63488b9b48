/*
 * Declares the contract for a toolbar wrapper: caption and visibility, an image and a hint setter
 * for each of three buttons, five menu adapters, a purge call, and a pair of update calls of which
 * only the first receives the Office command bars.
 */
using System.Drawing;
using Office = Microsoft.Office.Core;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters
{
    public interface IInTouchToolbar
    {
        void BeforeUpdate(Office.CommandBars command_bars);
        void AfterUpdate();
        string Caption { get;set;}
        void SetSkypeImage(Image image);
        void SetMSNImage(Image image);
        void SetOutlookPhoneImage(Image image);
        void SetSkypeHint(string hint);
        void SetMSNHint(string hint);
        void SetOutlookPhoneHint(string hint);
        OutlookToolbarMenuAdapter CallMenu { get;}
        OutlookToolbarMenuAdapter IMMenu { get;}
        OutlookToolbarMenuAdapter EmailMenu { get;}
        OutlookToolbarMenuAdapter SMSMenu { get;}
        OutlookToolbarMenuAdapter SchedulerMenu { get;}
        void Purge();
        bool Visible { get; set;}
    }

    /// <summary>
    /// Adds three button adapters and one menu adapter to the base toolbar contract.
    /// </summary>
    public interface IInTouchToolbarExtension : IInTouchToolbar
    {
        OutlookToolbarButtonAdapter ForwardToVoicemailButton { get; }
        OutlookToolbarMenuAdapter ForwardToOtherMenu { get; }
        OutlookToolbarButtonAdapter ClearForwardButton { get; }
        OutlookToolbarButtonAdapter DoNotDisturbButton { get;}
    }

}
