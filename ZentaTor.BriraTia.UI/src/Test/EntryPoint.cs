using System;
using ZentaTor.BriraTia.Utils.Timers;
using System.Windows.Forms;

namespace ZentaTor.BriraTia.UI.Test
{
    static class EntryPoint
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                // Exceptions escaping the form are shown in a message box instead of ending the
                // process.
                Application.Run(new UITestForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unhandled one: " + ex);
            }

            //Shut down the multi timer
            MultiTimer.Instance.Stop();
        }
    }
}
