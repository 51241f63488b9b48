// Stands in for Add-in Express's ADXAddinModule (AddinExpress.MSO): the base of an Office add-in's
// module. Besides the members the add-in uses, it offers the Outlook stand-in a small host side:
// RegisterAssembly (what regasm does), LoadRegistered, and Fire* methods for Outlook's start, stop,
// explorer and inspector events.
//
// Registration: ADXRegister writes one file per add-in, <AddinsFolder>/<ProgId>.xml, e.g.
//   <Addin ProgId="InTouchPlugin.AddinModule" FriendlyName="..." AllUsers="true"
//          Assembly="/abs/path/InTouchPlugin.dll" Type="Namespace.AddinModule" />
// AddinsFolder defaults to <ApplicationData>/Office/Outlook/Addins (~/.config/Office/Outlook/Addins
// under Mono); ADXUnregister deletes the file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Office = Microsoft.Office.Core;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaOutlook = 1
    }

    public class ADXAddinModule : Component
    {
        /// <summary>Set while ADXRegister builds a module only to read its settings.</summary>
        [ThreadStatic]
        private static bool _registering;

        private IContainer _container;

        public static string AddinsFolder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Office", "Outlook", "Addins");

        /// <summary>True while the module is only built for registration, not run by Outlook.</summary>
        protected new bool DesignMode
        {
            get { return _registering || base.DesignMode; }
        }

        /// <summary>Whether an exception thrown by the add-in's event handlers is shown in a message box.</summary>
        public bool DisplayAlerts { get; set; } = true;
        public string AddinName { get; set; }
        public string PageTitle { get; set; }
        /// <summary>Full name of the ADXOlPropertyPage type shown in Outlook's options.</summary>
        public string PageType { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public object HostApplication { get; private set; }
        /// <summary>The window's CommandBars that command bar control changes apply to; null means all windows.</summary>
        public object CommandBarsObj { get; set; }

        public event EventHandler AddinStartupComplete;
        public event EventHandler AddinBeginShutdown;

        public virtual IContainer GetContainer()
        {
            if (_container == null)
            {
                _container = new Container();
            }
            return _container;
        }

        /// <summary>Takes the module's command bars off every window.</summary>
        public virtual void UninstallControls()
        {
            foreach (ADXCommandBar bar in Components<ADXCommandBar>())
            {
                bar.DisconnectAll();
            }
        }

        #region Registration

        public static void ADXRegister(Type t)
        {
            ADXAddinModule module;
            _registering = true;
            try
            {
                module = (ADXAddinModule)Activator.CreateInstance(t);
            }
            finally
            {
                _registering = false;
            }
            Directory.CreateDirectory(AddinsFolder);
            new XElement("Addin",
                new XAttribute("ProgId", ProgIdOf(t)),
                new XAttribute("FriendlyName", module.AddinName ?? t.Name),
                new XAttribute("AllUsers", module.RegisterForAllUsers),
                new XAttribute("Assembly", Path.GetFullPath(t.Assembly.Location)),
                new XAttribute("Type", t.FullName)).Save(EntryPath(t));
            module.Dispose();
        }

        public static void ADXUnregister(Type t)
        {
            File.Delete(EntryPath(t));
        }

        /// <summary>
        /// What regasm does for an assembly: calls each static method marked ComRegisterFunction
        /// (or ComUnregisterFunction when unregister is true) with its declaring type.
        /// </summary>
        public static void RegisterAssembly(string assemblyPath, bool unregister)
        {
            Type marker = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
            foreach (Type t in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(marker, false))
                    {
                        m.Invoke(null, new object[] { t });
                    }
                }
            }
        }

        /// <summary>
        /// Creates every registered add-in module and connects it to the host application, as Outlook
        /// does at its start. A module that cannot be created is reported on stderr and skipped.
        /// </summary>
        public static IList<ADXAddinModule> LoadRegistered(object outlookApplication)
        {
            List<ADXAddinModule> modules = new List<ADXAddinModule>();
            if (!Directory.Exists(AddinsFolder))
            {
                return modules;
            }
            foreach (string file in Directory.GetFiles(AddinsFolder, "*.xml").OrderBy(f => f))
            {
                try
                {
                    XElement entry = XElement.Load(file);
                    Type t = Assembly.LoadFrom((string)entry.Attribute("Assembly")).GetType((string)entry.Attribute("Type"), true);
                    ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t);
                    module.HostApplication = outlookApplication;
                    modules.Add(module);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Add-in " + file + " not loaded: " + ex);
                }
            }
            return modules;
        }

        private static string ProgIdOf(Type t)
        {
            ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return progId != null ? progId.Value : t.FullName;
        }

        private static string EntryPath(Type t)
        {
            return Path.Combine(AddinsFolder, ProgIdOf(t) + ".xml");
        }

        #endregion

        #region Host side: Outlook's events

        /// <summary>
        /// Outlook has finished starting: the command bars are put on the explorer already open, then
        /// AddinStartupComplete is raised, then ExplorerAddCommandBars for that explorer. No
        /// NewExplorer comes for it.
        /// </summary>
        public void FireStartupComplete()
        {
            object explorer = Call(HostApplication, "ActiveExplorer");
            if (explorer != null)
            {
                Connect<ADXOlExplorerCommandBar>(explorer);
            }
            Guard(() => { if (AddinStartupComplete != null) AddinStartupComplete(this, EventArgs.Empty); });
            if (explorer != null)
            {
                RaiseAppEvents(e => e.RaiseExplorer(e.ExplorerAddCommandBarsHandler, explorer));
            }
        }

        /// <summary>Outlook is closing: AddinBeginShutdown, then the command bars are taken off.</summary>
        public void FireBeginShutdown()
        {
            Guard(() => { if (AddinBeginShutdown != null) AddinBeginShutdown(this, EventArgs.Empty); });
            UninstallControls();
        }

        /// <summary>A new explorer window: its command bars are added, then NewExplorer and ExplorerAddCommandBars.</summary>
        public void FireNewExplorer(object explorer)
        {
            Connect<ADXOlExplorerCommandBar>(explorer);
            RaiseAppEvents(e => e.RaiseExplorer(e.NewExplorerHandler, explorer));
            RaiseAppEvents(e => e.RaiseExplorer(e.ExplorerAddCommandBarsHandler, explorer));
        }

        public void FireExplorerSelectionChange(object explorer)
        {
            RaiseAppEvents(e => e.RaiseExplorer(e.ExplorerSelectionChangeHandler, explorer));
        }

        /// <summary>ExplorerClose, then the window's command bars are taken off.</summary>
        public void FireExplorerClose(object explorer)
        {
            RaiseAppEvents(e => e.RaiseExplorer(e.ExplorerCloseHandler, explorer));
            Disconnect<ADXOlExplorerCommandBar>(explorer);
        }

        public void FireNewInspector(object inspector, string folderName)
        {
            Connect<ADXOlInspectorCommandBar>(inspector);
            RaiseAppEvents(e => e.RaiseInspector(e.NewInspectorHandler, inspector, folderName));
        }

        public void FireInspectorActivate(object inspector, string folderName)
        {
            RaiseAppEvents(e => e.RaiseInspector(e.InspectorActivateHandler, inspector, folderName));
        }

        public void FireInspectorClose(object inspector, string folderName)
        {
            RaiseAppEvents(e => e.RaiseInspector(e.InspectorCloseHandler, inspector, folderName));
            Disconnect<ADXOlInspectorCommandBar>(inspector);
        }

        /// <summary>The module's ribbon tabs, for an inspector window to show (Outlook 2007 and later).</summary>
        public IList<ADXRibbonTab> RibbonTabs
        {
            get { return Components<ADXRibbonTab>().ToList(); }
        }

        /// <summary>Creates the options page named by PageType, or null when there is none.</summary>
        public ADXOlPropertyPage CreatePropertyPage()
        {
            if (string.IsNullOrEmpty(PageType))
            {
                return null;
            }
            return (ADXOlPropertyPage)Activator.CreateInstance(GetType().Assembly.GetType(PageType, true));
        }

        #endregion

        internal IEnumerable<T> Components<T>()
        {
            return GetContainer().Components.OfType<T>().ToList();
        }

        private void Connect<T>(object window) where T : ADXCommandBar
        {
            Office.CommandBars bars = Get(window, "CommandBars") as Office.CommandBars;
            if (bars != null)
            {
                foreach (T bar in Components<T>())
                {
                    bar.Connect(this, bars);
                }
            }
        }

        private void Disconnect<T>(object window) where T : ADXCommandBar
        {
            Office.CommandBars bars = Get(window, "CommandBars") as Office.CommandBars;
            foreach (T bar in Components<T>())
            {
                bar.Disconnect(bars);
            }
            if (CommandBarsObj == bars)
            {
                CommandBarsObj = null;
            }
        }

        private void RaiseAppEvents(Action<ADXOutlookAppEvents> raise)
        {
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>())
            {
                Guard(() => raise(events));
            }
        }

        /// <summary>Exceptions from the add-in's handlers stop at the module, as Office never lets them through.</summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(AddinName + ": " + ex);
                if (DisplayAlerts)
                {
                    MessageBox.Show(ex.ToString(), AddinName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>Late-bound property read, as through IDispatch (also finds interface properties).</summary>
        private static object Get(object target, string name)
        {
            MemberInfo member = Find(target, t => t.GetProperty(name));
            return member == null ? null : ((PropertyInfo)member).GetValue(target, null);
        }

        private static object Call(object target, string name)
        {
            MemberInfo member = Find(target, t => t.GetMethod(name, Type.EmptyTypes));
            return member == null ? null : ((MethodInfo)member).Invoke(target, null);
        }

        private static MemberInfo Find(object target, Func<Type, MemberInfo> lookup)
        {
            if (target == null)
            {
                return null;
            }
            Type type = target.GetType();
            return lookup(type) ?? type.GetInterfaces().Select(lookup).FirstOrDefault(m => m != null);
        }
    }
}
