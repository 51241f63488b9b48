/*
 * Lets the add-in react when Outlook's "Context Menu" command bar comes up, and gives helpers for
 * building command bars. On each CommandBars update, Outlook2003ContextPopup looks up that bar,
 * clears its no-customize protection and raises ContextMenuDisplay so subscribers can add items. A
 * flag shared across calls keeps the handler from re-entering while it runs. ToolbarHelper finds
 * or creates toolbars, buttons and popups, and builds the icon masks they need. Two EventArgs
 * types carry an Outlook Explorer or Inspector.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Security;
using System.Windows.Forms;

using AddinExpress.MSO;
using ZentaTor.InTouch.InTouchPlugin.Adapters;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace ZentaTor.InTouch.InTouchPlugin
{
    /// <summary>
    /// Helper class fot adding support for new Outlook 2007 context menus to Outlook 2003.
    /// </summary>
    partial class Outlook2003ContextPopup : IDisposable
    {
        /// <summary>
        /// Indexer key used to look up the context menu bar in the CommandBars collection.
        /// </summary>
        private const string cContextToolbarName = "Context Menu";
        private Office.CommandBars _rootCommandBars;
        /// <summary>
        /// True while subscribers run, so that an update raised by their own changes is skipped
        /// rather than handled again.
        /// </summary>
        private bool _ignoreUpdate;
        /// <summary>
        /// Protection value read before it is lowered, kept in a field between updates.
        /// </summary>
        private Office.MsoBarProtection _oldProtection;

        /// <summary>
        /// Raised after context menu created, but before its items visible.
        /// </summary>
        public event ItemContextMenu2007Delegate ContextMenuDisplay;

        /// <summary>
        /// Meant to be called on every CommandBars update, so it returns early and does nothing
        /// unless a context menu bar is found.
        /// </summary>
        private void _CommandBars_OnUpdateHandler()
        {
            // Returns at once when nobody subscribes, which avoids the bar lookup on frequent
            // updates.
            if (ContextMenuDisplay == null)
            {
                return;
            }

            if (!_ignoreUpdate)
            {
                try
                {
                    // Returns null when no context menu is open, and then nothing is raised.
                    Office.CommandBar cmdBar = Outlook2003ContextPopup.TryToFindContextPopup(_rootCommandBars);
                    if (cmdBar != null)
                    {
                        _ignoreUpdate = true;
                        // remember old protection to prvent Add crush
                        _oldProtection = cmdBar.Protection;
                        // Bit test on the flags. When msoBarNoCustomize is set, all protection is
                        // replaced with none, which also clears any other flags that were set.
                        if ((_oldProtection & Office.MsoBarProtection.msoBarNoCustomize)
                                > 0)
                        {
                            cmdBar.Protection = Office.MsoBarProtection.msoBarNoProtection;
                        }
                        try
                        {
                            // Subscribers get the bar itself as the first argument and null as the
                            // second. Their exceptions are logged here, so the flag reset below
                            // still runs.
                            ContextMenuDisplay(cmdBar, null);
                        }
                        catch (Exception ex)
                        {
                            ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker.PanelDock.LogError(
                                "Error in ContextPopup.BeforeAddControls handler: " + ex);
                        }
                        _ignoreUpdate = false;
                    }
                }
                catch (Exception ex)
                {
                    ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker.PanelDock.LogError(
                        "Error in CommandBars_OnUpdate: " + ex);
                }
            }
        }

        /// <summary>
        /// Any failure other than ArgumentException from the indexer reaches the caller.
        /// </summary>
        public static Office.CommandBar TryToFindContextPopup(Office.CommandBars ACommandBars)
        {
            Office.CommandBar cmdBar = null;
            try
            {
                // The CommandBars indexer throws ArgumentException for an unknown name. That
                // exception is turned into a null result.
                cmdBar = ACommandBars[cContextToolbarName];
            }
            catch (ArgumentException)
            {
                // Context menu not found
                cmdBar = null;
            }
            return cmdBar;
        }
    }

    public static class ToolbarHelper
    {
        /// <summary>
        /// If aBarName command bar exists in aBars it will be returned,
        /// otherwise new CommandBar will be created and returned
        /// </summary>
        public static Office.CommandBar CreateOrGetToolbar(Office.CommandBars aBars, string aBarName)
        {
            // Lookup failure of any kind counts as absent and leads to creation.
            Office.CommandBar cb = GetToolbar(aBars, aBarName);
            if (cb == null)
            {
                // Arguments are position top, not a menu bar, and temporary, so Office does not
                // keep the bar after the session.
                cb = aBars.Add(aBarName, Office.MsoBarPosition.msoBarTop, false, true);
            }
            return cb;
        }

        public static Office.CommandBar GetToolbar(Office.CommandBars aBars, string aBarName)
        {
            Office.CommandBar cb = null;
            try
            {
                // The empty catch swallows every exception, so callers only ever see null for a
                // missing or unreadable bar.
                cb = aBars[aBarName];
            }
            catch
            {
            }
            return cb;
        }

        public static Office.CommandBarButton CreateButton(Office.CommandBarControls AControls,
            string ACaption, string AToolTip, Image AImage)
        {
            // Convenience overload with no click handler. Callers can attach one later.
            return CreateButton(AControls, ACaption, AToolTip, AImage, null);
        }

        public static Office.CommandBarButton CreateButton(Office.CommandBarControls AControls, 
            string ACaption, string AToolTip, Image AImage, Office._CommandBarButtonEvents_ClickEventHandler AClickHandler)
        {
            // Id, Parameter and Before are Missing, so the button is appended at the end.
            // Temporary is true. The cast gives null if Add returns another control type, and the
            // next line would then fail.
            Office.CommandBarButton btn =
                AControls.Add(Office.MsoControlType.msoControlButton,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, true)
                    as Office.CommandBarButton;
            btn.Caption = ACaption;
            btn.TooltipText = AToolTip;
            // Each control gets a new GUID tag. Office links Click events by Tag, so a unique tag
            // keeps one button's handler from firing for another.
            btn.Tag = Guid.NewGuid().ToString();

            btn.Style = Office.MsoButtonStyle.msoButtonAutomatic;
            if (AClickHandler != null)
            {
                btn.Click += AClickHandler;
            }

            if (AImage != null)
            {
                // The downsampler supplies both the picture and its mask, which are set as a pair
                // below.
                OutlookIconDownSampler iconConversionAdapter = new OutlookIconDownSampler(AImage);

                try
                {
                    // Picture and Mask are set by late-bound reflection. A failure here is only
                    // logged as a warning, and the button stays with its caption.
                    btn.GetType().InvokeMember("Picture", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetProperty,
                        null, btn, new object[] { iconConversionAdapter.DownSampledImage });
                    btn.GetType().InvokeMember("Mask", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetProperty,
                        null, btn, new object[] { iconConversionAdapter.Mask });
                }
                catch (Exception e)
                {
                    ZentaTor.BriraTia.LogUtils.InTouchApplicationLog.WriteEntry(
                        string.Format("Exception while trying to set icon for context menu item \"{0}\":\n{1}", ACaption, e),
                        ZentaTor.BriraTia.LogUtils.LogDetailLevel.High,
                        ZentaTor.BriraTia.LogUtils.InTouchLogCategory.Outlook,
                        ZentaTor.BriraTia.LogUtils.InTouchEventIdOperation.GenData,
                        EventLogEntryType.Warning);
                }
            }
            else
            {
                // With no image given, FaceId 0 leaves the button without a built-in face.
                btn.FaceId = 0;
            }

            return btn;
        }

        public static Office.CommandBarPopup CreatePopup(Office.CommandBarControls AControls,
            string ACaption, string AToolTip, object AItmeToInsertBefore)
        {
            // Before is AItmeToInsertBefore, so the popup is inserted ahead of that control.
            // Missing there would append it.
            Office.CommandBarPopup Popup =
                AControls.Add(Office.MsoControlType.msoControlPopup,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, AItmeToInsertBefore, true)
                    as Office.CommandBarPopup;
            Popup.Caption = ACaption;
            Popup.TooltipText = AToolTip;
            Popup.Tag = Guid.NewGuid().ToString();
            return Popup;
        }

        /// <summary>
        /// Returns white background image of the same size, where color black specifies opaque areas of image and color white - transparent ones.
        /// </summary>
        public static Bitmap GenerateMask(Image AImage)
        {
            // The result has the source's size. The caller owns and disposes it.
            Bitmap Result = new Bitmap(AImage.Width, AImage.Height);
            using (Graphics gr = Graphics.FromImage(Result))
            {
                Rectangle rect = new Rectangle(0, 0, AImage.Width, AImage.Height);
                ImageAttributes match = new ImageAttributes();
                ColorMatrix match_matrix = new ColorMatrix();
                // Zeroing the diagonal drops each source color channel, while Matrix33 stays 1 so
                // alpha passes through.
                match_matrix.Matrix00 = 0.0f;
                match_matrix.Matrix11 = 0.0f;
                match_matrix.Matrix22 = 0.0f;
                // unchanged matrix of last column of matrix supports transparency
                match_matrix.Matrix30 = -1.0f; match_matrix.Matrix31 = -1.0f; match_matrix.Matrix32 = -1.0f; // colored areas tend to be black
                // Alpha and translation rows both subtract. Output RGB is -A-1 ≤ -1, always
                // clamped to 0. Example: pixel (200,50,10,alpha 1) gives R = -1-1 = -2, so 0,
                // drawn opaque black. A pixel with alpha 0.5 blends to mid grey.
                match_matrix.Matrix40 = -1.0f; match_matrix.Matrix41 = -1.0f; match_matrix.Matrix42 = -1.0f; // colored areas tend to be black
                //Now only black areas will appear
                match.SetColorMatrix(match_matrix);

                // White background stays where alpha is 0, because those pixels draw nothing.
                gr.Clear(Color.White);
                gr.DrawImage(AImage, rect, 0, 0, AImage.Width, AImage.Height, GraphicsUnit.Pixel, match);
            }
            return Result;
        }
    }

    /// <summary>
    /// Carries an Explorer reference, read-only after construction.
    /// </summary>
    public class OutlookExplorerEventArgs : EventArgs
    {
        private Outlook.Explorer _explorer;
        public Outlook.Explorer Explorer { get { return _explorer; } }

        public OutlookExplorerEventArgs(Outlook.Explorer explorer)
        {
            _explorer = explorer;
        }
    }

    /// <summary>
    /// Carries an Inspector reference, read-only after construction.
    /// </summary>
    public class OutlookInspectorEventArgs : EventArgs
    {
        private Outlook.Inspector _inspector;
        public Outlook.Inspector Inspector { get { return _inspector; } }

        public OutlookInspectorEventArgs(Outlook.Inspector inspector)
        {
            _inspector = inspector;
        }
    }
}
