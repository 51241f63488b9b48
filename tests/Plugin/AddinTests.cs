using System;
using System.IO;
using System.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using ZentaTor.InTouch.InTouchPlugin;

namespace Tests.Plugin
{
    /// <summary>
    /// The add-in as Outlook runs it: registered through its COM registration functions, loaded from the
    /// registration by the Add-in Express stand-in for the Outlook stand-in application, started and stopped.
    /// </summary>
    public class AddinTests : IDisposable
    {
        private readonly string _addins = Path.Combine(Path.GetTempPath(), "addins-" + Guid.NewGuid());
        private readonly string _entry;

        public AddinTests()
        {
            ADXAddinModule.AddinsFolder = _addins;
            _entry = Path.Combine(_addins, "InTouchPlugin.AddinModule.xml");
        }

        public void Dispose()
        {
            if (Directory.Exists(_addins)) Directory.Delete(_addins, true);
        }

        [Fact]
        public void RegisterWritesTheEntryAndUnregisterRemovesIt()
        {
            ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, false);
            Assert.Contains("InTouch Plug-in v1.0", File.ReadAllText(_entry));

            ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, true);
            Assert.False(File.Exists(_entry));
        }

        [Fact]
        public void TheRegisteredAddinStartsWithOutlookPutsItsToolbarOnTheExplorerAndStopsWithOutlook()
        {
            ADXAddinModule.RegisterAssembly(typeof(AddinModule).Assembly.Location, false);
            var app = new ApplicationClass();
            var explorer = new Explorer("Inbox", () => new object[0]);
            try
            {
                AddinModule module = ADXAddinModule.LoadRegistered(app).OfType<AddinModule>().Single();
                module.FireStartupComplete();
                Assert.NotNull(InTouchSystemPresenter.Instance.Host);
                Assert.Contains(explorer.CommandBars, bar => bar.Controls.Count > 0);

                module.FireExplorerClose(explorer);
                module.FireBeginShutdown();
                Assert.Null(InTouchSystemPresenter.Instance.Host);
            }
            finally
            {
                explorer.Close();
            }
        }
    }
}
